using System.Windows.Controls;

namespace Lantedor.ITS.Common.ITSCommon.Client.Controls.Content
{
    /// <summary>
    /// One tab of a TabsTileView. Being its own TabItem, it shows its Header and Content in the
    /// view's TabControl without any template.
    /// </summary>
    public class Tab : TabItem
    {
    }
}
