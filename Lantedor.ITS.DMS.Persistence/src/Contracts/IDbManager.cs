/*
 * Declares the storage operations for sign-related data: fonts, signs, statuses, sign and shared
 * libraries, phrases, graphics, tags, category filters and message logs, plus a status query for
 * the store itself. It extends the per-sign indexed font contract, so an implementation must also
 * supply those four font operations.
 */
using System;
using System.Collections.Generic;
using Lantedor.ITS.DMS.Common.CustomEvents.Payloads;
using Lantedor.ITS.DMS.Common.Communication;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.ITS.DMS.Persistence.Models;
using DMSComms;
using DMSComms.Contracts;
using Lantedor.ITS.DMS.Common.Reports;

namespace Lantedor.ITS.DMS.Persistence.Contracts
{
    public interface IDbManager : IDmsFontPersistenceManager
    {
        DbStatus GetDbStatus();

        /// <summary>
        /// Like the other entity Add methods here apart from the message-log ones, this returns an
        /// int, while the update and delete methods report a bool.
        /// </summary>
        int AddDmsFont(DmsFont font);
        IEnumerable<DmsFont> GetDmsFonts();
        bool DeleteDmsFont(DmsFont font);
        DmsFont GetDmsFont(Guid fontGuid);
        bool UpdateDmsFont(DmsFont font);

        int AddDms(Dms dms);
        IEnumerable<Dms> GetDmsList();
        bool DeleteDms(Dms dms);
        bool UpdateDms(Dms dms);

        int AddDmsStatus(DmsStatus status);
        IEnumerable<DmsStatus> GetDmsStatusList();
        bool DeleteDmsStatus(DmsStatus status);
        bool UpdateDmsStatus(DmsStatus status);

        bool UpdateSignLibrary(DmsUpdateSignLibraryEventPayload payload);
        DmsUpdateSignLibraryEventPayload GetDmsSignLibraryPayload(Guid entityGuid);

        void AddDmsMessageLog(DmsMessageLog log);
        /// <summary>
        /// This overload also receives the current message, the sign's information and a font
        /// provider alongside the log entry.
        /// </summary>
        void AddDmsMessageLog(DmsMessageLog log, DMSMessage currentMsg, DMSInfo dmsInfo, IFontProvider fontProvider);
        /// <summary>
        /// Takes a cutoff time, a batch size and a per-batch delay in milliseconds, and reports the
        /// outcome as a bool.
        /// </summary>
        bool RetentionCleanup(DateTime thresholdDateTime, int batchSize, int batchDelayMs);

        IEnumerable<DMSTag> GetTags();
        bool UpdateTags(IEnumerable<DMSTag> tags);

        IEnumerable<CategoryFilter> GetDmsCategoryFilters(Guid dmsGuid);
        bool UpdateCategoryFilters(Guid dmsGuid, IEnumerable<CategoryFilter> filters);

        IList<MessageLog> GetMsgHistReportResults(MsgHistReportFilter dataFilter);

        IEnumerable<DMSLibraryMsg> GetSharedLibraryMsgs();
        Library GetSharedLibrary();
        bool UpdateSharedLibrary(Library sharedLibrary);
        int AddSharedLibraryMsg(DMSLibraryMsg msg);
        bool UpdateSharedLibraryMsg(DMSLibraryMsg msg);
        bool DeleteSharedLibraryMsg(DMSLibraryMsg msg);

        int AddDmsPhrase(DmsPhrase phrase);
        IEnumerable<DmsPhrase> GetDmsPhrases();
        IEnumerable<DmsPhrase> GetDmsPhrases(DmsPhraseType type);
        IEnumerable<DmsPhrase> GetBlackListPhrases();
        IEnumerable<DmsPhrase> GetWhiteListPhrases();        
        bool DeleteDmsPhrase(DmsPhrase phrase);
        bool UpdateDmsPhrases(IEnumerable<DmsPhrase> phrases);
        bool UpdateDmsPhrase(DmsPhrase phrase);

        int AddDmsGraphic(DmsGraphic graphic);
        /// <summary>
        /// Graphics are removed by sign Guid and integer index rather than by object, and are
        /// fetched or updated as a list per sign.
        /// </summary>
        bool DeleteDmsGraphic(Guid dmsGuid, int graphicIndex);
        bool UpdateDmsGraphics(Guid dmsGuid, IList<DmsGraphic> graphics);
        IList<DmsGraphic> GetDmsGraphicsList(Guid dmsGuid);

        IEnumerable<string> GetByMessageLogId(int dataMsgId);
    }
}
