/*
 * DbManager puts one persistence API in front of a set of per-table handler objects, all built
 * once over the same connection factory. Most public methods convert between domain types (library
 * messages, tags, category filters, indexed fonts, sign-library payloads) and database models.
 * They then call a handler through the generic helpers, which log the calling member's name and
 * turn any exception into a sentinel result: -1 for inserts, false for updates and deletes, null
 * for list reads. A few methods call handlers directly, so their exceptions reach the caller
 * instead. Logging a message with page images must insert the log row first, because the images
 * are keyed to the id that insert returns.
 */
using Common.Logging;
using Lantedor.ITS.Common.ITSCommon.Persistence.Contracts;
using ITSCommon.Serialization;
using Lantedor.ITS.DMS.Common.Communication;
using Lantedor.ITS.DMS.Common.CustomEvents.Payloads;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.ITS.DMS.Common.Reports;
using DMSComms;
using DMSComms.Contracts;
using Lantedor.ITS.DMS.Persistence.Contracts;
using Lantedor.ITS.DMS.Persistence.Handlers;
using Lantedor.ITS.DMS.Persistence.Models;
using Lantedor.ITS.DMS.Persistence.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Lantedor.ITS.DMS.Persistence
{
    public class DbManager : IDbManager, IDmsFontPersistenceManager
    {
        /// <summary>
        /// One static logger is shared by all instances; the helpers log through it at Debug on
        /// entry and at Error when they swallow an exception.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DbManager));
        /// <summary>
        /// Kept after construction only for GetDbStatus and CurrentConnectionString; the handlers
        /// below receive the same factory instance.
        /// </summary>
        private readonly IDbConnectionFactory m_connectionFactory;

        #region Db Handlers
        private readonly DmsFontHandler m_dmsFontHandler;
        private readonly DmsHandler m_dmsHandler;
        private readonly DmsStatusHandler m_dmsStatusHandler;
        private readonly DmsSignLibraryHandler m_dmsSignLibraryHandler;
        private readonly DmsLogHandler m_dmsLogHandler;
        private readonly DmsTagHandler m_dmsTagHandler;
        private readonly DmsCategoryFilterHandler m_dmsCategoryHandler;
        private readonly DmsSharedLibraryHandler m_dmsSharedLibraryHandler;
        private readonly DmsPhraseHandler m_dmsPhraseHandler;
        private readonly DmsGraphicHandler m_dmsGraphicHandler;
        private readonly DmsMessageLogPageImageHandler m_dmsMessageLogPageImageHandler;
        private readonly MessageLogHandler m_messageLogHandler;
        private readonly DmsSignFontHandler m_dmsSignFontHandler;

        #endregion Db Handlers

        /// <summary>
        /// The factory is checked before any handler is built, so a null argument fails here
        /// instead of on the first database call.
        /// </summary>
        public DbManager(IDbConnectionFactory factory)
        {
            if (factory == null)
            {
                throw new ArgumentNullException(nameof(factory));
            }

            m_connectionFactory = factory;
            m_dmsFontHandler = new DmsFontHandler(m_connectionFactory);
            m_dmsStatusHandler = new DmsStatusHandler(m_connectionFactory);
            m_dmsHandler = new DmsHandler(m_connectionFactory);
            m_dmsSignLibraryHandler = new DmsSignLibraryHandler(m_connectionFactory);
            m_dmsLogHandler = new DmsLogHandler(m_connectionFactory);
            m_dmsTagHandler = new DmsTagHandler(m_connectionFactory);
            m_dmsCategoryHandler = new DmsCategoryFilterHandler(m_connectionFactory);
            m_dmsSharedLibraryHandler = new DmsSharedLibraryHandler(m_connectionFactory);
            m_dmsPhraseHandler = new DmsPhraseHandler(m_connectionFactory);
            m_dmsGraphicHandler = new DmsGraphicHandler(m_connectionFactory);
            m_dmsMessageLogPageImageHandler = new DmsMessageLogPageImageHandler(m_connectionFactory);
            m_messageLogHandler = new MessageLogHandler(m_connectionFactory);
            m_dmsSignFontHandler = new DmsSignFontHandler(m_connectionFactory);
        }

        /// <summary>
        /// Probes the database by opening a connection and disposing it at once. Any exception
        /// thrown while getting or disposing it, whatever its cause, is logged and reported as
        /// DbStatus.Error. Reaching the end without an exception yields Ready.
        /// </summary>
        public DbStatus GetDbStatus()
        {
            try
            {
                using (m_connectionFactory.GetConnection())
                {
                }
            }
            catch (Exception ex)
            {
                Logger.Error("GetDbStatus: Exception occurred while getting connections", ex);
                return DbStatus.Error;
            }
            return DbStatus.Ready;
        }

        internal string CurrentConnectionString()
        {
            return m_connectionFactory.GetConnectionString();
        }

        #region Helper Methods

        /// <summary>
        /// Wraps handler.Insert. The name parameter is filled by CallerMemberName, so a call from
        /// AddDmsFont logs "AddDmsFont &lt;model&gt;". On an exception the error is logged and -1
        /// is returned, so callers must treat a non-positive result as failure rather than catch
        /// anything.
        /// </summary>
        private static int AddToDb<THandler, TDbModel>(THandler handler, TDbModel model, [CallerMemberName] string name = "")
            where THandler : DbHandler<TDbModel>
            where TDbModel : DbModel
        {
            Logger.Debug($"{name} {model}");
            try
            {
                return handler.Insert(model);
            }
            catch (Exception ex)
            {
                Logger.Error($"{name}: Exception caught.", ex);
            }

            return -1;
        }

        /// <summary>
        /// Returns the handler's full list, or null if the read threw. Callers that enumerate the
        /// result either guard with ?? Enumerable.Empty or let the null pass on to their own
        /// caller.
        /// </summary>
        private static IEnumerable<TDbModel> GetListFromDb<THandler, TDbModel>(THandler handler, [CallerMemberName] string name = "")
            where THandler : DbHandler<TDbModel>
            where TDbModel : DbModel
        {
            IEnumerable<TDbModel> result = null;
            Logger.Debug(name);
            try
            {
                result = handler.GetList();
            }
            catch (Exception ex)
            {
                Logger.Error($"{name}: Exception caught.", ex);
            }

            return result;
        }

        /// <summary>
        /// Same as the parameterless overload but scoped to one entity guid through
        /// handler.GetList(guid); a failure likewise yields null, not an empty sequence.
        /// </summary>
        private static IEnumerable<TDbModel> GetListFromDb<THandler, TDbModel>(THandler handler, Guid guid, [CallerMemberName] string name = "")
            where THandler : DbHandler<TDbModel>
            where TDbModel : DbModel
        {
            IEnumerable<TDbModel> result = null;
            Logger.Debug(name);
            try
            {
                result = handler.GetList(guid);
            }
            catch (Exception ex)
            {
                Logger.Error($"{name}: Exception caught.", ex);
            }

            return result;
        }

        /// <summary>
        /// Wraps handler.Delete; an exception is logged and reported as false, which is
        /// indistinguishable from a handler returning false.
        /// </summary>
        private static bool DeleteFromDb<THandler, TDbModel>(THandler handler, TDbModel model, [CallerMemberName] string name = "")
             where THandler : DbHandler<TDbModel>
             where TDbModel : DbModel
        {
            Logger.Debug($"{name} {model}");
            try
            {
                return handler.Delete(model);
            }
            catch (Exception ex)
            {
                Logger.Error($"{name}: Exception caught.", ex);
            }

            return false;
        }

        /// <summary>
        /// Single-model update; exceptions become false after logging, matching DeleteFromDb.
        /// </summary>
        private static bool UpdateToDb<THandler, TDbModel>(THandler handler, TDbModel model, [CallerMemberName] string name = "")
            where THandler : DbHandler<TDbModel>
            where TDbModel : DbModel
        {
            Logger.Debug($"{name} {model}");
            try
            {
                return handler.Update(model);
            }
            catch (Exception ex)
            {
                Logger.Error($"{name}: Exception caught.", ex);
            }

            return false;
        }

        /// <summary>
        /// Passes a whole list together with the owning entity guid to handler.Update(models,
        /// guid). Category filters and sign fonts use this overload for one entity's complete set.
        /// </summary>
        private static bool UpdateToDb<THandler, TDbModel>(THandler handler, IList<TDbModel> models, Guid entityGuid, [CallerMemberName] string name = "")
            where THandler : DbHandler<TDbModel>
            where TDbModel : DbModel
        {
            Logger.Debug($"{name} {models}");
            try
            {
                return handler.Update(models, entityGuid);
            }
            catch (Exception ex)
            {
                Logger.Error($"{name}: Exception caught.", ex);
            }

            return false;
        }

        /// <summary>
        /// List update without an entity guid, used for phrases, tags, the shared library and
        /// message-log page images.
        /// </summary>
        private static bool UpdateListToDb<THandler, TDbModel>(THandler handler, IEnumerable<TDbModel> models, [CallerMemberName] string name = "")
            where THandler : DbHandler<TDbModel>
            where TDbModel : DbModel
        {
            Logger.Debug($"{name} {models}");
            try
            {
                return handler.Update(models);
            }
            catch (Exception ex)
            {
                Logger.Error($"{name}: Exception caught.", ex);
            }

            return false;
        }

        #endregion Helper Methods

        #region DmsFont Methods

        public int AddDmsFont(DmsFont font)
        {
            return AddToDb(m_dmsFontHandler, font);
        }

        public IEnumerable<DmsFont> GetDmsFonts()
        {
            // The type arguments are spelled out because the parameterless list helper has no
            // model argument from which they could be inferred.
            return GetListFromDb<DmsFontHandler, DmsFont>(m_dmsFontHandler);
        }

        public bool DeleteDmsFont(DmsFont font)
        {
            return DeleteFromDb(m_dmsFontHandler, font);
        }

        /// <summary>
        /// On failure this returns a new, default DmsFont rather than null, so callers cannot tell
        /// a failed lookup from a font with default values by a null check.
        /// </summary>
        public DmsFont GetDmsFont(Guid fontGuid)
        {
            try
            {
                return m_dmsFontHandler.Get(fontGuid);
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to get the font by its guid.", ex);
                return new DmsFont();
            }
        }

        public bool UpdateDmsFont(DmsFont font)
        {
            return UpdateToDb(m_dmsFontHandler, font);
        }
        #endregion DmsFont Methods

        #region Dms Phrases methods

        public int AddDmsPhrase(DmsPhrase phrase)
        {
            return AddToDb(m_dmsPhraseHandler, phrase);
        }

        /// <summary>
        /// A failed read (null) is replaced by an empty sequence before filtering. The Where is
        /// lazy, so the filter runs only when the result is enumerated.
        /// </summary>
        public IEnumerable<DmsPhrase> GetBlackListPhrases()
        {
            return (GetDmsPhrases() ?? Enumerable.Empty<DmsPhrase>()).Where(x => x.IsBlackList);
        }

        /// <summary>
        /// The complement of GetBlackListPhrases; every phrase lands in exactly one of the two
        /// lists according to IsBlackList.
        /// </summary>
        public IEnumerable<DmsPhrase> GetWhiteListPhrases()
        {
            return (GetDmsPhrases() ?? Enumerable.Empty<DmsPhrase>()).Where(x => !x.IsBlackList);
        }

        public bool DeleteDmsPhrase(DmsPhrase phrase)
        {
            return DeleteFromDb(m_dmsPhraseHandler, phrase);
        }

        public bool UpdateDmsPhrases(IEnumerable<DmsPhrase> phrases)
        {
            return UpdateListToDb(m_dmsPhraseHandler, phrases);
        }

        public bool UpdateDmsPhrase(DmsPhrase phrase)
        {
            return UpdateToDb(m_dmsPhraseHandler, phrase);
        }

        public IEnumerable<DmsPhrase> GetDmsPhrases()
        {
            return GetListFromDb<DmsPhraseHandler, DmsPhrase>(m_dmsPhraseHandler);
        }

        /// <summary>
        /// ALL returns every phrase. An undefined enum value is logged and yields an empty list.
        /// </summary>
        public IEnumerable<DmsPhrase> GetDmsPhrases(DmsPhraseType type)
        {
            // With ALL a failed read yields null, while BLACK_LIST and WHITE_LIST never do because
            // they guard the null themselves.
            IEnumerable<DmsPhrase> phrases;
            switch (type)
            {
                case DmsPhraseType.ALL:
                    phrases = GetDmsPhrases();
                    break;
                case DmsPhraseType.BLACK_LIST:
                    phrases = GetBlackListPhrases();
                    break;
                case DmsPhraseType.WHITE_LIST:
                    phrases = GetWhiteListPhrases();
                    break;
                default:
                    phrases = new List<DmsPhrase>();
                    Logger.Error($"Type: {type} not found. Unable to get the DmsPhrases.");
                    break;
            }

            return phrases;
        }

        #endregion Dms phrases methods

        #region DMS database Methods

        public int AddDms(Dms dms)
        {
            return AddToDb(m_dmsHandler, dms);
        }

        public IEnumerable<Dms> GetDmsList()
        {
            return GetListFromDb<DmsHandler, Dms>(m_dmsHandler);
        }

        public bool DeleteDms(Dms dms)
        {
            return DeleteFromDb(m_dmsHandler, dms);
        }

        public bool UpdateDms(Dms dms)
        {
            return UpdateToDb(m_dmsHandler, dms);
        }

        #endregion DMS database Methods

        #region Status Methods

        public int AddDmsStatus(DmsStatus status)
        {
            return AddToDb(m_dmsStatusHandler, status);
        }

        public IEnumerable<DmsStatus> GetDmsStatusList()
        {
            return GetListFromDb<DmsStatusHandler, DmsStatus>(m_dmsStatusHandler);
        }

        public bool DeleteDmsStatus(DmsStatus status)
        {
            return DeleteFromDb(m_dmsStatusHandler, status);
        }

        public bool UpdateDmsStatus(DmsStatus status)
        {
            return UpdateToDb(m_dmsStatusHandler, status);
        }

        #endregion Status Methods

        #region Sign library methods

        public bool UpdateSignLibrary(DmsUpdateSignLibraryEventPayload payload)
        {
            if (payload == null) throw new ArgumentNullException(nameof(payload));

            // The payload's messages are converted to sign-library rows stamped with
            // payload.EntityGuid, and that same guid scopes the list update.
            return UpdateToDb(m_dmsSignLibraryHandler, ConvertFromPayload(payload), payload.EntityGuid);
        }

        public DmsUpdateSignLibraryEventPayload GetDmsSignLibraryPayload(Guid entityGuid)
        {
            // The member name is given explicitly here, so logs show "GetDMSLibrarySignList"
            // instead of this method's name.
            var list = GetListFromDb<DmsSignLibraryHandler, DmsSignLibraryMsg>(m_dmsSignLibraryHandler, entityGuid, "GetDMSLibrarySignList");
            // The payload is built with the requested guid even when the rows came back for it;
            // the rows' own DmsGuid values are not read back into the payload.
            return ConvertToPayload(list, entityGuid);
        }

        #endregion Sign library methods

        #region Dms Tag Methods

        //DMS tags

        public IEnumerable<DMSTag> GetTags()
        {
            // Each database tag is mapped to a DMSTag through the DmsTag-to-DMSTag overload of
            // ConvertDmsTag, copying DisplayName, Name and Id.
            return GetListFromDb<DmsTagHandler, DmsTag>(m_dmsTagHandler).Select(ConvertDmsTag);
        }

        public bool UpdateTags(IEnumerable<DMSTag> tags)
        {
            // The conversion is materialized with ToList before the helper runs, so a failing
            // conversion throws here, outside the helper's try block.
            return UpdateListToDb(m_dmsTagHandler, tags.Select(ConvertDmsTag).ToList());
        }

        #endregion Dms Tag Methods

        #region Category Filter Methods

        //DMS category filter
        public IEnumerable<CategoryFilter> GetDmsCategoryFilters(Guid dmsGuid)
        {
            // A failed read becomes an empty list. The mapping copies the row's Id into DbId and
            // DmsEntityGuid into DmsGuid, the reverse of UpdateCategoryFilters, and ToList fixes
            // the result before it is returned.
            return (GetListFromDb<DmsCategoryFilterHandler, DmsCategoryFilter>(m_dmsCategoryHandler, dmsGuid) ?? Enumerable.Empty<DmsCategoryFilter>()).Select(f => new CategoryFilter
            {
                Category = f.Category,
                DmsGuid = f.DmsEntityGuid,
                DbId = f.Id
            }).ToList();
        }

        public bool UpdateCategoryFilters(Guid dmsGuid, IEnumerable<CategoryFilter> filters)
        {
            // DbId goes back into the row's Id so the handler receives each filter with its
            // existing key; a filter's own DmsGuid is copied as given, while dmsGuid is passed
            // separately to scope the update.
            var dbFilters = filters.Select(f => new DmsCategoryFilter
            {
                Category = f.Category,
                DmsEntityGuid = f.DmsGuid,
                Id = f.DbId
            }).ToList();

            return UpdateToDb(m_dmsCategoryHandler, dbFilters, dmsGuid);
        }
        #endregion Category Filter Methods

        #region DMS Shared Library Messages

        public int AddSharedLibraryMsg(DMSLibraryMsg msg)
        {
            // Add, update and delete each convert the message with ConvertSharedLibraryMsgDb, so
            // msg.Id becomes LibraryMsgGuid and msg.DbId becomes the row Id.
            return AddToDb(m_dmsSharedLibraryHandler, ConvertSharedLibraryMsgDb(msg));
        }

        public bool UpdateSharedLibraryMsg(DMSLibraryMsg msg)
        {
            return UpdateToDb(m_dmsSharedLibraryHandler, ConvertSharedLibraryMsgDb(msg));
        }

        public bool DeleteSharedLibraryMsg(DMSLibraryMsg msg)
        {
            return DeleteFromDb(m_dmsSharedLibraryHandler, ConvertSharedLibraryMsgDb(msg));
        }

        public IEnumerable<DMSLibraryMsg> GetSharedLibraryMsgs()
        {
            // Each stored row is converted back into a DMSLibraryMsg through the DmsRoleLibraryMsg
            // overload.
            return GetListFromDb<DmsSharedLibraryHandler, DmsRoleLibraryMsg>(m_dmsSharedLibraryHandler).Select(ConvertSharedLibraryMsgDb);
        }

        public Library GetSharedLibrary()
        {
            // A fresh Library is filled from the stored messages, which are materialized with
            // ToList first so the database read finishes before Library.Update runs.
            Library lib = new Library();
            lib.Update(GetSharedLibraryMsgs().ToList(), false);
            return lib;
        }

        public bool UpdateSharedLibrary(Library sharedLibrary)
        {
            if (sharedLibrary == null) throw new ArgumentNullException(nameof(sharedLibrary));
            // Every message in the library is converted and sent in one list update; a null
            // library is rejected before any conversion.
            return UpdateListToDb(m_dmsSharedLibraryHandler, sharedLibrary.GetMessages().Select(ConvertSharedLibraryMsgDb).ToList());
        }

        #endregion DMS Shared Library Messages

        #region Graphics

        public int AddDmsGraphic(DmsGraphic graphic)
        {
            return AddToDb(m_dmsGraphicHandler, graphic);
        }

        /// <summary>
        /// Graphics methods call the handler directly without the helpers, so exceptions propagate
        /// to the caller and nothing is logged here.
        /// </summary>
        public bool DeleteDmsGraphic(Guid dmsGuid, int graphicIndex)
        {
            return m_dmsGraphicHandler.Delete(dmsGuid, graphicIndex);
        }

        public bool UpdateDmsGraphics(Guid dmsGuid, IList<DmsGraphic> graphics)
        {
            return m_dmsGraphicHandler.Update(graphics, dmsGuid);
        }

        public IList<DmsGraphic> GetDmsGraphicsList(Guid dmsGuid)
        {
            return m_dmsGraphicHandler.GetList(dmsGuid);
        }

        #endregion

        #region DMS Message Logs
        public void AddDmsMessageLog(DmsMessageLog log)
        {
            AddToDb(m_dmsLogHandler, log);
        }

        public void AddDmsMessageLog(DmsMessageLog log, DMSMessage currentMsg, DMSInfo dmsInfo, IFontProvider fontProvider)
        {
            // The log row must be inserted first: its returned id is the key the page images are
            // created with. AddToDb reports failure as -1, so only an id above zero lets the image
            // step run.
            int logId = AddToDb(m_dmsLogHandler, log);
            if (logId > 0)
            {
                // Page images are rendered from the current message, the sign info and the font
                // provider, and each is tagged with logId before being written as one list update.
                IEnumerable<DmsMessageLogPageImage> images = DmsMessageLogPageImage.Create(currentMsg, dmsInfo, fontProvider, logId);
                UpdateListToDb(m_dmsMessageLogPageImageHandler, images);
            }
            else
            {
                Logger.Error("Failed to add to the DmsMessageLog table, so we cannot add to the DmsMessageLogPageImage table.");
            }
        }

        public IList<MessageLog> GetMsgHistReportResults(MsgHistReportFilter dataFilter)
        {
            // Report queries go straight to the handler, so exceptions are not caught here.
            return m_messageLogHandler.GetList(dataFilter);
        }

        public IEnumerable<string> GetByMessageLogId(int dataMsgId)
        {
            // Only the ImageString of each page image is returned, materialized into a list.
            return m_dmsMessageLogPageImageHandler.GetListByMessageLogId(dataMsgId).Select(log => log.ImageString).ToList();
        }

        /// <summary>
        /// Exceptions and a false handler result both end in false, but each is logged with its own
        /// message; thresholdDateTime, batchSize and batchDelayMs are passed through unchanged.
        /// </summary>
        public bool RetentionCleanup(DateTime thresholdDateTime, int batchSize, int batchDelayMs)
        {
            bool result;
            try
            {
                result = m_dmsLogHandler.Delete(thresholdDateTime, batchSize, batchDelayMs);
            }
            catch (Exception ex)
            {
                Logger.Error($"An error occurred while deleting message logs from database: {ex}");
                return false;
            }

            if (!result)
            {
                Logger.Error("Unable to delete message logs from database");
            }

            return result;
        }
        #endregion DMS Message Logs

        #region Conversion Methods

        // Sign library
        private static DmsSignLibraryMsg GetDbLibraryMsg(DMSLibraryMsg msg, Guid entityGuid)
        {
            // The message's Id becomes DmsSignLibraryMsgGuid and the owning sign's guid becomes
            // DmsGuid; the shared fields are filled afterwards by ConvertLibraryMsgDb.
            DmsSignLibraryMsg dbMsg = new DmsSignLibraryMsg() { DmsGuid = entityGuid, ParentMsgGuid = msg.ParentMsgGuid, DmsSignLibraryMsgGuid = msg.Id };
            ConvertLibraryMsgDb(dbMsg, msg);
            return dbMsg;
        }

        private static DMSLibraryMsg GetDmsLibraryMsg(DmsSignLibraryMsg msgDb)
        {
            // The inverse of GetDbLibraryMsg: the shared fields are copied first, then
            // ParentMsgGuid and the message guid are restored from the row.
            DMSLibraryMsg dmsLibMsg = ConvertLibraryMsgDb(msgDb);
            dmsLibMsg.ParentMsgGuid = msgDb.ParentMsgGuid;
            dmsLibMsg.Id = msgDb.DmsSignLibraryMsgGuid;
            return dmsLibMsg;
        }

        // Shared library
        private static DmsRoleLibraryMsg ConvertSharedLibraryMsgDb(DMSLibraryMsg msg)
        {
            // For shared-library rows the message's Id is stored as LibraryMsgGuid; the other
            // fields come from ConvertLibraryMsgDb.
            DmsRoleLibraryMsg dbMsg = new DmsRoleLibraryMsg
            {
                LibraryMsgGuid = msg.Id
            };

            ConvertLibraryMsgDb(dbMsg, msg);
            return dbMsg;
        }

        private static DMSLibraryMsg ConvertSharedLibraryMsgDb(DmsRoleLibraryMsg msg)
        {
            // Restores Id from LibraryMsgGuid after the shared field copy, so an add followed by a
            // read returns the same Id.
            DMSLibraryMsg sharedMsg = ConvertLibraryMsgDb(msg);
            sharedMsg.Id = msg.LibraryMsgGuid;
            return sharedMsg;
        }

        //Since LibraryMsgs have the same properties but are separated out on tables
        private static void ConvertLibraryMsgDb(DmsLibraryMsgDbBase msgBase, DMSLibraryMsg msg)
        {
            // msg.Msg must not be null, since its fields are read into the Msg-prefixed columns;
            // the owner IP is stored as serialized text rather than as an address value.
            var baseMsg = msg.Msg;
            msgBase.Activated = msg.Activated;
            msgBase.Category = msg.Category;
            msgBase.Name = msg.Name;
            msgBase.Priority = msg.Priority;
            msgBase.Selected = msg.Selected;
            msgBase.Rank = msg.Rank;
            msgBase.Id = msg.DbId;

            msgBase.MsgBeaconsActive = baseMsg.BeaconsActive;
            msgBase.MsgDurationMins = baseMsg.DurationMins;
            msgBase.MsgMulti = baseMsg.Multi;
            msgBase.MsgOwnerIpJson = SerializationHelper.Serialize(baseMsg.OwnerIP);
            msgBase.MsgPriority = baseMsg.Priority;
            msgBase.MsgOwner = baseMsg.Owner;
            // Existing tags are cleared before the new ones are added, so converting into a reused
            // row replaces its tags instead of appending. The cast requires Tags to be a
            // List<DmsTag> at runtime; any other IList implementation would throw
            // InvalidCastException.
            msgBase.Tags.Clear();
            ((List<DmsTag>)msgBase.Tags).AddRange(msg.Tags.Select(ConvertDmsTag));
        }

        /// <summary>
        /// Rebuilds the DMSMessage from the stored Multi, BeaconsActive and Owner columns. A blank
        /// or whitespace owner-IP column falls back to a fixed default address instead of being
        /// deserialized.
        /// </summary>
        private static DMSLibraryMsg ConvertLibraryMsgDb(DmsLibraryMsgDbBase msgDb)
        {
            DMSLibraryMsg msg = new DMSLibraryMsg
            {
                Msg = new DMSMessage(msgDb.MsgMulti, msgDb.MsgBeaconsActive, msgDb.MsgOwner)
                {
                    DurationMins = msgDb.MsgDurationMins,
                    Priority = msgDb.MsgPriority,
                    OwnerIP = string.IsNullOrWhiteSpace(msgDb.MsgOwnerIpJson) ? new System.Net.IPAddress(new byte[] { 127, 0, 0, 1 }) : SerializationHelper.Deserialize<System.Net.IPAddress>(msgDb.MsgOwnerIpJson)
                },
                Activated = msgDb.Activated,
                Name = msgDb.Name,
                Selected = msgDb.Selected,
                Priority = msgDb.Priority,
                Category = msgDb.Category,
                DbId = msgDb.Id,
                Rank = msgDb.Rank,
                Tags = msgDb.Tags.Select(ConvertDmsTag).ToList()
            };
            return msg;
        }

        // Utilities
        private static DMSTag ConvertDmsTag(DmsTag tag)
        {
            // Tag conversion copies the same three fields in both directions, so a tag round-trips
            // unchanged.
            return new DMSTag
            {
                DisplayName = tag.DisplayName,
                Name = tag.Name,
                Id = tag.Id
            };
        }

        private static DmsTag ConvertDmsTag(DMSTag tag)
        {
            return new DmsTag
            {
                DisplayName = tag.DisplayName,
                Name = tag.Name,
                Id = tag.Id
            };
        }

        private static IList<DmsSignLibraryMsg> ConvertFromPayload(DmsUpdateSignLibraryEventPayload payload)
        {
            // Every library message is stamped with the payload's EntityGuid, whatever its own
            // origin.
            return payload.Library.Select(msg => GetDbLibraryMsg(msg, payload.EntityGuid)).ToList();
        }

        private static DmsUpdateSignLibraryEventPayload ConvertToPayload(IEnumerable<DmsSignLibraryMsg> list, Guid entityGuid)
        {
            // ToList materializes the messages, so the payload does not keep a lazy query over the
            // database rows.
            return new DmsUpdateSignLibraryEventPayload
            {
                EntityGuid = entityGuid,
                Library = list.Select(GetDmsLibraryMsg).ToList()
            };
        }
        #endregion Conversion Methods

        #region DMS Fonts
        public void AddFont(Guid dmsId, IndexedFont font)
        {
            // The font is stored as its XML string and is read back by GetFonts with
            // Font.ReadFromString.
            var dbFont = font.Font.GetXmlString();

            DmsSignFont signFont = new DmsSignFont
            {
                DmsEntityGuid = dmsId, DmsFontIndex = font.Index, DmsFontXml = dbFont
            };

                        // The insert result is discarded, so a failed add is only logged by the
                        // helper and never reported to the caller.
                        AddToDb(m_dmsSignFontHandler, signFont);
        }

        public void DeleteFont(Guid dmsId, int index)
        {
            // Delete errors are caught and logged; the caller gets no indication of success or
            // failure.
            try
            {
                m_dmsSignFontHandler.Delete(dmsId, index);
            }
            catch (Exception ex)
            {
                Logger.Error("Error deleting Dms sign font", ex);
            }
        }

        public void ReplaceFonts(Guid dmsId, IEnumerable<IndexedFont> fontList)
        {
            // The Select is lazy; it runs, and calls GetXmlString on each font, only when ToList
            // is called below.
            var dbFonts = fontList.Select(x => new DmsSignFont { DmsEntityGuid = dmsId, DmsFontIndex = x.Index, DmsFontXml = x.Font.GetXmlString() });

            // The whole set for dmsId is sent through the list-plus-guid update overload, the same
            // one used for category filters.
            UpdateToDb(m_dmsSignFontHandler, dbFonts.ToList(), dmsId);
        }

        public IEnumerable<IndexedFont> GetFonts(Guid dmsId)
        {
            // A failed read yields null here, not an empty list.
            var dbList = GetListFromDb<DmsSignFontHandler, DmsSignFont>(m_dmsSignFontHandler, dmsId);

            try
            {
                // If the read returned null, or any stored XML fails to parse, the exception is
                // caught and the caller gets an empty list. Because ToList runs inside the try,
                // one bad font discards the whole set.
                return dbList.Select(x => new IndexedFont(Font.ReadFromString(x.DmsFontXml), x.DmsFontIndex)).ToList();
            }
            catch (Exception ex)
            {
                Logger.Error($"Error reading fonts for DMS {dmsId}", ex);
            }

            return new List<IndexedFont>();
        }


        #endregion
    }
}
