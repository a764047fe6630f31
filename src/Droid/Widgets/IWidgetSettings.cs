namespace DraviNor.Droid.Widgets
{
    /// <summary>
    /// Provides Widgets with elements from the surrounding Widget, to enable next and previus logic.
    /// Should only be used by widgets.
    /// </summary>
    public interface IWidgetSettings
    {
        /// <summary>
        /// Will provide the next widget object in the chain
        /// Will roll over to first widget if last widget is currently selected
        /// </summary>
        void NextWidget();

        /// <summary>
        /// Will provide the previus widget object in the chain
        /// Will roll over to latest widget if first widget is currently selected
        /// </summary>
        void PrevWidget();
    }
}
