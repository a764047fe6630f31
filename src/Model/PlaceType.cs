namespace DraviNor.Model
{
    /// <summary>
    /// Place of a menu item or page: 0 main menu, 1 SMS menu, 2 action of a sequence, 3 widget on
    /// the phone's home screen.
    /// </summary>
    public enum PlaceType
    {
        DesktopWidget = 3
    }
}
