using ITSCommon.Communication.Base;

namespace ITSCommon.Communication.Status
{
    /// <summary>
    /// The answer to a Ping: Success when the plug-in works, else ErrorDetails says what does not.
    /// </summary>
    public class Pong : ResponseBase<Pong>
    {
    }
}
