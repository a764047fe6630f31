namespace DraviNor.Model
{
    /// <summary>
    /// MenuItem.Type codes; Empty is a blank cell.
    /// </summary>
    public enum WidgetTypes : byte
    {
        Empty = 0
    }
}
