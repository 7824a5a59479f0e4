namespace ITSCommon.Communication.Status
{
    /// <summary>
    /// Asks a server plug-in whether it is working; it answers with a Pong.
    /// </summary>
    public class Ping
    {
    }
}
