using DraviNor.Model.Beans;

namespace DraviNor.Model {
    /// <summary>
    /// Called when a new Message is recieved from device
    /// </summary>
    public interface IMessage
    {
        /// <summary>
        /// Called  when a new Message-object is recieved.
        /// </summary>
        /// <param name="site"></param>
        /// <param name="message"></param>
        void OnMessage(Site site, Beans.Message message);
    }
}
