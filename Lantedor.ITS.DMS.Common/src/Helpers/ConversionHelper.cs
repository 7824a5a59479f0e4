/*
 * Converts seconds to whole minutes, rounding halves to even, so 150 seconds gives 2.
 */
using System;

namespace Lantedor.ITS.DMS.Common.Helpers
{
	public static class ConversionHelper
	{
		public static int ConvertSecondsToMinutes(int seconds)
		{
			return (int)Math.Round((float)seconds / 60f);
		}
	}
}
