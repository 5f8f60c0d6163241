/*
 * Lets the player request a transfer code for the bike currently loaded in the configurator, and
 * shows the code with its expiry. SHOW_GENERATE_TRANSFER_CODE_POPUP instantiates and shows the
 * view. The generate button reads the current configuration id, starts a loading indicator and
 * calls WebApiProxy.GetTransferCode with the access token. The completion callback decodes the
 * JSON reply and stores the code and its formatted expiry in fields, then starts a coroutine
 * through ApplicationProxy that pushes them to the view. Failure paths go through another
 * coroutine that turns off the code display and shows a localized message box. Both coroutines
 * send LOADING_FINISH with the key used for LOADING_START.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;

using Etcetera;
using alsanex.ralleria;
using alsanex.ralleria.utilities.parsers;

using alsanex.ralleria.model;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.model.param;
using alsanex.ralleria.model.proxies;

using alsanex.ralleria.view.components;
using alsanex.ralleria.controller.notes;

namespace alsanex.ralleria.view.mediators
{
	class GenerateTransferCodeMediator : BaseViewMediator
	{
		public new const string NAME = "GenerateTransferCodeMediator";

		// Internal
		protected GenerateTransferCodeBehavior _View;
		/// <summary>
		/// Set from the reply's data.transferCode and read by GenerateTransferCodeSuccess. Together
		/// with the next field, it carries the result from the callback to the coroutine.
		/// </summary>
		private string _transferCode = string.Empty;
		/// <summary>
		/// Holds the expiry text already formatted for display, not the raw date string from the
		/// reply.
		/// </summary>
		private string _transferCodeValidity = string.Empty;

		// --------------------------------------------------------------------------
		/// <summary>
		/// Constructor.
		/// </summary>
		public GenerateTransferCodeMediator() : base(NAME)
		{
			ComponentName = "GenerateTransferCodeView";
			PrefabPath = "Prefabs/Views/";
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Get the list of notifications this mediator is interested in.
		/// </summary>
		public override IEnumerable<string> ListNotificationInterests
		{
			get
			{
				return new[]
				{
					ViewNotes.SHOW_GENERATE_TRANSFER_CODE_POPUP
				};
			}
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Handle all notifications this mediator is interested in.
		/// </summary>
		public override void HandleNotification(INotification aNotification)
		{
			switch (aNotification.Name)
			{
				case ViewNotes.SHOW_GENERATE_TRANSFER_CODE_POPUP:
					ShowGenerateTransferCodePopup();
					break;

				default:
					base.HandleNotification(aNotification);
					break;
			}
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Instantiate the component.
		/// </summary>
		protected override void InstantiateComponent()
		{
			base.InstantiateComponent();

			if (_GameObject != null)
			{
				_GameObject.transform.SetAsLastSibling();

				_View = _GameObject.GetComponentInChildren<GenerateTransferCodeBehavior>();
				if (_View != null)
				{
					_View.OnClick = OnClickHandler;

					HandleLocaleUpdated();
					HandleThemesUpdated();
				}
			}
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Handle closing the view.
		/// </summary>
		protected override void HandleCloseView()
		{
			if (_View != null)
			{
				Object.Destroy(_View);
				_View = null;
			}

			// Base class handling.
			base.HandleCloseView();
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Handle locale updated event.
		/// </summary>
		protected override void HandleLocaleUpdated()
		{
			LocalizationProxy theLocalization = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;
			
			if ((theLocalization == null) || (_View == null))
				return;
			
			Hashtable aData = new Hashtable();
			
			aData["title"] = new Hashtable();
			((Hashtable)aData["title"])["label"] = theLocalization.GetText("IN_STORE_GENERATE_TRANSFER_CODE_VIEW_TITLE", "NA");

			aData["subTitle"] = new Hashtable();
			((Hashtable)aData["subTitle"])["label"] = theLocalization.GetText("IN_STORE_GENERATE_TRANSFER_CODE_VIEW_SUBTITLE", "NA");
			
			aData["closeButton"] = new Hashtable();
			((Hashtable)aData["closeButton"])["id"] = "close";
			
			// This id is the string OnClickHandler matches to start a request.
			aData["generateTransferCodeButton"] = new Hashtable();
			((Hashtable)aData["generateTransferCodeButton"])["id"] = "generate_transfer_code";
			((Hashtable)aData["generateTransferCodeButton"])["label"] = theLocalization.GetText("IN_STORE_GENERATE_TRANSFER_CODE_VIEW_GENERATE", "NA");

			aData["transferCodeSubtitle"] = new Hashtable();
			((Hashtable)aData["transferCodeSubtitle"])["label"] = theLocalization.GetText("IN_STORE_GENERATE_TRANSFER_CODE_CODE_SUBTITLE", "NA");

			aData["transferCodeValidityLabel"] = new Hashtable();
			((Hashtable)aData["transferCodeValidityLabel"])["label"] = theLocalization.GetText("IN_STORE_GENERATE_TRANSFER_CODE_VIEW_VALIDITY", "NA");

			if (_View != null)
				_View.SetUIData(aData);
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Show generate transfer code popup.
		/// </summary>
		private void ShowGenerateTransferCodePopup()
		{
			InstantiateComponent();

			if (_View == null)
				return;

			_View.Init();

			_View.transform.SetParent(_UI.transform, false);
			_View.transform.localScale = new Vector3(1f, 1f, 1f);

			ShowView(true);
		}

		#region Handlers
		// --------------------------------------------------------------------------
		/// <summary>
		/// On menu button click handler.
		/// </summary>
		protected void OnClickHandler(string aID)
		{
			switch (aID)
			{
				case "close":
				{
					PlayGenericButtonSound(false);
					ShowView(false);
				}
				break;

				case "generate_transfer_code":
				{
					PlayGenericButtonSound(false);

					UserProfileProxy theUserProfile = Facade.RetrieveProxy(UserProfileProxy.NAME) as UserProfileProxy;
					ConfiguratorProxy theConfigurator = Facade.RetrieveProxy(ConfiguratorProxy.NAME) as ConfiguratorProxy;
					WebApiProxy theWebApi = Facade.RetrieveProxy(WebApiProxy.NAME) as WebApiProxy;
					// If any proxy is missing, the click only plays the sound. No request is sent
					// and no loading indicator is started.
					if ((theUserProfile == null) || (theConfigurator == null) || (theWebApi == null))
						return;

					// Implement transfer code request to API
					int bikeId = theConfigurator.CurrentConfig.Id;
					// The code is requested for whichever configuration the configurator holds at
					// the moment of the click.
					Debug.Log("Generate transfer code for bike ID : " + bikeId);

					// Start loading and after OnTransferCodeGenerationCompleted or OnTransferCodeGenerationError
					// will be called to finish loading and do some action
					SendNotification(ApplicationNotes.LOADING_START, "GenerateTransferCode");
					// The loading key "GenerateTransferCode" must match the key that both result
					// coroutines send with LOADING_FINISH.
					SendNotification(ApplicationNotes.LOADING_PROGRESS_INFO, new LoadingProgressVO(true, LoadingProgressVO.PROGRESS_TYPE.GENERATE_TRANSFER_CODE));
					// The access token is fetched at click time and passed with the bike id. The
					// result arrives later through one of the two callbacks.
					theWebApi.GetTransferCode(bikeId, theWebApi.GetAccessToken(), OnTransferCodeGenerationCompleted, OnTransferCodeGenerationError);
				}
				break;

				default:
				break;
			}
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Called when bike transfer code generation has been completed
		/// </summary>
		/// <param name="data">Retrieved data</param>
		private void OnTransferCodeGenerationCompleted(string data)
		{
			Debug.Log("Transfer code generated");

			// The decoded value is cast to Hashtable, so the reply is expected to be a JSON
			// object. When the result is null, the raw reply text is passed on as the error
			// message.
			Hashtable aData = (Hashtable)MiniJSON.jsonDecode(data);
			if (aData == null)
			{
				OnTransferCodeGenerationError(data);
				return;
			}

			// Get transfer code to display from retrieved data
			if (aData != null)
			{
				// The expected shape is a "data" object holding "transferCode" and
				// "expirationDate". A reply without that object is treated as an error, using its
				// top-level "message" if present and an empty string otherwise.
				Hashtable aCodeData = (Hashtable)aData["data"];
				if (aCodeData != null)
				{
					_transferCode = (string)aCodeData["transferCode"];
					// The expiry is parsed with DateTime.Parse under the current culture. It is
					// then rendered with the "F" pattern, which is that culture's full date
					// followed by the long time.
					_transferCodeValidity = System.DateTime.Parse((string)aCodeData["expirationDate"]).ToString("F");
				}
				else
				{
					string message = aData.ContainsKey("message") ? (string)aData["message"] : string.Empty;
					OnTransferCodeGenerationError(message);

					return;
				}
			}
			
			// Continue transfer procedure
			ApplicationProxy theApp = (ApplicationProxy)Facade.RetrieveProxy(ApplicationProxy.NAME);
			// The view update is handed to a coroutine started through ApplicationProxy. The
			// fields set above carry the values across.
			theApp.StartCoroutine(GenerateTransferCodeSuccess);
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Called when bike transfer code request has failed
		/// </summary>
		/// <param name="error">Error message</param>
		private void OnTransferCodeGenerationError(string error)
		{
			// Receives the failures reported by WebApiProxy, as well as the undecodable-reply and
			// missing-data cases above.
			Debug.Log("Error in request to generate transfer code\n" + error + "\n");

			ApplicationProxy theApp = (ApplicationProxy)Facade.RetrieveProxy(ApplicationProxy.NAME);
			theApp.StartCoroutine(GenerateTransferCodeError);
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Co-routine to handle success of generating transfer code request
		/// </summary>
		private IEnumerator GenerateTransferCodeSuccess()
		{
			// Hide loading popup
			SendNotification(ApplicationNotes.LOADING_FINISH, "GenerateTransferCode");

			// _View is null if the popup was closed while the request was pending, because
			// HandleCloseView clears it. In that case the stored code is not shown.
			if (_View != null)
			{
				_View.SetShowCode(true);
				_View.SetTransferCodeAndValidity(_transferCode, _transferCodeValidity);
			}
			
			yield return null;
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Co-routine to handle error of generating transfer code request
		/// </summary>
		private IEnumerator GenerateTransferCodeError()
		{
			// Hide loading popup
			SendNotification(ApplicationNotes.LOADING_FINISH, "GenerateTransferCode");

			if (_View != null)
			{
				// Turns the code display off before the error message box appears.
				_View.SetShowCode(false);
			}

			LocalizationProxy theLocalization = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;
			// LOADING_FINISH has already been sent, so returning here only skips the message box.
			if (theLocalization == null)
				yield break;

			// Show message box
			MessageBoxParams theParams = new MessageBoxParams();
			theParams.Body = theLocalization.GetText("IN_STORE_GENERATE_TRANSFER_CODE_VIEW_API_ERROR", "NA");
			theParams.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK;
			theParams.ResizeByTextSize = true;
			// There is no callback, and the popup is not closed, so the player can press generate
			// again.
			theParams.Callback = null;	

			SendNotification(ViewNotes.SHOW_MESSAGE_BOX, theParams);

			yield return null;
		}
		#endregion
	}
}
