using System.Collections.Generic;
using DraviNor.Model.Beans;

namespace DraviNor.Model {

    /// <summary>
    /// Old version of IPhone. For backwards compatibility only.
    /// </summary>
    public interface IPhones
    {
        /// <summary>
        /// Called whenever a list of phone contacts is recieved
        /// </summary>
        /// <param name="site">Site the list was recieved from</param>
        /// <param name="phones">List of Contacts</param>
        void OnPhones(Site site, List<Contact> phones);
    }
}
