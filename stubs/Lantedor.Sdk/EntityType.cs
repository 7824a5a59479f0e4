// Stand-in for the platform SDK (Lantedor.Sdk): the kinds of entity the suite names.
namespace Lantedor.Sdk
{
    public enum EntityType
    {
        None,
        SystemConfiguration,
        CustomEvent,
        Role,
        ParkingZone,
        CustomEntity,
        Alarm,
        Schedule,
        Area,
        User
    }
}
