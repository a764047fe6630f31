using DraviNor.Model.Beans;
 
namespace DraviNor.Model {
    /// <summary>
    /// Recieve configs from the device. Use IConfigTask to request configs from device
    /// </summary>
    public interface IConfig
    {
        /// <summary>
        /// Called whenever a config is recieved from the device.
        /// </summary>
        /// <param name="site">The Site the config where recieved from</param>
        /// <param name="config">The Config it self</param>
        void OnConfig(Site site, Config config);
    }
}
