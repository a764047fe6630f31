namespace DraviNor.Model {
    /// <summary>
    /// Listener for Extended Status over Dup2. 
    /// </summary>
    public interface IExtStatus
    {
        /// <summary>
        /// Called eacu time an ExtStatus is recieved or Request returns.
        /// </summary>
        /// <param name="site">Site object where ExtStatud was recieved</param>
        /// <param name="model">The ExStatus as an object</param>
        void OnExtStatus(Site site, NeoModelExt model);
    }
}
