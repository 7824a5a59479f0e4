/*
 * Authorization-failure event data carrying the rejected path and the user name, both stored
 * exactly as given.
 */
using System;

namespace Lantedor.ITS.Libs.Platform.RestEndpoint.Events
{
    public class NotAuthorizedEventArgs : EventArgs
    {
        public string Path { get; }

        public string UserName { get; }
        public NotAuthorizedEventArgs(string path, string userName)
        {
            UserName = userName;
            Path = path;
        }
    }
}
