/*
 * Says whether an editor is adding a new entry or editing an existing one.
 */
namespace Lantedor.ITS.DMS.Client.ConfigPages.Dialogs
{
    public enum EditorMode
    {
        Add,
        Edit,
    }
}
