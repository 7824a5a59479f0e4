// Stand-in for the platform SDK (Lantedor.Sdk): the running state of an entity.
namespace Lantedor.Sdk
{
    public enum State
    {
        RunningDefault,
        Running,
        NotRunning,
        Error
    }
}
