using System.Collections.Generic;
using DraviNor.Model.Beans;

namespace DraviNor.Model {

    /// <summary>
    /// Recieve Event status on remote controller. Use IEventTask to request and manipulate event log
    /// </summary>
    public interface IEvent
    {
        /// <summary>
        /// Called whenever a list of events is recieved for the given site
        /// </summary>
        /// <param name="site">The site the event log was recieved from</param>
        /// <param name="events">Event log list</param>
        void OnEvents(Site site, List<Event> events);
    }
}
