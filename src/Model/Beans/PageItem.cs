using System.Collections.Generic;
using SQLite;

namespace DraviNor.Model.Beans
{
    /// <summary>
    /// One page of menu tiles of a site at a place (see PlaceType), a grid of RowCount by
    /// ColumnCount cells.
    /// </summary>
    public class PageItem
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int Site { get; set; }
        public int Place { get; set; }
        public int No { get; set; }
        public string Name { get; set; }
        public int RowCount { get; set; }
        public int ColumnCount { get; set; }
        [Ignore]
        public List<MenuItem> Items { get; set; }
    }
}
