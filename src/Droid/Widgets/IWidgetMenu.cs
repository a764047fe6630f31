using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{
    /// <summary>
    /// Responsible for handling server menu object assosiated with the Widget. 
    /// </summary>
    public interface IWidgetMenu
    {
        /// <summary>
        /// If there is menu defining going on when changes has been done to this widget
        /// Then set this property to true before any changes to the underlying menu object is done, when the last change is done
        /// remember to set this property to false. This will save the set menu command from being fired multiple times.
        /// </summary>
        bool MenuDefining { get; set; }

        /// <summary>
        /// Current copied clipboard MenuItem
        /// </summary>
        MenuItem Clipboard { get; set; }

        /// <summary>
        /// Current page number the Widget operates on
        /// </summary>
        int CurrentPageNo { get; set; }

        /// <summary>
        /// Generates a new Menu based on a page number given
        /// </summary>
        /// <param name="pageNo">Page the Menu should return copy of</param>
        void GenerateMenu(int pageNo);

        /// <summary>
        /// Paging, goes to next page no if possible
        /// </summary>
        void NextPage();

        /// <summary>
        /// Paging, go to previous pagino if possible
        /// </summary>
        void PrevPage();

    }
}
