namespace DraviNor.Model {
    /// <summary>
    /// IStatus interface, for recieving DraviNor model states from Dup1 communication
    /// </summary>
    public interface IStatus
    {
        /// <summary>
        /// Called when a success status is recieved
        /// </summary>
        /// <param name="site">The Site the status was recieved on</param>
        /// <param name="model">The actual DraviNor model state</param>
        void OnStatus(Site site, NeoModel model);

        /// <summary>
        /// Called when a state, previously recieved is no longer recieved on that site
        /// After some trying, the controller will set the state to: No Connection!
        /// </summary>
        void StatusLost();
    }
}
