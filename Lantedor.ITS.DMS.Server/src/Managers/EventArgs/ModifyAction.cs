/*
 * Kinds of change made to an item: add, update or delete.
 */
namespace Lantedor.ITS.DMS.Server.Managers.EventArgs
{
    public enum ModifyAction
    {
        Add,

        Update,

        Delete
    }
}
