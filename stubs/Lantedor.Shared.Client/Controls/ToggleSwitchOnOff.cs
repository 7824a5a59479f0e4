// Stand-in for the platform's shared client controls (Lantedor.Shared.Client): an on/off switch.
// Compile-only: WPF does not run here.
using System.Windows.Controls.Primitives;

namespace Lantedor.Shared.Client.Controls
{
    /// <summary>
    /// A check box drawn as a switch: IsChecked true is on.
    /// </summary>
    public class ToggleSwitchOnOff : ToggleButton
    {
    }
}
