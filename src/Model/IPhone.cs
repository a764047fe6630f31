using System.Collections.Generic;
using DraviNor.Model.Beans;

namespace DraviNor.Model {

    /// <summary>
    /// Receive contact information from remote controller
    /// </summary>
    public interface IPhone
    {
        /// <summary>
        /// Called whenever a list of phone contacts is recieved
        /// </summary>
        /// <param name="site">Site the list was recieved from</param>
        /// <param name="phones">List of Contacts</param>
        void OnPhones(Site site, List<Contact> phones);
    }
}
