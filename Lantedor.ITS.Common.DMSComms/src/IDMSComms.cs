/*
 * Declares the operations a sign driver offers, grouped as message control, brightness, status and
 * display, fonts, graphics and pixel testing, so callers can drive a sign without knowing its
 * protocol. Timeouts and retry counts are properties each implementation keeps. A pixel test takes
 * two calls, joined by the Guid the first one returns.
 */
using System;
using System.Collections.Generic;
using DMSComms.Graphics;

namespace DMSComms
{
    /// <summary>
    /// One sign, whatever the protocol that drives it.
    /// </summary>
    public interface IDMSComms
    {
        int CommTimeoutMillis { get; set; }
        int MaxRetries { get; set; }

        void SetLogger(ILogger logger);

        void SetMessage(DMSMessage msg);
        DMSMessage GetCurrentMessage();
        bool IsBlank();
        void Blank();
        void Reset();
        void SetCommLossTimeout(int minutes);

        BrightnessStatus GetBrightnessStatus();
        void SetBrightness(BrightnessMode mode, int level);
        int GetMaxManualBrightnessLevel();

        HWStatus GetHWStatus();
        DisplayInfo GetDisplayInfo();
        bool HasBeacons();
        void SetForegroundColorSimple(DMSColor color);
        void SetForegroundColor24Bit(DMSColor color);

        /// <summary>
        /// Returns a font index as an int, unlike IFontProvider.GetDefaultFont, which returns the
        /// Font itself.
        /// </summary>
        int GetDefaultFont();
        void SetDefaultFont(int FontIndex);
        Font GetFont(int FontIndex, bool ForceFullScan);
        IEnumerable<FontEntry> GetFontList(bool CheckFullTable);
        void StoreFont(int FontIndex, Font Font);
        void DeleteFont(int FontIndex);
        void ConfigureFontCharacter(int FontIndex, FontChar FontChar);

        int GetGraphicBlockSize();
        int GetMaxGraphics();
        int GetMaxGraphicSizeBytes();
        /// <summary>
        /// By default the pixels are read and typeOverride is notUsed, the DmsGraphicType value for
        /// no scheme given.
        /// </summary>
        DMSGraphics GetDMSGraphic(int index, int blockSize, bool getPixmap = true, DmsGraphicType typeOverride = DmsGraphicType.notUsed);
        DMSGraphics GetStoredGraphic(int number, DmsGraphicType typeOverride = DmsGraphicType.notUsed);
        IEnumerable<DMSGraphics> GetStoredGraphics(DmsGraphicType typeOverride = DmsGraphicType.notUsed);
        void StoreGraphic(DMSGraphics graphic);
        void DeleteGraphic(int index);

        Guid PerformPixelTest();
        PixelTestResults GetPixelTestResults(Guid testGuid);
    }
}
