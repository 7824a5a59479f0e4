/*
 * Holds an integer Id and a string Context as plain settable properties, with no behaviour of its
 * own.
 */
namespace Lantedor.ITS.DMS.Server.Managers
{
    public class RaisedAlarm
    {
        public int Id { get; set; }

        public string Context { get; set; }
    }
}
