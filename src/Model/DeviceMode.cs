namespace DraviNor.Model
{
    /// <summary>
    /// Values of NeoModel.DeviceMode. The panel reports 1 in normal work.
    /// </summary>
    public static class DeviceMode
    {
        /// <summary>
        /// Service mode: another program (the configuration software) controls the panel.
        /// </summary>
        public const byte OtherApp = 0;
    }
}
