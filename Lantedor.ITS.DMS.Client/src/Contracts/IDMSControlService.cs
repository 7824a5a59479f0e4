/*
 * Contract for client operations on signs and their plugins: creating and deleting signs, fonts,
 * messages and libraries, tags, blacklisted phrases, graphics, brightness, pixel tests and
 * configuration copying. Per-sign calls take a sign Guid, while common fonts, tags and the shared
 * library take a plugin Guid. Failure is reported in three ways: an out error string, a bool
 * return, or an IDmsControlServiceResult. Several members, such as SetMessage, Blank and Reset,
 * return nothing at all.
 */
using System;
using System.Collections.Generic;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Dms;

namespace Lantedor.ITS.DMS.Client.Contracts
{
    public interface IDMSControlService
    {
        string GetPluginVersion(Guid pluginGuid);

        Guid CreateDms(Guid pluginGuid, string dmsName, UserInfo user, Guid parentAreaGuid, DmsModel model,
            out string errorMsg);
        bool DeleteDms(Guid signId, UserInfo user, out string errorMsg);
        IReadOnlyDictionary<Guid, SimpleText> GetAvailableSimpleTextPlaceholders(Guid signId);

        /// <summary>
        /// timeoutMillis has no default here, while GetFontForSign waits 60000 ms unless told
        /// otherwise.
        /// </summary>
        IEnumerable<DMSComms.FontEntry> GetAllFontsForSign(Guid signId, bool getFromSign, out string errorMsg,
            int timeoutMillis);
        DMSComms.Font GetFontForSign(Guid signId, int fontIndex, out string errorMsg, int timeoutMillis = 60000);
        /// <summary>
        /// These sign font operations report failure through the Success and ErrorMessage of
        /// IDmsControlServiceResult rather than through an out string.
        /// </summary>
        IDmsControlServiceResult InitLoadFontsFromSign(Guid signId, UserInfo user);
        IDmsControlServiceResult LoadFontFromSign(Guid signId, UserInfo user, int fontIndex);
        IDmsControlServiceResult AddFontToSign(Guid signId, UserInfo user, int fontIndex, Guid fontGuid);
        IDmsControlServiceResult DeleteFontFromSign(Guid signId, UserInfo user, int fontIndex);
        void SaveFontToFileFromSign(Guid signId, int fontIndex, string filePath, out string errorMsg);
        void UploadFontToPluginFromSign(Guid signId, int fontIndex, out string errorMsg);

        void SetMessage(Guid signId, DMSLibraryMsg msg, UserInfo user);

        IDmsControlServiceResult AddMessageToSignLibrary(Guid signId, DMSLibraryMsg message, UserInfo user);
        IDmsControlServiceResult DeleteMessageFromSignLibrary(Guid signId, Guid messageId, UserInfo user);
        IDmsControlServiceResult AddMessageToSharedLibrary(Guid signId, DMSLibraryMsg message, UserInfo user);
        void UpdateSignLibrary(Guid signId, List<DMSLibraryMsg> messages, UserInfo user);

        void Blank(Guid signId, UserInfo user);

        void PollNow(Guid signId, UserInfo user);

        void Reset(Guid signId, UserInfo user);

        DMSInfo GetDms(Guid signId);

        IEnumerable<DMSInfo> GetAllSigns();

        IEnumerable<FontInfo> GetKnownFonts(Guid signId);
        /// <summary>
        /// Overload by UserInfo: this one yields full DMSComms.Font objects, while the one above
        /// yields FontInfo entries.
        /// </summary>
        IEnumerable<DMSComms.Font> GetKnownFonts(Guid signId, UserInfo user);

        DMSComms.Font GetFont(Guid pluginGuid, Guid fontId);
        DMSComms.Font GetFontForDms(Guid signId, Guid fontId);
        IEnumerable<DMSComms.FontEntry> GetCommonFontList(Guid pluginGuid);
        DMSComms.Font GetCommonFont(Guid pluginGuid, int fontIndex);

        void SetMode(Guid signId, DMSMode newMode, UserInfo user);

        Dictionary<Guid, FontInfo> GetKnownFontsDictionary(Guid signId);
        Dictionary<Guid, FontInfo> GetKnownFontsDictionaryForPlugin(Guid pluginGuid);

        DMSComms.DisplayInfo GetSignDisplayInfo(Guid signId);
        List<DMSTag> GetTags();
        List<DMSTag> GetTagsForPlugin(Guid pluginGuid);
        List<DMSTag> GetTagsForDms(Guid signId);
        void UpdateTags(Guid pluginGuid, IEnumerable<DMSTag> enumerable);
        IEnumerable<Phrase> GetBlackListedPhrases(Guid pluginGuid);
        /// <summary>
        /// deletePhrases defaults to null, so a caller can pass updates alone.
        /// </summary>
        bool UpdateBlackListedPhrases(Guid pluginGuid, IEnumerable<Phrase> updatePhrases, IEnumerable<Phrase> deletePhrases = null);
        void UpdateCategoryFilters(Guid signId, IEnumerable<CategoryFilter> filters);
        DMSComms.Font GetDefaultFont(Guid pluginGuid);
        Guid GetDefaultFontGuid(Guid pluginGuid);
        bool SetDefaultFont(Guid pluginGuid, Guid fontId);
        void UpdateFontList(Guid pluginGuid, List<FontInfo> fonts);
        /// <summary>
        /// Each tag call has two forms: per plugin, with a tag name and id, or by tag name across
        /// an explicit list of sign Guids.
        /// </summary>
        void ActivateTag(Guid pluginGuid, string tagName, int tagId);
        void ActivateTag(string tagName, List<Guid> signs);
        void DeactivateTag(Guid pluginGuid, string tagName, int tagId);
        void DeactivateTag(string tagName, List<Guid> signs);
        SharedLibraryMsgs GetSharedLibrary(Guid pluginGuid);
        void UpdateSharedLibrary(Guid pluginGuid, SharedLibraryMsgs msgs);
        bool CheckBlackListed(Guid pluginGuid, DMSLibraryMsg msg);
        bool RefreshGraphicsList(Guid signId, UserInfo user, out string errorMsg);
        bool AddGraphic(Guid signId, UserInfo user, DMSComms.Graphics.DMSGraphics graphic, out string errorMsg);
        bool DeleteGraphic(Guid signId, UserInfo user, int graphicIndex, out string errorMsg);
        bool SetSignFaceBrightness(Guid dmsId, DMSComms.BrightnessMode mode, int level, out string errMsg);

        IEnumerable<string> GetPageImagesFromMessageId(Guid dmsGuid, int messageId);
        /// <summary>
        /// The results of a pixel test are fetched later with GetPixelTestResults, using the sign
        /// and a test Guid.
        /// </summary>
        PixelTestInfo StartPixelTest(Guid signId, out string errMsg);
        DMSComms.PixelTestResults GetPixelTestResults(Guid signId, Guid testGuid, out string errMsg);
        IEnumerable<PixelTestInfo> GetPixelTestsList(Guid signId, out string errMsg);

        bool CopyDmsConfig(DMSInfo sourceDms, List<Guid> destList, out string errMsg);

    }
}
