namespace DraviNor.Model
{
    /// <summary>
    /// Message.Channel: how a message reached the app (0 app, 1 push, 2 e-mail, 3 SMS).
    /// </summary>
    public enum MessageChannel : short
    {
        SERVER = 1
    }
}
