/*
 * Holds a user name and password; the parameterless constructor leaves both empty, while the other
 * stores its values as given.
 */
namespace Lantedor.ITS.Libs.Platform.RestEndpoint.Helpers
{
    public class UserCredentials
    {
        public string Password { get; } = string.Empty;

        public string UserName { get; } = string.Empty;

        public UserCredentials()
        {

        }

        public UserCredentials(string username,string password)
        {
            UserName = username;
            Password = password;
        }
    }
}
