using System;

namespace DMSComms
{
    /// <summary>
    /// Pixel failure kinds, one per bit of the NTCIP 1203 pixelFailureStatus object, in bit order.
    /// </summary>
    [Flags]
    public enum PixelFailureType
    {
        shortedPixelOrOpenDriver = 1,
        colorError = 2,
        brightnessError = 4,
        dimTest = 8,
        openPixelOrShortedDriver = 16,
        backgroundError = 32
    }
}
