/*
 * Connects the plugin's request types to its handler methods through Engine.RequestManager, all
 * under PluginGuid. RegisterRequestHandlers calls AddRequestHandler once per request and response
 * pair. Each call registers the handler and also records, in m_requestHandlerRemovals, a closure
 * that removes that request type again. UnregisterRequestHandlers runs those closures in
 * registration order and then empties the list. Registering and unregistering are therefore meant
 * to alternate, and the list holds one removal per handler registered since the last unregister.
 */
using System;
using System.Collections.Generic;
using ITSCommon.Communication.Status;
using Lantedor.ITS.DMS.Common.Communication;

namespace Lantedor.ITS.DMS.Server
{
	/// <summary>
	///     The requests the plugin answers, joined to their handlers through the platform's request manager
	/// </summary>
	public sealed partial class DMSPlugin
	{
		/// <summary>
		/// Holds one entry per AddRequestHandler call, and each entry removes the handler for that
		/// call's request type. Only AddRequestHandler fills this list and only
		/// UnregisterRequestHandlers empties it.
		/// </summary>
		private readonly List<Action> m_requestHandlerRemovals = new List<Action>();

		/// <summary>
		///     Registers a handler for every request type the plugin answers, on the plugin's role
		/// </summary>
		private void RegisterRequestHandlers()
		{
			// The type arguments decide which request type is routed to each method and which
			// response type that method must return. Each method group below must match
			// Func<TRequest, TResponse> for its pair.
			AddRequestHandler<Ping, Pong>(OnPingRequest);
			AddRequestHandler<GetPluginVersionRequest, GetPluginVersionResponse>(OnGetPluginVersionRequestReceived);
			AddRequestHandler<CreateDmsRequest, CreateDmsResponse>(OnCreateDmsRequestReceived);
			AddRequestHandler<DeleteDmsRequest, DeleteDmsResponse>(OnDeleteDmsRequestReceived);
			AddRequestHandler<CopyDmsConfigurationRequest, CopyDmsConfigurationResponse>(OnCopyDmsConfigurationRequestReceived);
			AddRequestHandler<GetSignsRequest, GetSignsResponse>(OnGetSignsReceived);
			AddRequestHandler<GetDMSConfigurationRequest, GetDMSConfigurationResponse>(OnGetDmsRequestReceived);
			AddRequestHandler<GetSignDisplayInfoRequest, GetSignDisplayInfoResponse>(OnGetSignDisplayInfoRequestReceived);
			AddRequestHandler<SetModeRequest, SetModeResponse>(OnSetModeRequestReceived);
			AddRequestHandler<SetMessageRequest, SetMessageResponse>(OnSetMessageRequestReceived);
			AddRequestHandler<BlankSignRequest, BlankSignResponse>(OnBlankSignReceived);
			AddRequestHandler<PollSignRequest, PollSignResponse>(OnPollSignReceived);
			AddRequestHandler<ResetSignRequest, ResetSignResponse>(OnResetSignReceived);
			AddRequestHandler<SetBrightnessRequest, SetBrightnessResponse>(OnSetBrightnessReceived);
			AddRequestHandler<AddMessageToSignLibraryRequest, AddMessageToSignLibraryResponse>(OnAddMessageToSignLibraryRequestReceived);
			AddRequestHandler<DeleteMessageFromSignLibraryRequest, DeleteMessageFromSignLibraryResponse>(OnDeleteMessageFromSignLibraryRequestReceived);
			AddRequestHandler<UpdateSignLibraryRequest, UpdateSignLibraryResponse>(OnUpdateSignLibraryRequestReceived);
			AddRequestHandler<AddMessageToSharedLibraryRequest, AddMessageToSharedLibraryResponse>(OnAddMessageToSharedLibraryRequestReceived);
			AddRequestHandler<UpdateSharedLibraryRequest, UpdateSharedLibraryResponse>(OnUpdateSharedLibraryRequest);
			AddRequestHandler<GetSharedLibraryRequest, GetSharedLibraryResponse>(OnGetSharedLibraryRequest);
			AddRequestHandler<UpdateCategoryFiltersRequest, UpdateCategoryFiltersResponse>(OnUpdateCategoryFiltersReceived);
			AddRequestHandler<GetTagsRequest, GetTagsResponse>(OnGetTagsRequestReceived);
			AddRequestHandler<UpdateTagsRequest, UpdateTagsResponse>(OnUpdateTagsReceived);
			AddRequestHandler<ActivateTagRequest, ActivateTagResponse>(OnActivateTagReceived);
			AddRequestHandler<DeactivateTagRequest, DeactivateTagResponse>(OnDeactivateTagReceived);
			AddRequestHandler<GetDmsPhrasesRequest, GetDmsPhrasesResponse>(OnGetDmsPhrasesReceived);
			AddRequestHandler<UpdateDmsPhrasesRequest, UpdateDmsPhrasesResponse>(OnUpdateDmsPhrasesReceived);
			AddRequestHandler<CheckBlackListRequest, CheckBlackListResponse>(CheckBlackList);
			AddRequestHandler<GetFontRequest, GetFontResponse>(OnGetFontRequestReceived);
			AddRequestHandler<GetKnownFontsRequest, GetKnownFontsResponse>(OnGetKnownFontsRequestReceived);
			AddRequestHandler<GetKnownFontInfosRequest, GetKnownFontInfosResponse>(OnGetKnownFontInfosRequestReceived);
			AddRequestHandler<UpdateFontListRequest, UpdateFontListResponse>(OnUpdateFontListRequestReceived);
			AddRequestHandler<SetDefaultFontRequest, SetDefaultFontResponse>(OnSetDefaultFont);
			AddRequestHandler<GetDefaultFontRequest, GetDefaultFontResponse>(OnGetDefaultFont);
			AddRequestHandler<AddFontToSignRequest, AddFontToSignResponse>(OnAddFontToSignRequestReceived);
			AddRequestHandler<DeleteFontFromSignRequest, DeleteFontFromSignResponse>(OnDeleteFontFromSignRequestReceived);
			AddRequestHandler<GetFontListForSignRequest, GetFontListForSignResponse>(OnGetFontListForSignRequest);
			AddRequestHandler<GetFontForSignRequest, GetFontForSignResponse>(OnGetFontForSignRequest);
			AddRequestHandler<InitLoadFontsFromSignRequest, InitLoadFontsFromSignResponse>(OnInitLoadFontsFromSignRequest);
			AddRequestHandler<LoadFontFromSignRequest, LoadFontFromSignResponse>(OnLoadFontFromSignRequest);
			AddRequestHandler<SaveFontFromSignRequest, SaveFontFromSignResponse>(OnSaveFontFromSignRequest);
			AddRequestHandler<AddFontFromSignToPluginRequest, AddFontFromSignToPluginResponse>(OnAddFontFromSignToPluginRequest);
			AddRequestHandler<GetCommonFontListRequest, GetCommonFontListResponse>(OnGetCommonFontListRequest);
			AddRequestHandler<GetCommonFontRequest, GetCommonFontResponse>(OnGetCommonFontRequest);
			AddRequestHandler<RefreshGraphicsListRequest, RefreshGraphicsListResponse>(OnRefreshGraphicsListReceived);
			AddRequestHandler<AddGraphicRequest, AddGraphicResponse>(OnAddGraphicReceived);
			AddRequestHandler<DeleteGraphicRequest, DeleteGraphicResponse>(OnDeleteGraphicReceived);
			AddRequestHandler<GetPageImagesRequest, GetPageImagesResponse>(OnGetPageImagesRequest);
			AddRequestHandler<StartPixelTestRequest, StartPixelTestResponse>(OnStartPixelTestRequest);
			AddRequestHandler<GetPixelTestListRequest, GetPixelTestListResponse>(OnGetPixelTestListRequest);
			AddRequestHandler<GetPixelTestResultsRequest, GetPixelTestResultsResponse>(OnGetPixelTestResultsRequest);
			// Unlike the other handlers, this one is bound to m_simpleTextPlaceholderManager, so
			// that field must already hold its instance when registration runs. The delegate is
			// created from whatever instance the field holds at this moment.
			AddRequestHandler<GetSimpleTextPlaceholdersRequest, GetSimpleTextPlaceholdersResponse>(m_simpleTextPlaceholderManager.OnGetSimpleTextRequest);
		}

		/// <summary>
		///     Removes every handler that RegisterRequestHandlers registered
		/// </summary>
		private void UnregisterRequestHandlers()
		{
			// Removals run in the order the handlers were added. Each one removes by request type
			// and plugin guid, not by delegate.
			foreach (var removal in m_requestHandlerRemovals)
			{
				removal();
			}

			// Emptied so that a later RegisterRequestHandlers starts a fresh list and these
			// removals are not run again at the next unregister.
			m_requestHandlerRemovals.Clear();
		}

		/// <summary>
		/// Registers one handler and keeps the means to undo it, so every registration made here is
		/// undone by UnregisterRequestHandlers.
		/// </summary>
		private void AddRequestHandler<TRequest, TResponse>(Func<TRequest, TResponse> handler)
		{
			// The handler is registered before its removal is recorded, so if the manager throws
			// here, no removal is kept for this type.
			Engine.RequestManager.AddRequestHandler(PluginGuid, handler);
			// The closure reads Engine and PluginGuid when it runs, not when it is recorded.
			// TRequest alone picks which handler is removed.
			m_requestHandlerRemovals.Add(() => Engine.RequestManager.RemoveRequestHandler<TRequest>(PluginGuid));
		}
	}
}
