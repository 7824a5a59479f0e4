// Stand-in for the platform SDK (Lantedor.Sdk): the kinds of role.
namespace Lantedor.Sdk
{
    public enum RoleType
    {
        Plugin
    }
}
