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
	/// <summary>
	/// Mediator for the popup where a user types a received transfer code to claim a bike
	/// configuration. It validates the code locally, sends it to the web API and, on success, asks
	/// for a garage resync.
	/// </summary>
	class EnterTransferCodeMediator : BaseViewMediator
	{
		public new const string NAME = "EnterTransferCodeMediator";

		// Internal
		protected EnterTransferCodeBehavior _View;
		/// <summary>
		/// Holds the "id" from the last successful enter-transfer-code response, and -1 until one
		/// arrives. The configuration fetched later is accepted only if its "id" matches this
		/// value.
		/// </summary>
		private int _bikeId = -1;
		/// <summary>
		/// Raw JSON of the fetched configuration. It is stored here so the coroutine started
		/// afterwards can forward it with BIKE_TRANSFERED.
		/// </summary>
		private string _configData = string.Empty;

		// --------------------------------------------------------------------------
		/// <summary>
		/// Constructor.
		/// </summary>
		public EnterTransferCodeMediator() : base(NAME)
		{
			// The base class loads the prefab from PrefabPath plus ComponentName, so this value
			// must match the prefab asset name.
			ComponentName = "EnterTransferCodeView";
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
					ViewNotes.SHOW_ENTER_TRANSFER_CODE_POPUP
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
				case ViewNotes.SHOW_ENTER_TRANSFER_CODE_POPUP:
					ShowEnterTransferCodePopup();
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
				// Moves the popup to the end of its parent's children, so Unity UI draws it above
				// sibling views.
				_GameObject.transform.SetAsLastSibling();

				_View = _GameObject.GetComponentInChildren<EnterTransferCodeBehavior>();
				if (_View != null)
				{
					// The view reports button presses by string id. These ids must match the ones
					// given in HandleLocaleUpdated ("close", "transfer").
					_View.OnClick = OnClickHandler;

					// Labels are pushed right after the view is found, so the popup never shows
					// without text.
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
				// This removes only the behaviour component, and the reference is cleared so that
				// later callbacks see null and skip view updates.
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
			
			// Nested tables keyed by UI element name. Each entry holds an "id" for clickable
			// elements and/or a "label" for text, and SetUIData reads this layout.
			Hashtable aData = new Hashtable();
			
			aData["title"] = new Hashtable();
			((Hashtable)aData["title"])["label"] = theLocalization.GetText("IN_STORE_ENTER_TRANSFER_CODE_VIEW_TITLE", "NA");

			aData["subTitle"] = new Hashtable();
			((Hashtable)aData["subTitle"])["label"] = theLocalization.GetText("IN_STORE_ENTER_TRANSFER_CODE_VIEW_SUBTITLE", "NA");
			
			aData["closeButton"] = new Hashtable();
			((Hashtable)aData["closeButton"])["id"] = "close";
			
			aData["transferButton"] = new Hashtable();
			((Hashtable)aData["transferButton"])["id"] = "transfer";
			((Hashtable)aData["transferButton"])["label"] = theLocalization.GetText("IN_STORE_ENTER_TRANSFER_CODE_VIEW_TRANSFER", "NA");

			if (_View != null)
				_View.SetUIData(aData);
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Handle theme updated event.
		/// </summary>
		protected override void HandleThemesUpdated()
		{

		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Show transfer code popup.
		/// </summary>
		private void ShowEnterTransferCodePopup()
		{
			InstantiateComponent();

			if (_View == null)
				return;

			_View.Init();

			// Passing false keeps the view's local layout instead of its world position, and the
			// scale is reset to 1 because reparenting under a scaled canvas could change it.
			_View.transform.SetParent(_UI.transform, false);
			_View.transform.localScale = new Vector3(1f, 1f, 1f);

			ShowView(true);
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// On screen size changed.
		/// </summary>
		protected override void HandleScreenSizeUpdated()
		{
			// Base class logic.
			base.HandleScreenSizeUpdated();
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Check if transfer code is valid or not.
		/// </summary>
		/// <returns>0 if code is valid, 1 if code is empty and 2 if code is less than 4 characters</returns>
		private int IsValidTransferCode(string transferCode)
		{
			if (string.IsNullOrEmpty(transferCode))
				return 1;

			// Codes of 1 to 3 characters are rejected. Any code with 4 or more characters passes,
			// and no upper limit or character check is done here.
			if (transferCode.Length < 4)
				return 2;

			return 0;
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

				case "transfer":
				{
					PlayGenericButtonSound(false);

					if (_View != null)
					{
						string inputTransferCode = _View.GetTransferCode();
						int validTransferCode = IsValidTransferCode(inputTransferCode);

						// Only a code that passed the local check reaches the API. Otherwise the
						// popup stays open with an inline error and no request is sent.
						if (validTransferCode == 0)
						{
							// Hides any error left over from an earlier invalid attempt.
							_View.ShowTransferCodeError(false);

							WebApiProxy theWebApi = Facade.RetrieveProxy(WebApiProxy.NAME) as WebApiProxy;
							if (theWebApi == null)
								return;

							// Implement transfer code request to API
							Debug.Log("Enter transfer code");

							// Start loading and after OnEnterTransferCodeCompleted or OnEnterTransferCodeError
							// will be called to finish loading and do some action
							SendNotification(ApplicationNotes.LOADING_START, "EnterTransferCode");
							SendNotification(ApplicationNotes.LOADING_PROGRESS_INFO, new LoadingProgressVO(true, LoadingProgressVO.PROGRESS_TYPE.ENTER_TRANSFER_CODE));
							// The code is uppercased before sending, so "ab12" and "AB12" reach
							// the server as the same code.
							theWebApi.EnterTransferCode(inputTransferCode.ToUpper(), theWebApi.GetAccessToken(), OnEnterTransferCodeCompleted, OnEnterTransferCodeError);
						}
						else
						{
							LocalizationProxy theLocalization = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;
							
							_View.SetTransferCodeError(theLocalization != null ? theLocalization.GetText("IN_STORE_ENTER_TRANSFER_CODE_VIEW_CODE_ERROR_" + validTransferCode, "NA") : string.Empty);
							_View.ShowTransferCodeError(true);
						}
					}
				}
				break;

				default:
				break;
			}
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Called when enter transfer code request has been completed
		/// </summary>
		/// <param name="data">Retrieved data</param>
		private void OnEnterTransferCodeCompleted(string data)
		{
			Debug.Log("Enter transfer code successfull : \n" + data + "\n");

			// The body is expected to be a JSON object. If it decodes to null, neither branch runs
			// and the flow goes straight on to the success path.
			Hashtable aData = (Hashtable)MiniJSON.jsonDecode(data);

			// Get bike model id from retrieved data
			if (aData != null)
			{
				// A response without "id" counts as a failure, and the server's "message", if
				// present, is passed on for logging.
				if (aData.ContainsKey("id"))
				{
					// Convert.ToInt32 handles the decoder's numeric type. An "id" that is not
					// numeric would throw here.
					_bikeId = System.Convert.ToInt32(aData["id"]);
					Debug.Log("Configuration ID : " + _bikeId);
				}
				else
				{
					string message = aData.ContainsKey("message") ? (string)aData["message"] : string.Empty;
					OnEnterTransferCodeError(message);

					return;
				}
			}
			
			// Continue transfer procedure
			ApplicationProxy theApp = (ApplicationProxy)Facade.RetrieveProxy(ApplicationProxy.NAME);
			// The follow-up work runs as a coroutine on the application proxy's MonoBehaviour,
			// because a mediator is not a Unity object and cannot start coroutines itself.
			theApp.StartCoroutine(EnterTransferCodeSuccess);
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Called when enter transfer code request has failed
		/// </summary>
		/// <param name="error">Error message</param>
		private void OnEnterTransferCodeError(string error)
		{
			Debug.Log("Error in request to enter transfer code\n" + error + "\n");

			ApplicationProxy theApp = (ApplicationProxy)Facade.RetrieveProxy(ApplicationProxy.NAME);
			// The server's message is only logged. The user sees a fixed localised error text
			// instead.
			theApp.StartCoroutine(EnterTransferCodeError);
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Co-routine to handle success of enter transfer code request
		/// </summary>
		private IEnumerator EnterTransferCodeSuccess()
		{
			// Hide loading popup
			SendNotification(ApplicationNotes.LOADING_FINISH, "EnterTransferCode");

			LocalizationProxy theLocalization = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;
			if (theLocalization == null)
				yield break;

			// Show message box
			MessageBoxParams theParams = new MessageBoxParams();
			// Clicking OK on this box drives the rest of the flow through
			// OnSuccessMessageBoxCallback.
			theParams.Body = theLocalization.GetText("IN_STORE_ENTER_TRANSFER_CODE_VIEW_CODE_SUCCESS", "NA");
			theParams.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK;
			theParams.ResizeByTextSize = true;
			theParams.Callback = OnSuccessMessageBoxCallback;

			SendNotification(ViewNotes.SHOW_MESSAGE_BOX, theParams);
			
			yield return null;
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Co-routine to handle error of enter transfer code request
		/// </summary>
		private IEnumerator EnterTransferCodeError()
		{
			// Hide loading popup
			SendNotification(ApplicationNotes.LOADING_FINISH, "EnterTransferCode");

			LocalizationProxy theLocalization = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;
			if (theLocalization == null)
				yield break;

			// Show message box
			MessageBoxParams theParams = new MessageBoxParams();
			theParams.Body = theLocalization.GetText("IN_STORE_ENTER_TRANSFER_CODE_VIEW_CODE_ERROR", "NA");
			theParams.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK;
			theParams.ResizeByTextSize = true;
			theParams.Callback = null;	

			SendNotification(ViewNotes.SHOW_MESSAGE_BOX, theParams);

			yield return null;
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Called when success message box button has been clicked
		/// </summary>
		/// <param name="id">Message box ID</param>
		/// <param name="code">Response code</param>
		private void OnSuccessMessageBoxCallback(string id, uint code)
		{
			// Only the OK result continues. Any other result leaves the popup open and the garage
			// untouched.
			if (code != MessageBoxBehavior.RESULT_OK)
				return;

			UserProfileProxy theUserProfile = Facade.RetrieveProxy(UserProfileProxy.NAME) as UserProfileProxy;
			if (theUserProfile == null)
				return;

			// Close enter transfer code popup
			ShowView(false);

			// Update garage
			theUserProfile.remoteGarageAlreadyFetched = false; // First ask for request update
			// The body names the requester of the sync; the same string is used by the welcome
			// popup.
			SendNotification(ApplicationNotes.REQUEST_SYNCH_GARAGE, "MainViewMediator_garage");
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Get it's corresponding bike configuration
		/// </summary>
		/// <param name="id">Bike ID</param>
		private void GetTransferedConfiguration(int id)
		{
			WebApiProxy theWebApi = Facade.RetrieveProxy(WebApiProxy.NAME) as WebApiProxy;
			if (theWebApi == null)
				return;

			// Implement get configuration request from API
			Debug.Log("Retrieve transfered bike configuration " + id.ToString());
			// The loading tag "GetTransferedBikeConfiguration" must match the LOADING_FINISH in
			// both coroutines below.
			SendNotification(ApplicationNotes.LOADING_START, "GetTransferedBikeConfiguration");
			SendNotification(ApplicationNotes.LOADING_PROGRESS_INFO, new LoadingProgressVO(true, LoadingProgressVO.PROGRESS_TYPE.GET_CONFIGURATIONS_LIST));
			theWebApi.GetBikeConfiguration(id, OnGetTransferedBikeConfigurationCompleted, OnGetTransferedBikeConfigurationError);
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Called when get transfered bike configuration request has been completed
		/// </summary>
		/// <param name="data">Retrieved data</param>
		private void OnGetTransferedBikeConfigurationCompleted(string data)
		{
			Debug.Log("Get transfered bike configuration successfull : \n" + data + "\n");

			Hashtable aData = (Hashtable)MiniJSON.jsonDecode(data);

			bool correctId = false;

			// Get bike model id from retrieved data
			if (aData != null)
			{
				if (aData.ContainsKey("id"))
				{
					int id = System.Convert.ToInt32(aData["id"]);
					// Guards against a response for a different bike. For example, if the claimed
					// id is 42 and the response holds 41, it is treated as an error.
					correctId = (id == _bikeId);
				}
				else
				{
					correctId = false;
				}
			}
			else
			{
				correctId = false;
			}
			
			// Continue build transfer configuration
			if (correctId)
			{
				_configData = data;
			}
			else
			{
				string message = string.Empty;

				// Show error message
				if (aData != null)
				{
					message = aData.ContainsKey("message") ? (string)aData["message"] : string.Empty;
				}
				else
				{
					message = string.Empty;
				}

				// Any mismatch, missing id or undecodable body ends in the same user-facing error
				// box, and _configData keeps its earlier value.
				OnGetTransferedBikeConfigurationError(message);
				return;
			}

			ApplicationProxy theApp = (ApplicationProxy)Facade.RetrieveProxy(ApplicationProxy.NAME);
			theApp.StartCoroutine(GetTransferedBikeConfigurationSuccess);
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Called when get transfered bike configuration request has failed
		/// </summary>
		/// <param name="error">Error message</param>
		private void OnGetTransferedBikeConfigurationError(string error)
		{
			Debug.Log("Error in retrieving transfered bike configuration\n" + error + "\n");

			ApplicationProxy theApp = (ApplicationProxy)Facade.RetrieveProxy(ApplicationProxy.NAME);
			theApp.StartCoroutine(GetTransferedBikeConfigurationError);
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Co-routine to handle success of get transfered bike configuration request
		/// </summary>
		private IEnumerator GetTransferedBikeConfigurationSuccess()
		{
			// Hide loading popup
			SendNotification(ApplicationNotes.LOADING_FINISH, "GetTransferedBikeConfiguration");

			// The raw JSON is forwarded unchanged, so listeners of BIKE_TRANSFERED must parse it
			// themselves.
			SendNotification(ApplicationNotes.BIKE_TRANSFERED, _configData);
			
			yield return null;
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Co-routine to handle error of get transfered bike configuration request
		/// </summary>
		private IEnumerator GetTransferedBikeConfigurationError()
		{
			// Hide loading popup
			SendNotification(ApplicationNotes.LOADING_FINISH, "GetTransferedBikeConfiguration");

			LocalizationProxy theLocalization = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;
			if (theLocalization == null)
				yield break;

			// Show message box
			MessageBoxParams theParams = new MessageBoxParams();
			theParams.Body = theLocalization.GetText("IN_STORE_GET_TRANSFERED_BIKE_CONFIG_ERROR", "NA");
			theParams.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK;
			theParams.ResizeByTextSize = true;
			theParams.Callback = null;	

			SendNotification(ViewNotes.SHOW_MESSAGE_BOX, theParams);

			yield return null;
		}
		#endregion
	}
}
