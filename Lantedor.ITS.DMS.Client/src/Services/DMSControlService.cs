/*
 * Turns DMS operations into synchronous request/response exchanges with server plugin roles and
 * converts the replies into return values, error strings or log entries. Sign-specific methods
 * first find the owning plugin. GetDmsPluginGuid reads it from the DMSConfiguration serialized in
 * the sign's custom entity. GetPluginRole does the same but falls back to the sign Guid itself.
 * Plugin-wide methods take the plugin Guid directly, and GetTags, GetAllSigns and the broadcast
 * tag overloads loop over every plugin role that GetDmsPlugins finds. A failed response becomes an
 * empty, null or false result or an error string, and usually a log entry as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Client.Helpers;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Communication;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.Sdk;
using Lantedor.Sdk.Diagnostics.Logging.Core;
using Lantedor.Sdk.Entities;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Client.Services
{
    /// <summary>
    /// This service class provides interaction with the DMS signs via the plugin.
    /// </summary>
    public sealed class DMSControlService : IDMSControlService, IDisposable
    {
        /// <summary>
        /// Class-wide logger that every method uses for failure and success traces. Because it is
        /// static, all instances of the service write through the same logger object.
        /// </summary>
        private static readonly Logger m_logger = Logger.CreateClassLogger(typeof(DMSControlService));
        /// <summary>
        /// Used to look up sign custom entities and plugin roles, to list roles when enumerating
        /// plugins, to read the logged-in user for tag requests, and to build the RequestSender
        /// used by the two per-sign font queries.
        /// </summary>
        private readonly IEngine m_engine;
        /// <summary>
        /// Sends each request synchronously to a role Guid and blocks until a response arrives or
        /// the timeout passes. Every request in this class goes through it, except those in
        /// GetAllFontsForSign and GetFontForSign, which use a RequestSender instead.
        /// </summary>
        private readonly ITSCommon.Client.Contracts.IRequestHelper m_requestHelper;
        /// <summary>
        /// Written into a failed response's ErrorDetails when that text is blank or whitespace. The
        /// caller and the log then get a non-empty reason: the code reads a failure without details
        /// as a timeout.
        /// </summary>
        private const string TimeOutMessage = "Request timed out";
        /// <summary>
        /// 30 000 ms, that is 30 seconds, used by most calls. RefreshGraphicsList, LoadFontFromSign
        /// and GetFontForSign use 60 000 ms, and GetAllFontsForSign defaults to 300 000 ms.
        /// </summary>
        private const int defaultTimeOutMilliSeconds = 30000;

        #region Constructor

		/// <summary>
		/// Both dependencies are stored as given, with no null checks. A null engine or helper only
		/// fails when a method first uses it.
		/// </summary>
		public DMSControlService(IEngine engine, ITSCommon.Client.Contracts.IRequestHelper requestHelper)
	    {
		    m_engine = engine;
		    m_requestHelper = requestHelper;
	    }

        #endregion

        /// <inheritdoc />
        public string GetPluginVersion(Guid pluginGuid)
        {
            // Stays empty if the plugin reports failure or anything in the try block throws. An
            // empty string is therefore the only failure signal the caller receives.
            var version = string.Empty;

            // Exceptions from building or sending the request are caught and logged here, so they
            // do not reach the caller. This differs from most methods in this class, which let
            // transport exceptions propagate.
            try
            {
                // The request data has no fields. The plugin Guid the caller passes is the only
                // thing that selects which plugin reports its version.
                var request =
                    ITSCommon.Communication.Base.RequestBase<GetPluginVersionRequestData, GetPluginVersionRequest>.Create(
                        new GetPluginVersionRequestData());

                // Sent straight to the caller's plugin Guid, with no entity lookup, and waits up
                // to the 30-second default.
                var response = m_requestHelper.SendRequestSync<GetPluginVersionRequest, GetPluginVersionResponse>(
                    pluginGuid, request, defaultTimeOutMilliSeconds);

                if (response.Success)
                {
                    version = response.Data.Version;
                }
                else
                {
                    m_logger.TraceError($"Received error response while getting plugin version: {response.ErrorDetails}");
                }
            }
            catch (Exception ex)
            {
                m_logger.TraceError(ex, "Error getting plugin version.");
            }

            return version;
        }


        /// <summary>
        /// Creates a new I3 Plus DMS on the same Lantedor Server.
        /// </summary>
        /// <param name="pluginGuid"></param>
        /// <param name="dmsName"> The desired name of the DMS</param>
        /// <param name="user"> A <see cref="UserInfo"/> object representing the user details of the current user. </param>
        /// <param name="parentAreaGuid"> The parent station that the DMS will belong to on the SC. </param>
        /// <param name="model"></param>
        /// <param name="errorMsg"> A detailed error message about any errors encountered during creation. </param>
        /// <returns> The Guid of the created DMS, or Guid.Empty on failure. </returns>
        public Guid CreateDms(Guid pluginGuid, string dmsName, UserInfo user, Guid parentAreaGuid, DmsModel model, out string errorMsg)
        {
            // Returned unchanged when the plugin reports failure, so Guid.Empty tells the caller
            // that no DMS was created and errorMsg holds the reason.
            var newDmsGuid = Guid.Empty;

            // Assigned before the request so the out parameter is empty on success. It is
            // overwritten only when the plugin returns a failure.
            errorMsg = string.Empty;
            // Send request (to sign)
            var request =
                ITSCommon.Communication.Base.RequestBase<CreateDmsRequestData, CreateDmsRequest>.Create(
                    new CreateDmsRequestData
                    {DmsName = dmsName, User = user, ParentAreaGuid = parentAreaGuid, Model = model});

            // There is no try/catch in this method. An exception raised while sending, including a
            // timeout surfaced as an exception by the helper, propagates to the caller.
            var response = m_requestHelper.SendRequestSync<CreateDmsRequest, CreateDmsResponse>(
                pluginGuid, request, defaultTimeOutMilliSeconds);

            // Evaluate response
            if (!response.Success)
            {
                // The plugin's error text is passed back unchanged. Unlike the library and font
                // methods, a blank text is not replaced with the timeout message here, so errorMsg
                // can be empty on failure.
                errorMsg = response.ErrorDetails;
                m_logger.TraceError($"Plugin returned a failure: {errorMsg} - Check server log");
            }
            else
            {
                // On success the entity Guid carried in the response data becomes the method's
                // result.
                newDmsGuid = response.Data.EntityGuid;
            }

            return newDmsGuid;
        }

        /// <summary>
        /// Deletes an existing I3 DMS on the same Lantedor Server.
        /// </summary>
        /// <param name="signId"></param>
        /// <param name="user"> A <see cref="UserInfo"/> object representing the user details of the current user. </param>
        /// <param name="errorMsg"> A detailed error message about any errors encountered during deletion. </param>
        /// <returns></returns>
        public bool DeleteDms(Guid signId, UserInfo user, out string errorMsg)
        {
            // Reset first so the caller sees an empty message when deletion succeeds and the
            // plugin's details when it fails.
            errorMsg = string.Empty;

            // The target plugin is read from the sign's stored configuration. The sign entity must
            // therefore still exist and hold a DMSConfiguration in its Xml when this is called;
            // otherwise the lookup logs an error and yields Guid.Empty as the destination.
            var pluginGuid = GetDmsPluginGuid(signId);

            // Send request (to sign)
            var request =
                ITSCommon.Communication.Base.RequestBase<DeleteDmsRequestData, DeleteDmsRequest>.Create(
                    new DeleteDmsRequestData { DmsGuid = signId, User = user });
            // The plugin receives both the sign Guid and the caller's user details in the request
            // data, and the call waits up to 30 seconds.
            var response = m_requestHelper.SendRequestSync<DeleteDmsRequest, DeleteDmsResponse>(
                pluginGuid, request, defaultTimeOutMilliSeconds);


            // Evaluate response
            if (!response.Success)
            {
                errorMsg = response.ErrorDetails;
                m_logger.TraceError(
                    $"Plugin returned a failure: {errorMsg} - Check server log");
                // Only a plugin-reported failure yields false. Exceptions from sending are not
                // caught and propagate instead of producing false.
                return false;
            }


            return true;
        }

        /// <summary>
        /// The outcome of the mode change is not returned to the caller. A failure shows up only as
        /// a log entry, and a transport exception propagates.
        /// </summary>
        public void SetMode(Guid signId, DMSMode newMode, UserInfo user)
        {
            // Resolves the plugin from the sign's configuration, the same way DeleteDms does, so
            // an unresolvable sign sends to Guid.Empty.
            var pluginGuid = GetDmsPluginGuid(signId);

            // Send request (to sign)
            var request =
                ITSCommon.Communication.Base.RequestBase<SetModeRequestData, SetModeRequest>.Create(new SetModeRequestData
                { SignId = signId, Mode = newMode, User = user });
            var response = m_requestHelper.SendRequestSync<SetModeRequest, SetModeResponse>(
                pluginGuid, request, defaultTimeOutMilliSeconds);


            // Evaluate response
            if (!response.Success)
            {
                m_logger.TraceError($"Plugin returned a failure: {response.ErrorDetails} - Check server log");
            }
        }

        /// <inheritdoc />
        public void SetMessage(Guid signId, DMSLibraryMsg msg, UserInfo user)
        {
            // The plugin comes from the sign's configuration. The whole library message object is
            // sent together with the sign Guid and the user.
            var pluginGuid = GetDmsPluginGuid(signId);

            // Send request (to sign)
            var request = ITSCommon.Communication.Base.RequestBase<SetMessageRequestData, SetMessageRequest>.Create(
                new SetMessageRequestData
                {SignId = signId, Msg = msg, User = user});
            var response = m_requestHelper.SendRequestSync<SetMessageRequest, SetMessageResponse>(
                pluginGuid, request, defaultTimeOutMilliSeconds);

            // Evaluate response
            if (!response.Success)
            {
                // Logged only. The early return keeps the success trace below from reading
                // response data that a failed response is not relied on to carry.
                m_logger.TraceError($"Plugin returned a failure: {response.ErrorDetails} - Check server log");
                return;
            }

            // On success the response carries the sign's updated status, and the Multi text of its
            // current message is written to the information log.
            m_logger.TraceInformation("Sign now reads " + response.Data.Status.Msg.Multi);
        }

        public IDmsControlServiceResult AddMessageToSignLibrary(Guid signId, DMSLibraryMsg message, UserInfo user)
        {
            // GetPluginRole tries the configured plugin first and then falls back to treating
            // signId itself as a role Guid. Null means neither Guid resolved to a Role entity, and
            // that has already been logged.
            var role = GetPluginRole(signId);
            if (role == null)
            {
                // A missing role is reported through the result's error text, the same way a
                // failed response is reported below, rather than through an exception.
                return new DmsControlServiceResult("Cannot find plugin role for DMS");
            }

            // Requests in this method go to the role's Guid. That is either the plugin named in
            // the sign's configuration or, after the fallback, signId itself.
            var roleGuid = role.Guid;

            // Send request (to sign)
            var request = ITSCommon.Communication.Base.RequestBase<AddMessageToSignLibraryRequestData, AddMessageToSignLibraryRequest>.Create(
                   new AddMessageToSignLibraryRequestData
                   {SignId = signId, User = user, Message = message});

            // Blocks for up to 30 seconds. Exceptions from sending are not caught here and reach
            // the caller instead of becoming a result.
            var response = m_requestHelper.SendRequestSync<AddMessageToSignLibraryRequest, AddMessageToSignLibraryResponse>(roleGuid, request,
                defaultTimeOutMilliSeconds);

            // Evaluate response
            if (response.Success)
            {
                m_logger.TraceDebug($"AddMessageToSignLibraryRequest sent! ");
                // The parameterless result is returned on success, and a result built with error
                // text is returned on each failure path of this method.
                return new DmsControlServiceResult();
            }

            // A failed response with blank details is reported as a timeout. The response object
            // itself is changed, so the log line and the returned result carry the same text.
            if (string.IsNullOrWhiteSpace(response.ErrorDetails))
            {
                response.ErrorDetails = TimeOutMessage;
            }

            m_logger.TraceError($"Failed to add library message to DMS: {response.ErrorDetails}");

            return new DmsControlServiceResult(response.ErrorDetails);
        }

        public IDmsControlServiceResult DeleteMessageFromSignLibrary(Guid signId, Guid messageId, UserInfo user)
        {
            // Role resolution and error handling match AddMessageToSignLibrary. Only the request
            // type and its payload differ.
            var role = GetPluginRole(signId);
            if (role == null)
            {
                return new DmsControlServiceResult("Cannot find plugin role for DMS");
            }

            var roleGuid = role.Guid;

            // Send request (to sign)
            var request = ITSCommon.Communication.Base.RequestBase<DeleteMessageFromSignLibraryRequestData, DeleteMessageFromSignLibraryRequest>.Create(
                new DeleteMessageFromSignLibraryRequestData
                { SignId = signId, User = user, MessageId = messageId});

            // The library entry is identified by messageId alone; no message object travels with
            // this request.
            var response = m_requestHelper.SendRequestSync<DeleteMessageFromSignLibraryRequest, DeleteMessageFromSignLibraryResponse>(roleGuid, request,
                 defaultTimeOutMilliSeconds);

            // Evaluate response
            if (response.Success)
            {
                m_logger.TraceDebug($"DeleteMessageFromSignLibraryRequest sent! ");
                return new DmsControlServiceResult();
            }

            // Blank failure text becomes the timeout message before it is logged and returned in
            // the result.
            if (string.IsNullOrWhiteSpace(response.ErrorDetails))
            {
                response.ErrorDetails = TimeOutMessage;
            }

            m_logger.TraceError($"Failed to delete library message from DMS: {response.ErrorDetails}");

            return new DmsControlServiceResult(response.ErrorDetails);
        }

        public IDmsControlServiceResult AddMessageToSharedLibrary(Guid signId, DMSLibraryMsg message, UserInfo user)
        {
            // signId is used only to find which plugin role receives the request. The request data
            // carries no sign Guid, just the user and the message.
            var role = GetPluginRole(signId);
            if (role == null)
            {
                return new DmsControlServiceResult("Cannot find plugin role for DMS");
            }

            var roleGuid = role.Guid;

            // Send request (to sign)
            var request =
                ITSCommon.Communication.Base.RequestBase<AddMessageToSharedLibraryRequestData, AddMessageToSharedLibraryRequest>.Create(
                    new AddMessageToSharedLibraryRequestData
                    {User = user, Message = message});

            var response = m_requestHelper.SendRequestSync<AddMessageToSharedLibraryRequest, AddMessageToSharedLibraryResponse>(roleGuid, request,
                defaultTimeOutMilliSeconds);

            // Evaluate response
            if (response.Success)
            {
                m_logger.TraceDebug($"AddMessageToSharedLibraryRequest sent! ");
                return new DmsControlServiceResult();
            }

            if (string.IsNullOrWhiteSpace(response.ErrorDetails))
            {
                response.ErrorDetails = TimeOutMessage;
            }

            // The log prefix comes from the assembly's resource strings rather than a literal; the
            // plugin's details, or the timeout text, follow it.
            m_logger.TraceError($"{Properties.Resources.STE_MESSAGE_ERROR_ADDING_SHARED_MESSAGE}: {response.ErrorDetails}");

            return new DmsControlServiceResult(response.ErrorDetails);
        }

        public void UpdateSignLibrary(Guid signId, List<DMSLibraryMsg> messages, UserInfo user)
        {
            // The whole message list is sent in one request together with the sign Guid and user.
            // The outcome is only logged and not returned.
            var pluginGuid = GetDmsPluginGuid(signId);

            // Send request (to sign)
            var request = ITSCommon.Communication.Base.RequestBase<UpdateSignLibraryRequestData, UpdateSignLibraryRequest>.Create(
                new UpdateSignLibraryRequestData { SignId = signId, Messages = messages, User = user });
            var response = m_requestHelper.SendRequestSync<UpdateSignLibraryRequest, UpdateSignLibraryResponse>(
                pluginGuid, request, defaultTimeOutMilliSeconds);

            // Evaluate response
            if (!response.Success)
            {
                m_logger.TraceError($"Plugin returned a failure: {response.ErrorDetails} -  Check server log");
                return;
            }

            m_logger.TraceDebug("Sign library successfully updated.");
        }

        /// <inheritdoc />
        public void Blank(Guid signId, UserInfo user)
        {
            // The plugin is resolved from the sign's configuration. A failure is logged and
            // otherwise invisible to the caller, and a transport exception propagates.
            var pluginGuid = GetDmsPluginGuid(signId);

            var request =
                ITSCommon.Communication.Base.RequestBase<BlankSignRequestData, BlankSignRequest>.Create(
                    new BlankSignRequestData {SignId = signId, User = user});
            var response = m_requestHelper.SendRequestSync<BlankSignRequest, BlankSignResponse>(
                pluginGuid, request, defaultTimeOutMilliSeconds);

            // Evaluate response
            if (!response.Success)
            {
                m_logger.TraceError($"Plugin returned a failure: {response.ErrorDetails} - Check server log");
                return;
            }

            m_logger.TraceInformation("Sign is now blank.");
        }

        /// <inheritdoc />
        public bool RefreshGraphicsList(Guid signId, UserInfo user, out string errorMsg)
        {
            // Only the success branch sets this to true. Failed responses and caught exceptions
            // both leave it false, with errorMsg explaining why.
            var returnValue = false;
            errorMsg = string.Empty;
            // The plugin lookup and the send are both inside the try. Any exception therefore
            // becomes an error message and a false result instead of propagating.
            try
            {
                var pluginGuid = GetDmsPluginGuid(signId);

                var request = ITSCommon.Communication.Base.RequestBase<RefreshGraphicsListRequestData, RefreshGraphicsListRequest>
                    .Create(new RefreshGraphicsListRequestData { SignId = signId, User = user });
                // Waits 60 000 ms, one minute, which is twice the default used by most other calls
                // in this class.
                var response =
                    m_requestHelper.SendRequestSync<RefreshGraphicsListRequest, RefreshGraphicsListResponse>(
                        pluginGuid, request, 60000);

                if (!response.Success)
                {
                    // A failure without details is treated as a timeout, so the caller always gets
                    // non-empty text on this path.
                    if (string.IsNullOrWhiteSpace(response.ErrorDetails))
                    {
                        response.ErrorDetails = TimeOutMessage;
                    }

                    errorMsg = response.ErrorDetails;
                    m_logger.TraceError($"Plugin returned a failure: {errorMsg} - Check server log");
                }
                else
                {
                    returnValue = true;
                    m_logger.TraceInformation("Refresh graphics list requested.");
                }
            }
            catch (Exception ex)
            {
                // Only the exception's Message is copied into errorMsg for the caller; the full
                // exception object goes to the log.
                errorMsg = $"An unexpected error occured: {ex.Message}";
                m_logger.TraceError(ex, "Error sending refresh graphics list request.");
            }

            return returnValue;
        }

        /// <inheritdoc />
        public bool AddGraphic(Guid signId, UserInfo user, DMSComms.Graphics.DMSGraphics graphic, out string errorMsg)
        {
            // Cleared first so the caller gets an empty string on success. This method writes no
            // log entries on either path.
            errorMsg = string.Empty;
            try
            {
                // The lookup and the send sit inside the try, so exceptions from either are turned
                // into errorMsg and a false result.
                var pluginGuid = GetDmsPluginGuid(signId);

                var request = ITSCommon.Communication.Base.RequestBase<AddGraphicRequestData, AddGraphicRequest>.Create(
                    new AddGraphicRequestData { SignId = signId, User = user, Graphic = graphic });
                var response = m_requestHelper.SendRequestSync<AddGraphicRequest, AddGraphicResponse>(
                    pluginGuid, request, defaultTimeOutMilliSeconds);

                if (response.Success)
                {
                    return true;
                }

                // ErrorDetails is passed through as it is, so a failure with blank details leaves
                // errorMsg blank as well; no timeout text is substituted here.
                errorMsg = response.ErrorDetails;
                return false;
            }
            catch (Exception ex)
            {
                // The caller gets a fixed prefix plus the exception message. The exception itself
                // is not logged.
                errorMsg = $"Unexpected error adding graphic to DMS: {ex.Message}";
                return false;
            }
        }

        /// <inheritdoc />
        public bool DeleteGraphic(Guid signId, UserInfo user, int graphicIndex, out string errorMsg)
        {
            // Same contract as AddGraphic: an empty errorMsg on success, and no logging. The
            // difference is that the graphic is identified by its integer index on the sign rather
            // than sent as an object.
            errorMsg = string.Empty;
            try
            {
                var pluginGuid = GetDmsPluginGuid(signId);

                var request = ITSCommon.Communication.Base.RequestBase<DeleteGraphicRequestData, DeleteGraphicRequest>.Create(
                    new DeleteGraphicRequestData { SignId = signId, User = user, GraphicIndex = graphicIndex });
                var response = m_requestHelper.SendRequestSync<DeleteGraphicRequest, DeleteGraphicResponse>(
                    pluginGuid, request, defaultTimeOutMilliSeconds);

                if (response.Success)
                {
                    return true;
                }

                errorMsg = response.ErrorDetails;
                return false;
            }
            catch (Exception ex)
            {
                errorMsg = $"Unexpected error deleting graphic from DMS: {ex.Message}";
                return false;
            }
        }

        /// <inheritdoc />
        public DMSInfo GetDms(Guid signId)
        {
            // Stays null if the entity is missing, is not a CustomEntity, or the plugin request
            // fails, so null is the caller's failure signal.
            DMSInfo tmpDms = null;

            // Used only by the plugin branch below. The IntelligentConnector branch builds its
            // DMSInfo locally without sending anything.
            var pluginGuid = GetDmsPluginGuid(signId);

            // The pattern match both checks the type and binds signRole. A null lookup or any
            // other entity type skips both branches and returns null.
            if (m_engine.GetEntity(signId) is CustomEntity signRole)
            {
                // Signs not owned by an IntelligentConnector role are fetched from their plugin,
                // which returns a complete DMSInfo in the response data.
                if (signRole.OwnerRoleType != RoleType.IntelligentConnector)
                {
                    var request = ITSCommon.Communication.Base.RequestBase<GetDMSConfigurationRequestData, GetDMSConfigurationRequest>.Create(
                        new GetDMSConfigurationRequestData { SignId = signId });
                    var response = m_requestHelper.SendRequestSync<GetDMSConfigurationRequest, GetDMSConfigurationResponse>(pluginGuid,
                        request, defaultTimeOutMilliSeconds);
                    if (!response.Success)
                    {
                        m_logger.TraceError($"Plugin returned a failure: {response.ErrorDetails} - Check server log for more details");
                    }
                    else
                    {
                        tmpDms = response.Data.DMS;
                    }
                }
                else
                {
                    // For IntelligentConnector-owned signs the DMSInfo is rebuilt from the entity
                    // alone, without a request. The configuration is deserialized from Xml, the
                    // status from State, and the Library starts empty.
                    tmpDms = new DMSInfo(signRole.Guid, signRole.Name)
                    {
                        Config = SerializationHelper.Deserialize<DMSConfiguration>(signRole.Xml),
                        Status = SerializationHelper.Deserialize<DMSStatus>(signRole.State),
                        Library = new Library()
                    };

                    // Font and stored graphics are copied from the deserialized status. State must
                    // therefore deserialize to a status whose MsgData is non-null.
                    tmpDms.Font = tmpDms.Status.MsgData.MsgFont;

                    // Cleared before AddRange so the list holds exactly the status graphics, with
                    // nothing left over from construction.
                    tmpDms.StoredGraphics.Clear();
                    tmpDms.StoredGraphics.AddRange(tmpDms.Status.MsgData.MsgGraphics);
                }
            }
            return tmpDms;
        }

        /// <summary>
        /// Finds the Role entity that library and font requests for a sign are sent to. For
        /// example, a sign whose Xml names plugin P resolves to role P. A Guid that
        /// GetDmsPluginGuid cannot resolve is looked up as a role itself, so a Guid that names a
        /// Role directly is accepted. Null is returned, after logging, when the chosen Guid is not
        /// a Role.
        /// </summary>
        private Role GetPluginRole(Guid signId)
        {
            var pluginGuid = GetDmsPluginGuid(signId);
            // Guid.Empty from the lookup means the configuration path failed, so signId is tried
            // as the role Guid instead.
            pluginGuid = pluginGuid == Guid.Empty ? signId : pluginGuid;
            var role = m_engine.GetEntity(pluginGuid) as Role;
            if (role == null)
            {
                m_logger.TraceError($"Unable to find plugin role for sign {signId}");
            }
            return role;
        }

        /// <inheritdoc />
        public IReadOnlyDictionary<Guid, SimpleText> GetAvailableSimpleTextPlaceholders(Guid signId)
        {
            // A missing role and a failed request both fall through to an empty dictionary. The
            // caller cannot tell "no placeholders" apart from an error by the result alone.
            var role = GetPluginRole(signId);
            if (role != null)
            {
                var roleGuid = role.Guid;
                // The request is constructed directly, with no data payload, unlike the
                // RequestBase.Create calls used elsewhere in this class.
                var response = m_requestHelper.SendRequestSync<GetSimpleTextPlaceholdersRequest, GetSimpleTextPlaceholdersResponse>(roleGuid,
                    new GetSimpleTextPlaceholdersRequest(), defaultTimeOutMilliSeconds);

                if (response.Success)
                {
                    m_logger.TraceDebug($"Get Message Placeholders Request Sent! Response: Simple Text Placeholders dictionary has {response.Data.SimpleTextPlaceholders.Count} entries.");
                    // The plugin's dictionary, keyed by placeholder Guid, is returned as received.
                    return response.Data.SimpleTextPlaceholders;
                }
                m_logger.TraceError($"Failed to obtain message placeholder values: {response.ErrorDetails}");
            }

            return new Dictionary<Guid, SimpleText>();
        }

        /// <inheritdoc />
        public IEnumerable<DMSComms.FontEntry> GetAllFontsForSign(Guid signId, bool getFromSign, out string errorMsg, int timeoutMillis = 300000)
        {
            // Stays empty when no role is found; only the log records that case. Non-empty text
            // therefore means a failed request.
            errorMsg = string.Empty;
            // This empty list is the result on every failure path.
            IEnumerable<DMSComms.FontEntry> returnValue = new List<DMSComms.FontEntry>();

            var role = GetPluginRole(signId);
            if (role != null)
            {
                var roleGuid = role.Guid;

                // getFromSign is forwarded unchanged in the request data together with the sign
                // Guid.
                var request = ITSCommon.Communication.Base.RequestBase<GetFontListForSignRequestData, GetFontListForSignRequest>.Create(
                    new GetFontListForSignRequestData { SignId = signId, GetFromSign = getFromSign });

                // This call uses a RequestSender built from the engine instead of the injected
                // m_requestHelper. It waits for the caller-supplied timeout, which is 300 000 ms
                // (five minutes) by default.
                var requestSender = new RequestSender(m_engine);
                var response = requestSender.SendRequestSync<GetFontListForSignRequest, GetFontListForSignResponse>(roleGuid,
                    request, timeoutMillis);

                if (response.Success)
                {
                    // The entry count is logged before the plugin's sequence is returned as the
                    // result.
                    m_logger.TraceDebug($"GetFontList Request Sent! Response: Font list has {response.Data.Fonts.Count()} entries.");
                    returnValue = response.Data.Fonts;
                }
                else
                {
                    // A failed response without details is reported as a timeout, and errorMsg
                    // receives the same text that is logged.
                    if (string.IsNullOrWhiteSpace(response.ErrorDetails))
                    {
                        response.ErrorDetails = TimeOutMessage;
                    }

                    errorMsg = response.ErrorDetails;
                    m_logger.TraceError($"Failed to obtain font list: {errorMsg}");
                }
            }

            return returnValue;
        }

        /// <inheritdoc />
        public DMSComms.Font GetFontForSign(Guid signId, int fontIndex, out string errorMsg, int timeoutMillis = 60000)
        {
            errorMsg = string.Empty;

            // Same role resolution as the other font methods. Null role means nothing is sent and
            // errorMsg stays empty.
            var role = GetPluginRole(signId);
            if (role != null)
            {
                var roleGuid = role.Guid;

                var request = ITSCommon.Communication.Base.RequestBase<GetFontForSignRequestData, GetFontForSignRequest>.Create(
                    new GetFontForSignRequestData { SignId = signId, FontIndex = fontIndex });

                // Like GetAllFontsForSign, this method builds its own RequestSender rather than
                // using the injected helper. Here the default timeout is 60 000 ms.
                var requestSender = new RequestSender(m_engine);
                var response = requestSender.SendRequestSync<GetFontForSignRequest, GetFontForSignResponse>(roleGuid, request,
                    timeoutMillis);

                if (response.Success)
                {
                    m_logger.TraceDebug("GetFont Request Sent! " );
                    return response.Data.Font;
                }

                if (string.IsNullOrWhiteSpace(response.ErrorDetails))
                {
                    response.ErrorDetails = TimeOutMessage;
                }

                errorMsg = response.ErrorDetails;

                m_logger.TraceError($"Failed to obtain specific font: {errorMsg}");
            }

            // Null is returned both when no role exists and when the request fails. errorMsg is
            // non-empty only in the second case.
            return null;
        }

        /// <inheritdoc />
        public IDmsControlServiceResult InitLoadFontsFromSign(Guid signId, UserInfo user)
        {
            // A role resolution failure becomes the result's error text. GetPluginRole has already
            // logged it, so it is not logged again here.
            var role = GetPluginRole(signId);
            if (role == null)
            {
                return new DmsControlServiceResult("Cannot find plugin role for DMS");
            }

            // Send request (to sign)
            var request = ITSCommon.Communication.Base.RequestBase<InitLoadFontsFromSignRequestData, InitLoadFontsFromSignRequest>.Create(
                new InitLoadFontsFromSignRequestData { SignId = signId, User = user});
            // Sent to the resolved role's Guid with the 30-second default; exceptions from sending
            // propagate.
            var response = m_requestHelper.SendRequestSync<InitLoadFontsFromSignRequest, InitLoadFontsFromSignResponse>(
                role.Guid, request, defaultTimeOutMilliSeconds);

            // Evaluate response
            if (response.Success)
            {
                m_logger.TraceDebug("InitLoadFontsFromSign request sent");
                return new DmsControlServiceResult();
            }

            if (string.IsNullOrWhiteSpace(response.ErrorDetails))
            {
                response.ErrorDetails = TimeOutMessage;
            }

            m_logger.TraceError($"Error initializing load fonts from sign operation for DMS: {response.ErrorDetails}");

            return new DmsControlServiceResult(response.ErrorDetails);
        }

        /// <inheritdoc />
        public IDmsControlServiceResult LoadFontFromSign(Guid signId, UserInfo user, int fontIndex)
        {
            var role = GetPluginRole(signId);
            if (role == null)
            {
                return new DmsControlServiceResult("Cannot find plugin role for DMS");
            }

            // Send request (to sign)
            var request = ITSCommon.Communication.Base.RequestBase<LoadFontFromSignRequestData, LoadFontFromSignRequest>.Create(
                new LoadFontFromSignRequestData { SignId = signId, User = user, FontIndex = fontIndex });
            // Waits 60 seconds, double the default, for this single-font load.
            var response = m_requestHelper.SendRequestSync<LoadFontFromSignRequest, LoadFontFromSignResponse>(
                role.Guid, request, 60000);

            // Evaluate response
            if (response.Success)
            {
                m_logger.TraceDebug("LoadFontFromSign request sent");
                return new DmsControlServiceResult();
            }

            // A failure without details is reported as a timeout before it is logged and returned.
            if (string.IsNullOrWhiteSpace(response.ErrorDetails))
            {
                response.ErrorDetails = TimeOutMessage;
            }

            m_logger.TraceError($"Error loading font from index {fontIndex} for DMS: {response.ErrorDetails}");
            // Unlike the other result-returning methods, the returned text includes the font
            // index. For example, index 3 with a blank failure gives "Error loading font from
            // index 3: Request timed out".
            return new DmsControlServiceResult($"Error loading font from index {fontIndex}: {response.ErrorDetails}");
        }

        /// <inheritdoc />
        public IDmsControlServiceResult AddFontToSign(Guid signId, UserInfo user, int fontIndex, Guid fontGuid)
        {
            var role = GetPluginRole(signId);
            if (role == null)
            {
                return new DmsControlServiceResult("Cannot find plugin role for DMS");
            }

            var roleGuid = role.Guid;
            // Send request (to sign)
            var request = ITSCommon.Communication.Base.RequestBase<AddFontToSignRequestData, AddFontToSignRequest>.Create(
                new AddFontToSignRequestData { SignId = signId, Index = fontIndex, FontGuid = fontGuid });
            // The font to write is identified by fontGuid and the target slot by fontIndex, both
            // carried in the request data with the sign Guid.
            var response = m_requestHelper.SendRequestSync<AddFontToSignRequest, AddFontToSignResponse>(
                roleGuid, request, defaultTimeOutMilliSeconds);

            // Evaluate response
            if (response.Success)
            {
                m_logger.TraceDebug("AddFont Request Sent! " );
                return new DmsControlServiceResult();
            }

            if (string.IsNullOrWhiteSpace(response.ErrorDetails))
            {
                response.ErrorDetails = TimeOutMessage;
            }

            m_logger.TraceError($"Failed to add font: {response.ErrorDetails}");

            return new DmsControlServiceResult(response.ErrorDetails);
        }

        /// <inheritdoc />
        public IDmsControlServiceResult DeleteFontFromSign(Guid signId, UserInfo user, int fontIndex)
        {
            // Only the sign Guid and index are sent. The same blank-to-timeout substitution is
            // applied before the error is logged and returned.
            var role = GetPluginRole(signId);
            if (role == null)
            {
                return new DmsControlServiceResult("Cannot find plugin role for DMS");
            }

            var roleGuid = role.Guid;
            // Send request (to sign)
            var request = ITSCommon.Communication.Base.RequestBase<DeleteFontFromSignRequestData, DeleteFontFromSignRequest>.Create(
                new DeleteFontFromSignRequestData { SignId = signId, FontIndex = fontIndex });
            var response = m_requestHelper.SendRequestSync<DeleteFontFromSignRequest, DeleteFontFromSignResponse>(
                roleGuid, request, defaultTimeOutMilliSeconds);

            // Evaluate response
            if (response.Success)
            {
                m_logger.TraceDebug("DeleteFont Request Sent! " );
                return new DmsControlServiceResult();
            }

            if (string.IsNullOrWhiteSpace(response.ErrorDetails))
            {
                response.ErrorDetails = TimeOutMessage;
            }

            m_logger.TraceError($"Failed to delete font: {response.ErrorDetails}");

            return new DmsControlServiceResult(response.ErrorDetails);
        }
        public IEnumerable<DMSComms.FontEntry> GetCommonFontList(Guid pluginGuid)
        {
            // Queries the given plugin directly, with no sign lookup. The request data has no
            // fields.
            var request = ITSCommon.Communication.Base.RequestBase<GetCommonFontListRequestData, GetCommonFontListRequest>.Create(
                new GetCommonFontListRequestData());
            var response = m_requestHelper.SendRequestSync<GetCommonFontListRequest, GetCommonFontListResponse>(pluginGuid, request,
                defaultTimeOutMilliSeconds);

            if (response.Success)
            {
                // The plugin's font entries are returned as received. On failure an empty list is
                // returned below.
                return response.Data.FontEntries;
            }

#pragma warning disable S3220 // Method calls should not resolve ambiguously to overloads with "params"

			// The analyzer rule S3220 is suppressed around these log calls. A blank error is
			// logged as a timeout, but unlike most methods here ErrorDetails itself is not
			// rewritten.
			if (string.IsNullOrWhiteSpace(response.ErrorDetails))
            {
                m_logger.TraceError("Failed to $GetCommonFontList : request timed out.");
            }
            else
            {
                m_logger.TraceError($"Failed to $GetCommonFontList : {response.ErrorDetails}");
            }

#pragma warning restore S3220 // Method calls should not resolve ambiguously to overloads with "params"
            return new List<DMSComms.FontEntry>();
        }

        public DMSComms.Font GetCommonFont(Guid pluginGuid, int fontIndex)
        {
            // Fetches one shared font by index from the plugin and returns null on failure, with
            // the same timeout distinction in the log as GetCommonFontList.
            var request = ITSCommon.Communication.Base.RequestBase<GetCommonFontRequestData, GetCommonFontRequest>.Create(
                new GetCommonFontRequestData { FontIndex = fontIndex });
            var response = m_requestHelper.SendRequestSync<GetCommonFontRequest, GetCommonFontResponse>(pluginGuid, request,
                defaultTimeOutMilliSeconds);

            if (response.Success)
            {
                return response.Data.Font;
            }

#pragma warning disable S3220 // Method calls should not resolve ambiguously to overloads with "params"

			if (string.IsNullOrWhiteSpace(response.ErrorDetails))
            {
                m_logger.TraceError("Failed to $GetCommonFont : request timed out.");
            }
            else
            {
                m_logger.TraceError($"Failed to $GetCommonFont : {response.ErrorDetails}");
            }

			#pragma warning restore S3220 // Method calls should not resolve ambiguously to overloads with "params"
			return null;
        }

        public void SaveFontToFileFromSign(Guid signId, int fontIndex, string filePath, out string errorMsg)
        {
            // Empty on success and also when no role is found. Only a non-empty value tells the
            // caller that the request failed.
            errorMsg = string.Empty;

            var role = GetPluginRole(signId);
            if (role != null)
            {
                var roleGuid = role.Guid;

                // filePath is only placed in the request together with the sign Guid and index;
                // this method writes no file itself.
                var request = ITSCommon.Communication.Base.RequestBase<SaveFontFromSignRequestData, SaveFontFromSignRequest>.Create(
                    new SaveFontFromSignRequestData { SignId = signId, FontIndex = fontIndex, FilePath = filePath });

                var response = m_requestHelper.SendRequestSync<SaveFontFromSignRequest, SaveFontFromSignResponse>(roleGuid, request,
                    defaultTimeOutMilliSeconds);

                if (response.Success)
                {
                    m_logger.TraceDebug("SaveFontFromSign Request Sent! " );
                    return;
                }

                if (string.IsNullOrWhiteSpace(response.ErrorDetails))
                {
                    response.ErrorDetails = TimeOutMessage;
                }

                errorMsg = response.ErrorDetails;

                m_logger.TraceError($"Failed to obtain a response for SaveFontFromSignRequest {errorMsg}");
            }
        }

        public void UploadFontToPluginFromSign(Guid signId, int fontIndex, out string errorMsg)
        {
            // Follows the same flow and error contract as SaveFontToFileFromSign, but only the
            // sign Guid and font index are sent.
            errorMsg = string.Empty;

            var role = GetPluginRole(signId);
            if (role != null)
            {
                var roleGuid = role.Guid;

                var request = ITSCommon.Communication.Base.RequestBase<AddFontFromSignToPluginRequestData, AddFontFromSignToPluginRequest>.Create(
                    new AddFontFromSignToPluginRequestData { SignId = signId, FontIndex = fontIndex });

                var response = m_requestHelper.SendRequestSync<AddFontFromSignToPluginRequest, AddFontFromSignToPluginResponse>(roleGuid,
                    request,
                    defaultTimeOutMilliSeconds);

                if (response.Success)
                {
                    m_logger.TraceDebug("UploadFontToPluginFromSign Request Sent! " );
                    return;
                }

                // A failure without details is reported as a timeout, and the caller gets that
                // text in errorMsg.
                if (string.IsNullOrWhiteSpace(response.ErrorDetails))
                {
                    response.ErrorDetails = TimeOutMessage;
                }

                errorMsg = response.ErrorDetails;

                m_logger.TraceError($"Failed to obtain a response for UploadFontToPluginFromSign {errorMsg}");
            }
        }


        /// <inheritdoc />
        public DMSComms.DisplayInfo GetSignDisplayInfo(Guid signId)
        {
            // The plugin is resolved from the sign's configuration. The method returns null on a
            // failed response.
            var pluginGuid = GetDmsPluginGuid(signId);

            DMSComms.DisplayInfo tmpDisplayInfo = null;
            var request = ITSCommon.Communication.Base.RequestBase<GetSignDisplayInfoRequestData, GetSignDisplayInfoRequest>.Create(
                new GetSignDisplayInfoRequestData { SignId = signId });
            var response = m_requestHelper.SendRequestSync<GetSignDisplayInfoRequest, GetSignDisplayInfoResponse>(
                pluginGuid, request, defaultTimeOutMilliSeconds);
            if (!response.Success)
            {
                m_logger.TraceError($"Plugin returned a failure: {response.ErrorDetails} - Check server log");
            }
            else
            {
                tmpDisplayInfo = response.Data.DisplayInfo;
            }

            return tmpDisplayInfo;
        }

        public List<DMSTag> GetTags()
        {
            // Final result. Collected in a second pass so that display names can be numbered after
            // every plugin has been seen.
            var allTags = new List<DMSTag>();
            // Keyed by tag Name. Each list holds the kept tags with that name, and their display
            // names differ from one another when compared case-insensitively.
            var uniqueTagDict = new Dictionary<string, List<DMSTag>>();
            // Counts kept tags per DisplayName. It uses the dictionary's default comparison, which
            // is case-sensitive, so "Fog" and "fog" are counted separately.
            var displayNameCounter = new Dictionary<string, int>();
            // Get available plugins
            var plugins = GetDmsPlugins();
            // Tags from every plugin role are merged. A plugin whose request fails contributes an
            // empty list.
            foreach (var pluginGuid in plugins)
            {
                // Get tags for plugin
                var tagList = GetTagsForPlugin(pluginGuid);
                foreach (var tag in tagList)
                {
                    // Set only when this tag is kept, so that skipped duplicates do not raise a
                    // display-name count.
                    var tagAdded = false;

                    // Determine if this is a new tag
                    if (uniqueTagDict.TryGetValue(tag.Name, out var tags))
                    {
                        // Matching tag name found
                        // See if it has a different display name
                        var found = false;
                        foreach (var t in tags)
                        {
                            if (string.Compare(tag.DisplayName, t.DisplayName, StringComparison.CurrentCultureIgnoreCase) == 0)
                            {
                                // Same display name found
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            // Add tags
                            tags.Add(tag);
                            tagAdded = true;
                        }
                    }
                    else
                    {
                        uniqueTagDict.Add(tag.Name, new List<DMSTag> { tag });
                        tagAdded = true;
                    }

                    // Duplicates are dropped here, before counting, so the same tag reported by
                    // several plugins counts once.
                    if (!tagAdded)
                    {
                        continue;
                    }

                    // Update occurrence count
                    if (displayNameCounter.TryGetValue(tag.DisplayName, out var count))
                    {
                        displayNameCounter.Remove(tag.DisplayName);
                        displayNameCounter.Add(tag.DisplayName, count + 1);
                    }
                    else
                    {
                        displayNameCounter.Add(tag.DisplayName, 1);
                    }
                }
            }

            // Now, loop through the unique tag dictionary and rename any tag with an occurrence count > 1
            foreach (var l in uniqueTagDict.Values)
            {
                foreach (var t in l)
                {
                    // See if tag needs renaming
                    if (displayNameCounter.TryGetValue(t.DisplayName, out var count) && count > 1)
                    {
                        // Uses count - 1 as the suffix and then stores that lower count. Each
                        // later tag with this display name therefore gets the next smaller number,
                        // and the last one keeps its plain name.
                        var newName = $"{t.DisplayName} ({count - 1})";
                        displayNameCounter.Remove(t.DisplayName);
                        displayNameCounter.Add(t.DisplayName, count - 1);
                        // Renamed entries are new DMSTag objects with only DisplayName, Id and
                        // Name set, so the tag objects received from the plugins keep their own
                        // display names.
                        allTags.Add(new DMSTag { DisplayName = newName, Id = t.Id, Name = t.Name });
                    }
                    else
                    {
                        // Tag does not need renaming
                        allTags.Add(t);
                    }
                }
            }
            return allTags;
        }

        public List<DMSTag> GetTagsForDms(Guid signId)
        {
            // Returns the tags of the plugin that owns the sign, without the merging and renaming
            // that GetTags applies.
            var pluginGuid = GetDmsPluginGuid(signId);
            return GetTagsForPlugin(pluginGuid);
        }

        public List<DMSTag> GetTagsForPlugin(Guid pluginGuid)
        {
            // Returns the plugin's list as received, or a new empty list on failure. The error
            // details are not included in the log line.
            var request = ITSCommon.Communication.Base.RequestBase<GetTagsRequestData, GetTagsRequest>.Create(new GetTagsRequestData());
            var response = m_requestHelper.SendRequestSync<GetTagsRequest, GetTagsResponse>(pluginGuid, request, defaultTimeOutMilliSeconds);
            if (response.Success)
            {
                m_logger.TraceInformation("GetTags - List of tags was recovered successfullly");
                return response.Data.Tags;
            }

            m_logger.TraceError("Plugin returned a failure.  Check server log");
            return new List<DMSTag>();
        }

        public void UpdateTags(Guid pluginGuid, IEnumerable<DMSTag> enumerable)
        {
            // Send request
            var request =
                ITSCommon.Communication.Base.RequestBase<UpdateTagsRequestData, UpdateTagsRequest>.Create(new UpdateTagsRequestData
                { Tags = enumerable.ToList() });
            var response = m_requestHelper.SendRequestSync<UpdateTagsRequest, UpdateTagsResponse>(pluginGuid, request, defaultTimeOutMilliSeconds);

            // Evaluate response
            if (response.Success)
            {
                m_logger.TraceInformation("Update tags was a success");
                return;
            }

            m_logger.TraceError("Plugin could not update tags - Check server for logs");
        }

        public IEnumerable<Phrase> GetBlackListedPhrases(Guid pluginGuid)
        {
            // Send request
            var request = ITSCommon.Communication.Base.RequestBase<GetDmsPhrasesRequestData, GetDmsPhrasesRequest>.Create(new GetDmsPhrasesRequestData { Type = DmsPhraseType.BLACK_LIST });
            var response = m_requestHelper.SendRequestSync<GetDmsPhrasesRequest, GetDmsPhrasesResponse>(pluginGuid, request, defaultTimeOutMilliSeconds);

            // Evaluate response
            if (response.Success)
            {
                return response.Data.Phrases;
            }

            m_logger.TraceError("Failed to get the BlackListPhrases");
            return new List<Phrase>();
        }

        public bool UpdateBlackListedPhrases(Guid pluginGuid, IEnumerable<Phrase> updatePhrases, IEnumerable<Phrase> deletePhrases = null)
        {
            // Send request
            var request =
                ITSCommon.Communication.Base.RequestBase<UpdateDmsPhrasesRequestData, UpdateDmsPhrasesRequest>.Create(new UpdateDmsPhrasesRequestData
                { Phrases = updatePhrases.ToList(), DeletePhrases = deletePhrases?.ToList(), Type = DmsPhraseType.BLACK_LIST });
            var response = m_requestHelper.SendRequestSync<UpdateDmsPhrasesRequest, UpdateDmsPhrasesResponse>(pluginGuid, request, defaultTimeOutMilliSeconds);

            // Evaluate response
            if (response.Success)
            {
                m_logger.TraceDebug("UpdateBlackListedPhrases was successful.");
                return true;
            }

            m_logger.TraceError($"Plugin could not update BlackListed Phrases: {response.ErrorDetails} - check server for logs.");
            return false;
        }

        public void UpdateCategoryFilters(Guid signId, IEnumerable<CategoryFilter> filters)
        {
            // The filters are copied to a list and sent with the sign Guid to the sign's plugin.
            // The result is logged only.
            var pluginGuid = GetDmsPluginGuid(signId);
            // Send request
            var request =
                ITSCommon.Communication.Base.RequestBase<UpdateCategoryFiltersRequestData, UpdateCategoryFiltersRequest>.Create(
                    new UpdateCategoryFiltersRequestData { SignId = signId, Filters = filters.ToList() });
            var response = m_requestHelper.SendRequestSync<UpdateCategoryFiltersRequest, UpdateCategoryFiltersResponse>(pluginGuid, request,
                defaultTimeOutMilliSeconds);

            // Evaluate response
            if (response.Success)
            {
                m_logger.TraceInformation("Update category filters was a success");
                return;
            }

            m_logger.TraceError($"Plugin could not update tags: {response.ErrorDetails} - Check server for logs");
        }

        public bool SetDefaultFont(Guid pluginGuid, Guid fontId)
        {
            // Send request
            var retVal = false;
            var request = ITSCommon.Communication.Base.RequestBase<SetDefaultFontRequestData, SetDefaultFontRequest>.Create(new SetDefaultFontRequestData
            { FontID = fontId });

            var response = m_requestHelper.SendRequestSync<SetDefaultFontRequest, SetDefaultFontResponse>(pluginGuid, request,
                defaultTimeOutMilliSeconds);

            if (!response.Success)
            {
                m_logger.TraceError($"Plugin returned a failure: {response.ErrorDetails}  Check server log");
            }
            else
            {
                retVal = true;
                m_logger.TraceInformation("Default font was set successfully");
            }

            return retVal;
        }

        public DMSComms.Font GetDefaultFont(Guid pluginGuid)
        {
            // Sends the same request as GetDefaultFontGuid but reads the full font object,
            // returning null on failure.
            DMSComms.Font retVal = null;
            // Send request
            var request =
                ITSCommon.Communication.Base.RequestBase<GetDefaultRequestData, GetDefaultFontRequest>.Create(new GetDefaultRequestData());
            var response = m_requestHelper.SendRequestSync<GetDefaultFontRequest, GetDefaultFontResponse>(pluginGuid, request,
                defaultTimeOutMilliSeconds);

            if (!response.Success)
            {
                m_logger.TraceError($"Plugin returned a failure: {response.ErrorDetails}  Check server log");
            }
            else
            {
                m_logger.TraceInformation("Default font was recovered successfully");
                retVal = response.Data.DefaultFont;
            }

            return retVal;
        }


        public Guid GetDefaultFontGuid(Guid pluginGuid)
        {
            // Reads only the default font's Guid from the response and returns Guid.Empty on
            // failure.
            var retVal = Guid.Empty;
            // Send request
            var request =
                ITSCommon.Communication.Base.RequestBase<GetDefaultRequestData, GetDefaultFontRequest>.Create(new GetDefaultRequestData());
            var response = m_requestHelper.SendRequestSync<GetDefaultFontRequest, GetDefaultFontResponse>(pluginGuid, request,
                defaultTimeOutMilliSeconds);

            if (!response.Success)
            {
                m_logger.TraceError($"Plugin returned a failure: {response.ErrorDetails}  Check server log");
            }
            else
            {
                m_logger.TraceInformation("Default font was recovered successfully");
                retVal = response.Data.DefaultFontGuid;
            }

            return retVal;
        }

        public void UpdateFontList(Guid pluginGuid, List<FontInfo> fonts)
        {
            // Send request
            var request =
                ITSCommon.Communication.Base.RequestBase<UpdateFontListRequestData, UpdateFontListRequest>.Create(
                    new UpdateFontListRequestData { Fonts = fonts });
            var response = m_requestHelper.SendRequestSync<UpdateFontListRequest, UpdateFontListResponse>(pluginGuid, request,
                defaultTimeOutMilliSeconds);
            if (!response.Success)
            {
                m_logger.TraceError($"Plugin failed to update the font list: {response.ErrorDetails}");
            }
        }

        public IEnumerable<DMSInfo> GetAllSigns()
        {
            // Concatenates the sign lists of every plugin role. A failing plugin adds nothing, so
            // the result can be partial without any error reaching the caller.
            var dmsList = new List<DMSInfo>();

            // Get available plugins
            var plugins = GetDmsPlugins();
            foreach (var pluginGuid in plugins)
            {
                dmsList.AddRange(GetAllSignsForPlugin(pluginGuid));
            }
            return dmsList;
        }

        private IEnumerable<DMSInfo> GetAllSignsForPlugin(Guid pluginGuid)
        {
            // Returns the plugin's sign list, or a new empty list after logging the failure.
            var request = ITSCommon.Communication.Base.RequestBase<GetSignsRequestData, GetSignsRequest>.Create(new GetSignsRequestData());
            var response = m_requestHelper.SendRequestSync<GetSignsRequest, GetSignsResponse>(pluginGuid, request, defaultTimeOutMilliSeconds);
            if (!response.Success)
            {
                m_logger.TraceError($"Plugin failed to return the list of signs: {response.ErrorDetails}");
            }
            else
            {
                return response.Data.Signs;
            }
            return new List<DMSInfo>();
        }

        public IEnumerable<FontInfo> GetKnownFonts(Guid signId)
        {
            // The plugin comes from the sign's configuration, but the request itself carries no
            // sign Guid, so the plugin's whole known-font set is returned.
            var pluginGuid = GetDmsPluginGuid(signId);
            var request = ITSCommon.Communication.Base.RequestBase<GetKnownFontInfosRequestData, GetKnownFontInfosRequest>.Create(
                new GetKnownFontInfosRequestData());
            var response = m_requestHelper.SendRequestSync<GetKnownFontInfosRequest, GetKnownFontInfosResponse>(pluginGuid, request,
                defaultTimeOutMilliSeconds);

            if (response.Success)
            {
                // Copies the values of the Guid-keyed FontInfo dictionary into a new list, and the
                // keys are not kept.
                return response.Data.FontInfos.Values.ToList();
            }

            // A failure without details is logged as a timeout before the empty list is returned.
            if (string.IsNullOrWhiteSpace(response.ErrorDetails))
            {
                response.ErrorDetails = TimeOutMessage;
            }

            m_logger.TraceError($"Plugin failed to return the font list: {response.ErrorDetails}");
            return new List<FontInfo>();
        }

        public IEnumerable<DMSComms.Font> GetKnownFonts(Guid signId, UserInfo user)
        {
            // Returns full font objects rather than FontInfo summaries, or an empty list on
            // failure. No timeout text is substituted.
            var pluginGuid = GetDmsPluginGuid(signId);
            var request = ITSCommon.Communication.Base.RequestBase<GetKnownFontsRequestData, GetKnownFontsRequest>.Create(
                new GetKnownFontsRequestData());
            var response = m_requestHelper.SendRequestSync<GetKnownFontsRequest, GetKnownFontsResponse>(pluginGuid, request,
                defaultTimeOutMilliSeconds);
            if (!response.Success)
            {
                m_logger.TraceError($"Plugin returned a failure: {response.ErrorDetails} - Check server log");
            }
            else
            {
                return response.Data.Fonts;
            }
            return new List<DMSComms.Font>();
        }

        public void ActivateTag(Guid pluginGuid, string tagName, int tagId)
        {
            // Delegates with an empty sign list and the caller's tag id.
            ActivateTag(pluginGuid, tagName, tagId, new List<Guid>());
        }

        public void ActivateTag(string tagName, List<Guid> signs)
        {
            // Sends the request to every plugin role with tag id -1, so in this overload the tag
            // is identified only by tagName, together with the sign list.
            var pluginList = GetDmsPlugins();
            foreach (var pluginGuid in pluginList)
            {
                ActivateTag(pluginGuid, tagName, -1, signs);
            }
        }

        public void ActivateTag(Guid pluginGuid, string tagName, int tagId, List<Guid> signs)
        {
            // The user comes from the engine's logged-in user, not from a parameter, so LoggedUser
            // must be non-null here. Only its Guid and Name are copied.
            var user = new UserInfo { Guid = m_engine.LoggedUser.Guid, Name = m_engine.LoggedUser.Name };

            var request = ITSCommon.Communication.Base.RequestBase<TagRequestData, ActivateTagRequest>.Create(new TagRequestData
            { TagId = tagId, TagName = tagName, User = user, Signs = signs });
            var response = m_requestHelper.SendRequestSync<ActivateTagRequest, ActivateTagResponse>(
                pluginGuid, request, defaultTimeOutMilliSeconds);

            if (!response.Success)
            {
                m_logger.TraceError($"Plugin returned a failure: {response.ErrorDetails} - Check server log");
                return;
            }

            m_logger.TraceInformation("Tag has been activated successfully.");
        }

        public void DeactivateTag(Guid pluginGuid, string tagName, int tagId)
        {
            // Mirrors the ActivateTag overload with the same parameters: an empty sign list and
            // the caller's tag id.
            DeactivateTag(pluginGuid, tagName, tagId, new List<Guid>());
        }

        public void DeactivateTag(string tagName, List<Guid> signs)
        {
            // Like the broadcast ActivateTag overload, this reaches every plugin role with tag id
            // -1.
            var pluginList = GetDmsPlugins();
            foreach (var pluginGuid in pluginList)
            {
                DeactivateTag(pluginGuid, tagName, -1, signs);
            }
        }

        public void DeactivateTag(Guid pluginGuid, string tagName, int tagId, List<Guid> signs)
        {
            // Same user construction as ActivateTag, with the same requirement that a user is
            // logged in.
            var user = new UserInfo { Guid = m_engine.LoggedUser.Guid, Name = m_engine.LoggedUser.Name };

            var request = ITSCommon.Communication.Base.RequestBase<TagRequestData, DeactivateTagRequest>.Create(new TagRequestData
            { TagId = tagId, TagName = tagName, User = user, Signs = signs });
            var response = m_requestHelper.SendRequestSync<DeactivateTagRequest, DeactivateTagResponse>(
                pluginGuid, request, defaultTimeOutMilliSeconds);

            if (!response.Success)
            {
                m_logger.TraceError($"Plugin returned a failure: {response.ErrorDetails} - Check server log");
                return;
            }

            m_logger.TraceInformation("Tag has been deactivated successfully.");
        }

        /// <inheritdoc />
        public void PollNow(Guid signId, UserInfo user)
        {
            // Resolves the plugin from the sign's configuration and sends a poll request. The
            // outcome is only logged, and exceptions propagate.
            var pluginGuid = GetDmsPluginGuid(signId);
            var request = ITSCommon.Communication.Base.RequestBase<PollSignRequestData, PollSignRequest>.Create(new PollSignRequestData
            {SignId = signId, User = user});
            var response = m_requestHelper.SendRequestSync<PollSignRequest, PollSignResponse>(pluginGuid, request,
                defaultTimeOutMilliSeconds);

            if (!response.Success)
            {
                m_logger.TraceError($"Plugin returned a failure: {response.ErrorDetails} - Check server log");
                return;
            }

            m_logger.TraceInformation("Sign has been polled successully.");
        }

        /// <inheritdoc />
        public void Reset(Guid signId, UserInfo user)
        {
            // Same flow as PollNow with a reset request; the caller receives no result.
            var pluginGuid = GetDmsPluginGuid(signId);

            var request = ITSCommon.Communication.Base.RequestBase<ResetSignRequestData, ResetSignRequest>.Create(new ResetSignRequestData
            {SignId = signId, User = user});
            var response = m_requestHelper.SendRequestSync<ResetSignRequest, ResetSignResponse>(pluginGuid, request,
                defaultTimeOutMilliSeconds);
            if (!response.Success)
            {
                m_logger.TraceError($"Plugin returned a failure: {response.ErrorDetails}  Check server log");
                return;
            }

            m_logger.TraceInformation("Sign has been reset successully.");
        }

        public DMSComms.Font GetFontForDms(Guid signId, Guid fontId)
        {
            // Resolves the sign's plugin and then delegates to GetFont, so an unresolvable sign
            // queries Guid.Empty.
            var pluginGuid = GetDmsPluginGuid(signId);

            return GetFont(pluginGuid, fontId);
        }

        public DMSComms.Font GetFont(Guid pluginGuid, Guid fontId)
        {
            // Looks a font up by Guid in one plugin. Null is returned on failure.
            DMSComms.Font retVal = null;
            var request = ITSCommon.Communication.Base.RequestBase<GetFontRequestData, GetFontRequest>.Create(new GetFontRequestData
            {FontID = fontId});
            var response = m_requestHelper.SendRequestSync<GetFontRequest, GetFontResponse>(pluginGuid, request,
                defaultTimeOutMilliSeconds);

            if (!response.Success)
            {
                m_logger.TraceError($"Plugin returned a failure: {response.ErrorDetails} - Check server log");
            }
            else
            {
                retVal = response.Data.Font;
            }
            return retVal;
        }

        public Dictionary<Guid, FontInfo> GetKnownFontsDictionary(Guid signId)
        {
            // Resolves the sign's plugin and returns that plugin's known-font dictionary.
            var pluginGuid = GetDmsPluginGuid(signId);

            return GetKnownFontsDictionaryForPlugin(pluginGuid);
        }

        public Dictionary<Guid, FontInfo> GetKnownFontsDictionaryForPlugin(Guid pluginGuid)
        {
            // Returned only if the request fails. On success the plugin's dictionary itself is
            // returned, and a blank error is not rewritten as a timeout.
            var returnValue = new Dictionary<Guid, FontInfo>();

            var request = ITSCommon.Communication.Base.RequestBase<GetKnownFontInfosRequestData, GetKnownFontInfosRequest>.Create(
                new GetKnownFontInfosRequestData());
            var response = m_requestHelper.SendRequestSync<GetKnownFontInfosRequest, GetKnownFontInfosResponse>(pluginGuid, request,
                defaultTimeOutMilliSeconds);

            if (!response.Success)
            {
                m_logger.TraceError($"Plugin failed to return the font list: {response.ErrorDetails}");
            }
            else
            {
                returnValue = response.Data.FontInfos;
            }
            return returnValue;
        }

        /// <inheritdoc />
        public PixelTestInfo StartPixelTest(Guid signId, out string errMsg)
        {
            // Null rather than empty, so on success errMsg is null, unlike the string.Empty used
            // by the other out-parameter methods.
            errMsg = null;
            PixelTestInfo testInfo = null;

            var pluginGuid = GetDmsPluginGuid(signId);
            var request = ITSCommon.Communication.Base.RequestBase<StartPixelTestRequestData, StartPixelTestRequest>.Create(new StartPixelTestRequestData
            { DmsGuid = signId });
            var response = m_requestHelper.SendRequestSync<StartPixelTestRequest, StartPixelTestResponse>(pluginGuid, request,
                defaultTimeOutMilliSeconds);

            if (!response.Success)
            {
                errMsg = response.ErrorDetails;
                m_logger.TraceError($"Plugin failed to start a pixel test successfully: {response.ErrorDetails}");
            }
            else
            {
                // The test info is serialized only for the debug log; the object from the response
                // is what the caller receives.
                m_logger.TraceDebug($"StartPixelTest response: {SerializationHelper.Serialize(response.Data.TestInfo)}");
                testInfo = response.Data.TestInfo;
            }

            return testInfo;
        }

        /// <inheritdoc />
        public DMSComms.PixelTestResults GetPixelTestResults(Guid signId, Guid testGuid, out string errMsg)
        {
            // Null on success. On failure it receives the plugin's details, and both the DMS Guid
            // and the test Guid travel in the request.
            errMsg = null;
            DMSComms.PixelTestResults testInfo = null;

            var pluginGuid = GetDmsPluginGuid(signId);
            var request = ITSCommon.Communication.Base.RequestBase<GetPixelTestResultsRequestData, GetPixelTestResultsRequest>.Create(
                new GetPixelTestResultsRequestData { DmsGuid = signId, TestGuid = testGuid });
            var response = m_requestHelper.SendRequestSync<GetPixelTestResultsRequest, GetPixelTestResultsResponse>(pluginGuid, request,
                defaultTimeOutMilliSeconds);

            if (!response.Success)
            {
                m_logger.TraceError($"Plugin failed to start a pixel test successfully: {response.ErrorDetails}");
                errMsg = response.ErrorDetails;
            }
            else
            {
                m_logger.TraceDebug($"GetPixelTestResults response: {SerializationHelper.Serialize(response.Data.Results)}");
                testInfo = response.Data.Results;
            }

            return testInfo;
        }

        /// <inheritdoc />
        public IEnumerable<PixelTestInfo> GetPixelTestsList(Guid signId, out string errMsg)
        {
            // Null on success, as in the other pixel-test methods.
            errMsg = null;

            var pluginGuid = GetDmsPluginGuid(signId);

            var request = ITSCommon.Communication.Base.RequestBase<GetPixelTestListRequestData, GetPixelTestListRequest>.Create(new GetPixelTestListRequestData { DmsGuid = signId });
            var response = m_requestHelper.SendRequestSync<GetPixelTestListRequest, GetPixelTestListResponse>(pluginGuid, request,
                defaultTimeOutMilliSeconds);

            if (!response.Success)
            {
                errMsg = response.ErrorDetails;
                m_logger.TraceError($"Plugin failed to start a pixel test successfully: {response.ErrorDetails}");
            }
            else
            {
                // Data may be null even on a successful response. The null-conditional then makes
                // the method return null rather than an empty list.
                var list = response.Data?.Tests;
                m_logger.TraceDebug($"GetPixelTestsList response: {SerializationHelper.Serialize(list)}");
                return list;
            }

            return new List<PixelTestInfo>();
        }

        public SharedLibraryMsgs GetSharedLibrary(Guid pluginGuid)
        {
            // Starts as an empty library, so a failure returns an empty SharedLibraryMsgs rather
            // than null.
            var returnValue = new SharedLibraryMsgs();

            var request = ITSCommon.Communication.Base.RequestBase<GetSharedLibraryRequestData, GetSharedLibraryRequest>.Create(
                new GetSharedLibraryRequestData());
            var response = m_requestHelper.SendRequestSync<GetSharedLibraryRequest, GetSharedLibraryResponse>(pluginGuid, request,
                defaultTimeOutMilliSeconds);

            if (!response.Success)
            {
                m_logger.TraceError($"Plugin failed to return the shared library: {response.ErrorDetails}");
            }
            else
            {
                returnValue = response.Data.Library;
            }
            return returnValue;
        }

        public void UpdateSharedLibrary(Guid pluginGuid, SharedLibraryMsgs msgs)
        {
            // Sends the whole library object to the plugin; a failure is logged only.
            var request = ITSCommon.Communication.Base.RequestBase<UpdateSharedLibraryRequestData, UpdateSharedLibraryRequest>.Create(
                new UpdateSharedLibraryRequestData { Library = msgs });
            var response = m_requestHelper.SendRequestSync<UpdateSharedLibraryRequest, UpdateSharedLibraryResponse>(pluginGuid, request,
                defaultTimeOutMilliSeconds);

            if (!response.Success)
            {
                m_logger.TraceError($"Plugin failed to update the shared library: {response.ErrorDetails}");
            }
        }

        public bool CheckBlackListed(Guid pluginGuid, DMSLibraryMsg msg)
        {
            // Checked before building the request because msg.Msg is read there.
            if (msg == null) throw new ArgumentNullException(nameof(msg));

            var request = ITSCommon.Communication.Base.RequestBase<CheckBlackListRequestData, CheckBlackListRequest>.Create(new
                CheckBlackListRequestData { Message = msg.Msg });

            // False is returned both when the check fails and when no blacklisted phrase is found,
            // so only true is conclusive.
            var returnValue = false;
            var response = m_requestHelper.SendRequestSync<CheckBlackListRequest, CheckBlackListResponse>(pluginGuid, request,
                defaultTimeOutMilliSeconds);

            if (!response.Success)
            {
                m_logger.TraceError($"Plugin failed to check message for black listed phrases: {response.ErrorDetails}");
            }
            else
            {
                returnValue = response.Data.ContainsBlackListedPhrase;
            }
            return returnValue;
        }

        public bool SetSignFaceBrightness(Guid dmsId, DMSComms.BrightnessMode mode, int level, out string errMsg)
        {
            // The plugin comes from the sign's configuration. errMsg is assigned on both paths:
            // empty on success, the plugin's details on failure.
            var pluginGuid = GetDmsPluginGuid(dmsId);

            var request = ITSCommon.Communication.Base.RequestBase<SetBrightnessRequestData, SetBrightnessRequest>.Create(new SetBrightnessRequestData
            { DMSGuid = dmsId, BrightnessMode = mode, BrightnessLevel = level });
            var response = m_requestHelper.SendRequestSync<SetBrightnessRequest, SetBrightnessResponse>(pluginGuid, request,
                defaultTimeOutMilliSeconds);


            if (response.Success)
            {
                errMsg = string.Empty;
                return true;
            }

            errMsg = response.ErrorDetails;
            return false;
        }

        public IEnumerable<string> GetPageImagesFromMessageId(Guid dmsGuid, int messageId)
        {
            // dmsGuid only selects the plugin. The request data holds just the message id.
            var pluginGuid = GetDmsPluginGuid(dmsGuid);
            var request = ITSCommon.Communication.Base.RequestBase<GetPageImagesRequestData, GetPageImagesRequest>.Create(new
                    GetPageImagesRequestData { MsgId = messageId });

            var response = m_requestHelper.SendRequestSync<GetPageImagesRequest, GetPageImagesResponse>(pluginGuid, request,
                defaultTimeOutMilliSeconds);

            if (response.Success)
            {
                // The page images come back as strings, exactly as the plugin sends them.
                return response.Data.Pages;
            }

            m_logger.TraceError($"Failed to get the Page Images from the provided message Id: {response.ErrorDetails}");
            return new List<string>();
        }

        /// <summary>
        /// Reads the owning plugin's Guid from the DMSConfiguration serialized in the sign's custom
        /// entity Xml. Each of the three failure cases logs and returns Guid.Empty: no custom
        /// entity, blank Xml, or Xml that deserializes to null. Callers then use Guid.Empty as the
        /// request destination, except GetPluginRole, which substitutes the sign Guid.
        /// </summary>
        private Guid GetDmsPluginGuid(Guid dmsGuid)
        {
            if (!(m_engine.GetEntity(dmsGuid) is CustomEntity customEntity))
            {
                m_logger.TraceError($"Cannot find custom entity for DMS {dmsGuid}");
                return Guid.Empty;
            }

            if (string.IsNullOrWhiteSpace(customEntity.Xml))
            {
                m_logger.TraceError($"DMS {dmsGuid} does not have configuration stored in Entity.Xml");
                return Guid.Empty;
            }

            var config = SerializationHelper.Deserialize<DMSConfiguration>(customEntity.Xml);

            // Treated as Xml that does not hold a DMSConfiguration, so it is reported separately
            // from the missing-Xml case.
            if (config == null)
            {
                m_logger.TraceError($"DMS {dmsGuid} has configuration in Entity.Xml that is not DMSConfiguration");
                return Guid.Empty;
            }

            return config.PluginGuid;
        }

        /// <summary>
        /// Lists the Guids of the Role entities whose Type is Plugin and whose SubType equals
        /// Common.Constants.PluginIdentifier. GetTags, GetAllSigns and the broadcast tag overloads
        /// loop over this list.
        /// </summary>
        private List<Guid> GetDmsPlugins()
        {
            var pluginList = new List<Guid>();
            var entities = m_engine.GetEntities(EntityType.Role);
            foreach (var e in entities)
            {
                // Entities that are not Roles are skipped; only plugin roles of the matching
                // subtype are collected.
                if (!(e is Role role)) continue;
                if (role.Type != RoleType.Plugin || role.SubType != Common.Constants.PluginIdentifier) continue;
                pluginList.Add(e.Guid);
            }
            return pluginList;
        }

        /// <summary>
        /// Disposes the static logger, the only resource this method releases.
        /// </summary>
        public void Dispose()
        {
            m_logger.Dispose();
        }

        /// <inheritdoc />
        public bool CopyDmsConfig(DMSInfo sourceDms, List<Guid> destList, out string errMsg)
        {
            // The plugin is taken from the source DMS's own Config rather than looked up by
            // entity, so sourceDms and its Config must be non-null. The destination Guids are sent
            // in the same request, and errMsg is empty on success.
            var pluginGuid = sourceDms.Config.PluginGuid;
            var request = ITSCommon.Communication.Base.RequestBase<CopyDmsConfigurationRequestData, CopyDmsConfigurationRequest>.Create(
                new CopyDmsConfigurationRequestData { Source = sourceDms, Destinations = destList });

            var response = m_requestHelper.SendRequestSync<CopyDmsConfigurationRequest, CopyDmsConfigurationResponse>(pluginGuid,
                request, defaultTimeOutMilliSeconds);

            if (response.Success)
            {
                errMsg = string.Empty;
                return true;
            }

            errMsg = response.ErrorDetails;
            return false;
        }
    }
}
