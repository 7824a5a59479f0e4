using System;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.ITS.DMS.Client.Properties;

namespace Lantedor.ITS.DMS.Client.Helpers
{
    public static class ControlModeHelper
    {
		/// <summary>
		/// Gets a displayable string for a given control mode. Use this method for all centralized locations for consistency.
		/// </summary>
		/// <param name="mode">The control mode of which to get the string.</param>
		/// <returns>The string representation of a control mode.</returns>
		/// <exception cref="ArgumentOutOfRangeException"> if you pass a control mode that is out of range based on updates.</exception>
		public static string GetControlModeName(ControlMode mode)
        {
            switch (mode)
            {
                case ControlMode.Direct:
                    return Resources.STE_LABEL_CTRL_MODE_DIRECT;
                case ControlMode.External:
                    return Resources.STE_LABEL_CTRL_MODE_EXTERNAL;
                case ControlMode.ExternalRest:
                    return Resources.STE_LABEL_CTRL_MODE_EXTERNAL_REST;
                // Any mode not listed here throws, so adding a control mode requires adding its
                // display string here too.
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode));
            }
        }
    }
}
