/*
 * Decides whether an Authorization header grants access to a request path.
 */
namespace Lantedor.ITS.Libs.Platform.RestEndpoint.Contracts
{
    public interface IEndpointUserAuthenticator
    {    
        bool IsAuthorized(string path, string authorizationHeader);
    }
}
