using System.Collections.Generic;

namespace DraviNor.Model {
    /// <summary>
    /// Receive DraviNor model states from tcp and dup2 communications
    /// </summary>
    public interface IState
    {
        /// <summary>
        /// Called whenever a list of new states is recieved.
        /// </summary>
        /// <param name="site">The site the states was recieved from</param>
        /// <param name="states">A list of new states</param>
        void OnStates(Site site, List<NeoModel> states);
    }
}
