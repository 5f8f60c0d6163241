/*
 * Validates a request to add or remove a configurator part and commits it once its dependencies
 * are settled. An add request checks same-type parts, missing requirements, conflicts and
 * street-legal components in that order. At the first unresolved issue it shows a message box
 * whose answers send a confirm or cancel notification back here, carrying the pending lists in
 * PartChangeParams. Confirm replays those lists and reruns the checks, so each answered dialog
 * satisfies its own check on the next pass; cancel replays them and commits at once. ProcessParts
 * applies the lists to both proxies, announces the change and navigates.
 */
using System;
using System.Collections.Generic;
using alsanex.ralleria.model.param;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.utilities.logging;
using alsanex.ralleria.utilities.view;
using alsanex.ralleria.view.components;
using PureMVC.Interfaces;
using PureMVC.Patterns;

#pragma warning disable 168

namespace alsanex.ralleria.controller.commands
{
	public class ChangePartCommand : SimpleCommand
	{
		/// <summary>
		/// The part and action of the request being handled; HandleChange restores both from
		/// PartChangeParams before rerunning the checks.
		/// </summary>
		protected PartVO InitalPart;
		protected PartChangeParams.ACTION InitalAction;
		/// <summary>
		/// Chooses the navigation notification sent at the end of ProcessParts; the plain add and
		/// remove notifications do not assign it.
		/// </summary>
		protected PartChangeParams.VIEW_STATE ViewState;

		/// <summary>
		/// Pending additions and removals, kept free of duplicate IDs by AddPart and RemovePart and
		/// applied together by ProcessParts.
		/// </summary>
		protected List<PartVO> AddedParts = new List<PartVO>();
		protected List<PartVO> RemovedParts = new List<PartVO>();
		/// <summary>
		/// Same-type parts that were configured when an add request was checked, used as the No
		/// payload of two dialogs.
		/// </summary>
		protected List<PartVO> PreviousParts = new List<PartVO>();

		protected ConfiguratorProxy _ConfigProxy;
		protected ModelLoaderProxy _ModelProxy;

		/// <summary>
		/// Looked up from the facade on first access and cached in the field; the cast fails if the
		/// proxy registered under that name has another type.
		/// </summary>
		protected ConfiguratorProxy ConfigProxy
		{
			get
			{
				if (_ConfigProxy == null)
				{
					_ConfigProxy = (ConfiguratorProxy) Facade.RetrieveProxy("ConfiguratorProxy");
				}

				return _ConfigProxy;
			}
		}

		protected ModelLoaderProxy ModelProxy
		{
			get
			{
				if (_ModelProxy == null)
				{
					_ModelProxy = (ModelLoaderProxy) Facade.RetrieveProxy("ModelLoaderProxy");
				}

				return _ModelProxy;
			}
		}

		public ChangePartCommand()
		{
		}

		public override void Execute(INotification aNote)
		{
			base.Execute(aNote);

			// The Back and Done variants differ from the plain add only by the view state, which
			// makes ProcessParts navigate afterwards.
			switch(aNote.Name)
			{
				case "ConfigRequestAddPartBack":
					ViewState = PartChangeParams.VIEW_STATE.BACK;
					HandleRequest(PartChangeParams.ACTION.ADD, (PartVO) aNote.Body);
					break;

				case "ConfigRequestAddPartDone":
					ViewState = PartChangeParams.VIEW_STATE.DONE;
					HandleRequest(PartChangeParams.ACTION.ADD, (PartVO) aNote.Body);
					break;

				case "ConfigRequestAddPart":
					HandleRequest(PartChangeParams.ACTION.ADD, (PartVO) aNote.Body);
					break;

				case "ConfigRequestRemovePart":
					HandleRequest(PartChangeParams.ACTION.REMOVE, (PartVO) aNote.Body);
					break;

				case "ConfigConfirmChangePart":
					HandleChange( (PartChangeParams) aNote.Body );
					break;

				case "ConfigCancelChangePart":
					HandleCancel( (PartChangeParams) aNote.Body );
					break;
			}
		}

		protected void HandleRequest(PartChangeParams.ACTION aAction, PartVO aPart)
		{
			InitalAction = aAction;
			InitalPart = aPart;

			// A null part stops here: nothing queued is committed and no navigation is sent.
			if(InitalPart == null)
			{
				Logger.Log("HandleRequest InitalPart is null");
				return;
			}

			if(InitalAction == PartChangeParams.ACTION.ADD)
				HandleAddRequest();
			else
				HandleRemoveRequest();
		}

		protected void HandleAddRequest()
		{
			// The requested part is queued first so every later exit, including the
			// already-configured shortcut and the dialog payloads copied from AddedParts, carries
			// it.
			AddPart(InitalPart);
			
			// Re-adding a configured non-default part skips all checks and commits whatever is
			// queued; default parts go through the checks even when configured.
			if(!InitalPart.DefaultPart && ConfigProxy.getPartConfigured(InitalPart.ID) != null)
			{
				Logger.Log("Part {0} - {1} already configured, skipping", InitalPart.ID, InitalPart.Name);
				ProcessParts();
				return;
			}
			
			// Configured parts of the new part's type that it replaces; they are queued for
			// removal only after every check below has passed or when the street-legal dialog is
			// shown.
			List<PartVO> optionalSwaps = new List<PartVO>();
			List<PartVO> configuredSameType = ConfigProxy.getPartsConfiguredByType(InitalPart.PartType);
			foreach(PartVO p in configuredSameType)
				PreviousParts.Add(p);

			// Requirements of the new part that are already configured; an old part's requirements
			// found here are kept, since the new part needs them too.
			List<PartVO> required = GetRequiredParts(InitalPart, true, false);

			// Example: old part O requires configured A and B, new part N requires A. Only B is
			// missing for N, so unless B is already queued for removal the OK-only dialog queues
			// B's removal and the rerun passes this step.
			foreach(PartVO configuredPart in configuredSameType)
			{
				// Default parts are neither checked nor swapped out here.
				if(configuredPart.DefaultPart)
					continue;

				List<PartVO> configuredPartRequired = GetRequiredParts(configuredPart, true, false);
				List<PartVO> missingRequired = new List<PartVO>();

				foreach(PartVO mr in configuredPartRequired)
				{
					bool isRequired = false;

					foreach(PartVO r in required)
					{
						if(r.ID == mr.ID)
						{
							isRequired = true;
							Logger.Log("Part {0} - {1} is on the old and new as required", mr.ID, mr.Name);
							break;
						}
					}

					if(!isRequired)
						missingRequired.Add(mr);
				}

				// A single queued removal among the missing requirements is enough to pass.
				if(missingRequired.Count > 0 && !HasRemovedParts(missingRequired))
				{
					RemoveRequiredPartsMessage(missingRequired);
					return;
				}
				
				optionalSwaps.Add(configuredPart);
			}
			
			// Default parts skip the requirement, conflict and street-legal checks.
			if(!InitalPart.DefaultPart)
			{
				// Requirements of the new part that are not configured yet; one of them already
				// queued for addition is enough to pass.
				List<PartVO> missingRequired = GetRequiredParts(InitalPart, true, true);
				
				if(missingRequired.Count > 0 && !HasAddedParts(missingRequired))
				{
					AddRequiredPartsMessage(missingRequired);
					return;
				}

				List<PartVO> conflicting = GetConflictingParts(InitalPart);

				// A conflict passes when any conflicting part is already queued for removal or is
				// one of the same-type parts about to be swapped out.
				if(conflicting.Count > 0 && !HasRemovedParts(conflicting) && !HasRemovedPartsIn(optionalSwaps, conflicting))
				{
					RemoveConflictingPartsMessage(conflicting);
					return;
				}

				// Street-legal components are looked up in the model data whether configured or
				// not, so an already configured component still triggers the dialog unless one is
				// queued for addition.
				List<PartVO> needS1 = GetStreetLegalizedParts(InitalPart);

				if(needS1.Count > 0 && !HasAddedParts(needS1))
				{
					// Both answers of this dialog commit the new part, so the swaps are queued
					// before it is shown.
					foreach(PartVO p in optionalSwaps)
					{
						RemovePart(p);
					}

					AddLegalizedPartsPartsMessage(needS1);
					return;
				}
			}

			// Every check passed: the old same-type parts are queued for removal and the queued
			// changes committed.
			foreach(PartVO p in optionalSwaps)
			{
				RemovePart(p);
			}

			ProcessParts();
		}

		protected void HandleRemoveRequest()
		{
			// The first pass only asks; the Yes answer puts the part into the removal list, so the
			// rerun through HandleChange reaches ProcessParts.
			if(!HasRemovedPart(InitalPart))
			{
				ConfirmRemovePartMessage();
				return;
			}

			ProcessParts();
		}

		protected void HandleChange(PartChangeParams aParams)
		{
			// Lists from the dialog are replayed through AddPart and RemovePart, which drop IDs
			// already queued, before the request is rerun with the restored view state.
			if(aParams.AddedParts != null)
			{
				foreach(PartVO part in aParams.AddedParts)
				{
					AddPart(part);
				}
			}

			if(aParams.RemovedParts != null)
			{
				foreach(PartVO part in aParams.RemovedParts)
				{
					RemovePart(part);
				}
			}

			ViewState = aParams.ViewState;
			HandleRequest(aParams.Action, aParams.InitialPart);
		}

		protected void HandleCancel(PartChangeParams aParams)
		{
			// Cancel replays the same way but commits directly without rerunning any check.
			if(aParams.AddedParts != null)
			{
				foreach(PartVO part in aParams.AddedParts)
				{
					AddPart(part);
				}
			}

			if(aParams.RemovedParts != null)
			{
				foreach(PartVO part in aParams.RemovedParts)
				{
					RemovePart(part);
				}
			}

			ViewState = aParams.ViewState;
			ProcessParts();
		}

		protected void ProcessParts()
		{
			bool partsAdded = false;
			bool partsRemoved = false;

			if(AddedParts.Count > 0)
			{
				// The model proxy is updated whenever a list is non-empty, while the change
				// notifications below depend only on the configurator proxy's return values.
				partsAdded = ConfigProxy.AddParts(AddedParts);
				ModelProxy.AddParts(AddedParts);
			}

			if(RemovedParts.Count > 0)
			{
				partsRemoved = ConfigProxy.RemoveParts(RemovedParts);
				ModelProxy.RemoveParts(RemovedParts);
			}

			if(partsAdded || partsRemoved)
			{
				// IDs of non-default parts are each followed by a semicolon, so added parts A and
				// B give "A;B;"; an empty string means no tracking event is sent.
				string partsAddedIDs = string.Empty;

				foreach(PartVO part in AddedParts)
				{
					Logger.Log("Configuration changed. Added: {0} - {1} - {2}", part.ID, part.Name, part.PartType);

					if(!part.DefaultPart)
						partsAddedIDs += part.ID + ";";
				}

				string partsRemovedIDs = string.Empty;

				foreach(PartVO part in RemovedParts)
				{
					Logger.Log("Configuration changed. Removed: {0} - {1} - {2}", part.ID, part.Name, part.PartType);

					if(!part.DefaultPart)
						partsRemovedIDs += part.ID + ";";
				}
				
				// Dependencies are checked against the configuration after both lists have been
				// applied.
				ModelProxy.CheckDependencies(ConfigProxy.CurrentConfig.Parts);
				
				SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_ATTACH_PART", false));
				SendNotification("ConfigChanged", ConfigProxy.CurrentConfig);

				if(partsAddedIDs != string.Empty)
					TrackerUtil.TrackEvent(TrackerUtil.CAT_PART, TrackerUtil.ACTION_ADD, partsAddedIDs, 0f);

				if(partsRemovedIDs != string.Empty)
					TrackerUtil.TrackEvent(TrackerUtil.CAT_PART, TrackerUtil.ACTION_REMOVE, partsRemovedIDs, 0f);
			}

			// Navigation happens even when nothing changed; view states other than Back and Done
			// send nothing.
			switch(ViewState)
			{
				case PartChangeParams.VIEW_STATE.BACK:
					SendNotification("EditorGoBack");
					break;

				case PartChangeParams.VIEW_STATE.DONE:
					SendNotification("EditorDoneEditParts");
					break;
			}
		}

		protected void AddLegalizedPartsPartsMessage(List<PartVO> aLegalParts)
		{
			LocalizationProxy LocalizationProxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
			MessageBoxParams message = new MessageBoxParams();

			// New lists, so filling the Yes payload leaves this command's queued lists unchanged.
			List<PartVO> addParts = new List<PartVO>(AddedParts);
			List<PartVO> removeParts = new List<PartVO>(RemovedParts);

			message.Header = string.Empty;
			string textMessage = LocalizationProxy.GetText("CONFIRM_ADD_STREET_LEGAL_PARTS", "NA");
			string legalParts = string.Empty;

			int i = 0;

			// Names are joined with a newline between them and none after the last, so parts X and
			// Y give two lines; each part is also appended to the Yes additions.
			foreach(PartVO part in aLegalParts)
			{
				legalParts += part.Name;

				if(i < aLegalParts.Count - 1)
					legalParts += "\n";

				addParts.Add(part);
				i++;
			}

			PartChangeParams partChangeParams = new PartChangeParams(InitalPart, InitalAction, ViewState, addParts, removeParts);

			message.Body = string.Format(textMessage, legalParts);
			message.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES_NO;
			message.ResizeByTextSize = true;
			message.ResultNotification = new Dictionary<uint, NotificationParams>();
			// A dismissal with any result other than Yes or No sends nothing.
			message.ResultNotification.Add(MessageBoxBehavior.RESULT_YES, new NotificationParams("ConfigConfirmChangePart", partChangeParams));
			message.ButtonLabels = new Dictionary<uint, string>();
			message.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES, LocalizationProxy.GetText("MESSAGE_BOX_ADDNOW", "NA"));
			message.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_NO, LocalizationProxy.GetText("MESSAGE_BOX_NOTHANKS", "NA"));

			// No sends the current lists as they are, which already hold the new part and the
			// queued swaps.
			PartChangeParams partChangeParamsCancel = new PartChangeParams(InitalPart, InitalAction, ViewState, AddedParts, RemovedParts);
			message.ResultNotification.Add(MessageBoxBehavior.RESULT_NO, new NotificationParams("ConfigCancelChangePart", partChangeParamsCancel));

			SendNotification("ShowMessageBox", message);
		}

		protected void AddRequiredPartsMessage(List<PartVO> aRequired)
		{
			LocalizationProxy LocalizationProxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
			MessageBoxParams message = new MessageBoxParams();

			List<PartVO> addParts = new List<PartVO>(AddedParts);
			List<PartVO> removeParts = new List<PartVO>(RemovedParts);

			message.Header = string.Empty;
			string textMessage = LocalizationProxy.GetText("CONFIRM_ADD_REQUIRED_PARTS", "NA");
			string requiredParts = string.Empty;
			int i = 0;

			foreach(PartVO part in aRequired)
			{
				requiredParts += part.Name;

				if(i < aRequired.Count - 1)
					requiredParts += "\n";

				addParts.Add(part);
				i++;
			}

			PartChangeParams partChangeParams = new PartChangeParams(InitalPart, InitalAction, ViewState, addParts, removeParts);

			// The format expects the requested part's name at {0} and the list of required names
			// at {1}.
			message.Body = string.Format(textMessage, InitalPart.Name, requiredParts);
			message.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES_NO;
			message.ResizeByTextSize = true;
			message.ResultNotification = new Dictionary<uint, NotificationParams>();
			message.ResultNotification.Add(MessageBoxBehavior.RESULT_YES, new NotificationParams("ConfigConfirmChangePart", partChangeParams));
			message.ButtonLabels = new Dictionary<uint, string>();
			message.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES, LocalizationProxy.GetText("MESSAGE_BOX_ADDNOW", "NA"));
			message.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_NO, LocalizationProxy.GetText("MESSAGE_BOX_NOTHANKS", "NA"));

			// No replaces the queued lists with PreviousParts as the only additions and no
			// removals, so the requested part and the swaps are dropped.
			PartChangeParams partChangeParamsCancel = new PartChangeParams(InitalPart, InitalAction, ViewState, PreviousParts, null);
			message.ResultNotification.Add(MessageBoxBehavior.RESULT_NO, new NotificationParams("ConfigCancelChangePart", partChangeParamsCancel));

			SendNotification("ShowMessageBox", message);
		}

		protected void RemoveRequiredPartsMessage(List<PartVO> aRequired)
		{
			LocalizationProxy LocalizationProxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
			MessageBoxParams message = new MessageBoxParams();

			List<PartVO> addParts = new List<PartVO>(AddedParts);
			List<PartVO> removeParts = new List<PartVO>(RemovedParts);

			message.Header = string.Empty;
			string textMessage = LocalizationProxy.GetText("CONFIRM_REMOVE_REQUIRED_PARTS", "NA");
			string requiredParts = string.Empty;
			int i = 0;

			foreach(PartVO part in aRequired)
			{
				requiredParts += part.Name;

				if(i < aRequired.Count - 1)
					requiredParts += "\n";

				removeParts.Add(part);
				i++;
			}

			PartChangeParams partChangeParams = new PartChangeParams(InitalPart, InitalAction, ViewState, addParts, removeParts);

			// Here the list of names goes to {0} and the requested part's name to {1}.
			message.Body = string.Format(textMessage, requiredParts, InitalPart.Name);
			// Only OK is wired, so its answer queues the removals and reruns the request; any
			// other result sends nothing.
			message.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK;
			message.ResizeByTextSize = true;
			message.ResultNotification = new Dictionary<uint, NotificationParams>();
			message.ResultNotification.Add(MessageBoxBehavior.RESULT_OK, new NotificationParams("ConfigConfirmChangePart", partChangeParams));

			SendNotification("ShowMessageBox", message);
		}

		protected void RemoveConflictingPartsMessage(List<PartVO> aConflicting)
		{
			LocalizationProxy LocalizationProxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
			MessageBoxParams message = new MessageBoxParams();

			List<PartVO> addParts = new List<PartVO>(AddedParts);
			List<PartVO> removeParts = new List<PartVO>(RemovedParts);

			message = new MessageBoxParams();
			message.Header = string.Empty;
			string textMessage = LocalizationProxy.GetText("CONFIRM_REMOVE_CONFLICTING_PARTS", "NA");
			string conflictingParts = string.Empty;
			int i = 0;

			// Configured requirements of the new part, which stay configured even when a
			// conflicting part also needs them.
			List<PartVO> required = GetRequiredParts(InitalPart, true, false);

			foreach(PartVO part in aConflicting)
			{
				conflictingParts += part.Name;

				if(i < aConflicting.Count - 1)
					conflictingParts += "\n";

				removeParts.Add(part);
				// Each conflicting part's configured requirements are removed with it, except the
				// new part itself and those in the list above; duplicates from shared requirements
				// are dropped when RemovePart replays the list.
				List<PartVO> reqParts = GetRequiredParts(part, true, false);

				foreach(PartVO reqPart in reqParts)
				{
					if(reqPart != null && reqPart.ID != InitalPart.ID)
					{
						bool isRequired = false;

						foreach(PartVO p in required)
						{
							if(p.ID != null && reqPart.ID == p.ID)
							{
								isRequired = true;
							}
						}
						if(!isRequired)
							removeParts.Add(reqPart);
					}
				}
				i++;
			}

			PartChangeParams partChangeParams = new PartChangeParams(InitalPart, InitalAction, ViewState, addParts, removeParts);

			message.Body = string.Format(textMessage, conflictingParts, InitalPart.Name);
			message.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES_NO;
			message.ResizeByTextSize = true;
			message.ResultNotification = new Dictionary<uint, NotificationParams>();
			message.ResultNotification.Add(MessageBoxBehavior.RESULT_YES, new NotificationParams("ConfigConfirmChangePart", partChangeParams));

			PartChangeParams partChangeParamsCancel = new PartChangeParams(InitalPart, InitalAction, ViewState, PreviousParts, null);
			message.ResultNotification.Add(MessageBoxBehavior.RESULT_NO, new NotificationParams("ConfigCancelChangePart", partChangeParamsCancel));

			SendNotification("ShowMessageBox", message);
		}

		protected void ConfirmRemovePartMessage()
		{
			LocalizationProxy LocalizationProxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
			MessageBoxParams message = new MessageBoxParams();

			List<PartVO> addParts = new List<PartVO>(AddedParts);
			List<PartVO> removeParts = new List<PartVO>(RemovedParts);
			// The requested part joins the Yes removals, so HandleRemoveRequest finds it queued on
			// the rerun and commits.
			removeParts.Add(InitalPart);

			// Every configured part that lists the requested part among its requirements is
			// removed along with it.
			foreach(PartVO configured in ConfigProxy.CurrentConfig.Parts)
			{
				List<PartVO> configuredRequired = GetRequiredParts(configured);

				foreach(PartVO cr in configuredRequired)
				{
					if(cr.ID == InitalPart.ID)
					{
						Logger.Log("Configured part {0} - has requirement for {1}", configured.ID, InitalPart.ID);

						if(!removeParts.Contains(configured))
							removeParts.Add(configured);
					}
				}
			}

			// Configured requirements of the collected parts are gathered separately because
			// removeParts cannot be modified while it is being enumerated, then added afterwards;
			// only one level is followed, not requirements of those requirements.
			List<PartVO> removeRequired = new List<PartVO>();

			foreach(PartVO p in removeParts)
			{
				List<PartVO> required = GetRequiredParts(p, true);

				foreach(PartVO r in required)
				{
					if(r != null && r.ID != InitalPart.ID && !removeParts.Contains(r))
					{
						Logger.Log("Remove required part {0} from {1}", r.ID, p.ID);
						removeRequired.Add(r);
					}
				}
			}

			foreach(PartVO removeReq in removeRequired)
			{
				if(!removeParts.Contains(removeReq))
					removeParts.Add(removeReq);
			}

			// Configured street-legal components of the requested part are removed too, without a
			// duplicate check; RemovePart drops repeats on replay.
			List<PartVO> needsS1 = GetStreetLegalizedParts(InitalPart, true);

			foreach(PartVO needS1 in needsS1)
			{
				if(needS1 != null && needS1.ID != InitalPart.ID)
				{
					removeParts.Add(needS1);
				}
			}


			string requiredParts = string.Empty;
			int i = 0;

			// The requested part is left out of the listed names; the newline test uses the
			// position in the whole removal list, so only the final entry gets no newline.
			foreach(PartVO part in removeParts)
			{
				if(part.ID != InitalPart.ID)
				{
					requiredParts += part.Name;

					if(i < removeParts.Count - 1)
						requiredParts += "\n";
				}

				i++;
			}

			message = new MessageBoxParams();

			message.Header = string.Empty;
			string textMessage = string.Format(LocalizationProxy.GetText("ASK_TO_REMOVE_PART_FROM_PRICE_LIST", "NA"), InitalPart.Name);

			// The required-parts paragraph is appended only when something besides the requested
			// part will be removed.
			if(requiredParts != string.Empty)
				textMessage += "\n\n" + string.Format(LocalizationProxy.GetText("CONFIRM_REMOVE_REQUIRED_PARTS", "NA"), requiredParts);

			PartChangeParams partChangeParams = new PartChangeParams(InitalPart, InitalAction, ViewState, addParts, removeParts);

			message.Body = textMessage;
			message.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES_NO;
			message.ResizeByTextSize = true;
			message.ResultNotification = new Dictionary<uint, NotificationParams>();
			// Only Yes is wired; No or any other result sends nothing, so the configuration stays
			// as it is and no navigation happens.
			message.ResultNotification.Add(MessageBoxBehavior.RESULT_YES, new NotificationParams("ConfigConfirmChangePart", partChangeParams));

			SendNotification("ShowMessageBox", message);
		}

		protected void AddPart(PartVO aPart)
		{
			if(!HasAddedPart(aPart))
			{
				// Duplicates are judged by ID; the stored entry is a new PartVO built from the
				// argument.
				AddedParts.Add(new PartVO(aPart));
			}
		}

		protected void RemovePart(PartVO aPart)
		{
			if(!HasRemovedPart(aPart))
			{
				RemovedParts.Add(new PartVO(aPart));
			}
		}

		protected bool HasAddedPart(PartVO aPart)
		{
			foreach(PartVO part in AddedParts)
			{
				if(part.ID == aPart.ID)
					return true;
			}

			return false;
		}
		
		/// <summary>
		/// True when any one of the given parts is queued for addition, not only when all are.
		/// </summary>
		protected bool HasAddedParts(List<PartVO> aParts)
		{
			foreach(PartVO part in aParts)
			{
				if(HasAddedPart(part))
					return true;
			}

			return false;
		}

		protected bool HasRemovedPart(PartVO aPart)
		{
			foreach(PartVO part in RemovedParts)
			{
				if(part.ID == aPart.ID)
					return true;
			}

			return false;
		}

		protected bool HasRemovedParts(List<PartVO> aParts)
		{
			foreach(PartVO part in aParts)
			{
				if(HasRemovedPart(part))
					return true;
			}

			return false;
		}

		/// <summary>
		/// True when the two lists share at least one ID; an empty list on either side gives false.
		/// </summary>
		protected bool HasRemovedPartsIn(List<PartVO> aTempParts, List<PartVO> aParts)
		{
			foreach(PartVO part in aParts)
			{
				foreach(PartVO temp in aTempParts)
				{
					if(temp.ID == part.ID)
						return true;
				}
			}

			return false;
		}

		protected bool HasRequiredParts(PartVO aPart, bool aCheckConfigured = false)
		{
			return GetRequiredParts(aPart, aCheckConfigured).Count > 0;
		}

		/// <summary>
		/// Filters the part's Required list: without aCheckConfigured every entry is returned and
		/// aSkipConfigured is ignored; with it, false keeps the configured entries and true keeps
		/// the unconfigured ones. A null or empty Required gives an empty list.
		/// </summary>
		protected List<PartVO> GetRequiredParts(PartVO aPart, bool aCheckConfigured = false, bool aSkipConfigured = false)
		{
			List<PartVO> missingRequired = new List<PartVO>();

			if(aPart.Required != null && aPart.Required.Count > 0)
			{
				foreach(PartVO req in aPart.Required)
				{
					if(!aCheckConfigured)
					{
						missingRequired.Add(req);
					}
					else
					{
						if(aSkipConfigured)
						{
							if(ConfigProxy.getPartConfigured(req.ID) == null)
								missingRequired.Add(req);
						}
						else
						{
							if(ConfigProxy.getPartConfigured(req.ID) != null)
								missingRequired.Add(req);
						}
					}
				}
			}

			return missingRequired;
		}

		protected bool HasConflictingParts(PartVO aPart)
		{
			return GetConflictingParts(aPart).Count > 0;
		}

		/// <summary>
		/// Conflicting holds IDs; each is resolved to its configured part, and IDs not in the
		/// configuration are ignored.
		/// </summary>
		protected List<PartVO> GetConflictingParts(PartVO aPart)
		{
			List<PartVO> conflictingParts = new List<PartVO>();

			if(aPart.Conflicting != null && aPart.Conflicting.Count > 0)
			{
				foreach(string conflict in aPart.Conflicting)
				{
					PartVO part = ConfigProxy.getPartConfigured(conflict);

					if(part != null)
					{
						conflictingParts.Add(part);
					}
				}
			}

			return conflictingParts;
		}

		/// <summary>
		/// Without aCheckConfigured the IDs are resolved against the current model data, so
		/// unconfigured components count; with it only configured ones are returned. Unresolved IDs
		/// are dropped.
		/// </summary>
		protected List<PartVO> GetStreetLegalizedParts(PartVO aPart, bool aCheckConfigured = false)
		{
			List<PartVO> legalizedParts = new List<PartVO>();

			if(aPart.ComponentsToMakeStreetLegal != null && aPart.ComponentsToMakeStreetLegal.Count > 0)
			{
				foreach(string s1Part in aPart.ComponentsToMakeStreetLegal)
				{
					PartVO part = null;

					if(!aCheckConfigured)
					{
						part = ConfigProxy.CurrentModelData.GetPartOfId(s1Part);
					}
					else
					{
						part = ConfigProxy.getPartConfigured(s1Part);
					}

					if(part != null)
					{
						legalizedParts.Add(part);
					}
				}
			}

			return legalizedParts;
		}
	}
}
