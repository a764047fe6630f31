using System.Collections.Generic;

namespace DraviNor.Model {
    /// <summary>
    /// Old version of IState for backwards compatibility only.
    /// </summary>
    public interface IStates
    {
        /// <summary>
        /// Called whenever a list of new states is recieved.
        /// </summary>
        /// <param name="site">The site the states was recieved from</param>
        /// <param name="states">A list of new states</param>
        void OnStates(Site site, List<NeoModel> states);
    }
}
