/*
 * Tracks the configuration being edited: its part list, the selected part types, the current model
 * and a stack of configurator steps. Adding or removing parts marks the configuration changed and
 * unsaved only when something actually changed. Replacing the config, the part types or the model
 * sends a notification only when the new reference differs.
 */
using PureMVC.Patterns;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.model.param;
using System.Collections.Generic;
using System;

namespace alsanex.ralleria.model.proxies
{
	public class ConfiguratorProxy : Proxy
	{
		#region consts ...................................................................................................
		
		public const string NAME = "ConfiguratorProxy";
		
		#endregion
		
		#region members ..................................................................................................

		protected ModelConfigVO _currentConfig;
		protected List<string> 	_selectedPartTypes;
		protected ModelVO 		_currentModelData;
		protected List<ConfigStepVO> _steps = new List<ConfigStepVO>();

		public ConfiguratorProxy()
			: base(NAME)
		{			
		}

		/// <summary>
		/// Never returns null: a blank config is created on first read, without a notification.
		/// Assigning the instance already held sends nothing.
		/// </summary>
		public ModelConfigVO CurrentConfig
		{
			get
			{
				if(_currentConfig == null)
				{
					_currentConfig = new ModelConfigVO();
				}
				return _currentConfig;
			}
			set
			{
				if(value != _currentConfig)
				{
					_currentConfig = value;
					SendNotification("ConfigNewCurrentConfig", value);
				}
			}
		}

		/// <summary>
		/// Parts whose ID is already configured are skipped, so duplicates are ignored, and the
		/// method returns true if at least one part was added. A part with several colours and no
		/// selection gets the key of the colour at GetSelectedColorIndex before it is stored, which
		/// changes the passed part object itself.
		/// </summary>
		public bool AddParts(List<PartVO> aParts)
		{
			ModelConfigVO config = CurrentConfig;
			bool 		  ret 	 		= false;

			foreach(PartVO part in aParts)
			{
				if(getPartConfigured(part.ID) == null)
				{
					// select first color by default
					// fore more than one colors
					if(part.Colors != null  &&
				   		part.Colors.Count > 1 &&
				   		part.SelectedColorKey == null)
					{
						int index = part.GetSelectedColorIndex();
						
						PartColorDetailsVO color = part.Colors[index];
						part.SelectedColorKey = color.Key;
					}

					config.Parts.Add (part);
					
					ret = true;
				}
			}

			if(ret == true)
			{
				config.IsChanged 	= true;
				config.IsSaved 		= false;
			}
			
			//return any change
			return ret;
		}

		/// <summary>
		/// Removes the stored part with the same ID, which need not be the instance passed in;
		/// unknown IDs are ignored.
		/// </summary>
		public bool RemoveParts(List<PartVO> aParts)
		{
			ModelConfigVO config = CurrentConfig;
			bool 		  ret 	 		= false;
			
			foreach(PartVO part in aParts)
			{
				PartVO existingPart = getPartConfigured (part.ID);

				if (existingPart != null)
				{
					config.Parts.Remove (existingPart);

					ret = true;
				}
			}

			if(ret == true)
			{
				config.IsChanged 	= true;
				config.IsSaved 		= false;
			}

			//return any change
			return ret;
		}

		public PartVO getPartConfigured(string aPartId)
		{
			if(aPartId != null && CurrentConfig != null)
			{
				foreach(PartVO part in CurrentConfig.Parts)
				{
					if(part.ID == aPartId)
					{
						return part;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Compares part types case-insensitively and returns an empty list, never null, when
		/// aPartType is null.
		/// </summary>
		public List<PartVO> getPartsConfiguredByType(string aPartType)
		{
			List<PartVO> ret = new List<PartVO>();

			if(aPartType != null && CurrentConfig != null)
			{
				foreach(PartVO part in CurrentConfig.Parts)
				{
					if(part.PartType.ToLower() == aPartType.ToLower())
					{
						ret.Add (part);
					}
				}
			}
			return ret;
		}

		public List<string> SelectedPartTypes
		{
			get{ return _selectedPartTypes; }
			set
			{
				if(value != _selectedPartTypes)
				{
					_selectedPartTypes = value;
					SendNotification("SelectedPartTypesUpdated", value);
				}
			}
		}

		public ModelVO CurrentModelData
		{
			get{ return _currentModelData; }
			set
			{
				if(_currentModelData != value)
				{
					_currentModelData = value;
					SendNotification("ModelUpdated", value);
				}
			}
		}

		/// <summary>
		/// Steps form a stack: GetLastStep and RemoveLastStep act on the most recent AddStep, and
		/// on an empty stack they return null or do nothing.
		/// </summary>
		public void AddStep(PartTypesParam aPartParams, ConfigStepVO.STEP_TYPE aType)
		{
			var stepVO 		= new ConfigStepVO ();
			stepVO.Type 	= aType;
			stepVO.PartParams = aPartParams;

			_steps.Add (stepVO);
		}

		public int GetStepCount()
		{
			return _steps.Count;
		}

		public ConfigStepVO GetLastStep()
		{
			if(_steps.Count > 0)
			{
				return _steps [_steps.Count - 1];
			}

			return null;
		}

		public void RemoveLastStep()
		{
			if(_steps.Count > 0)
			{
				_steps.RemoveAt (_steps.Count - 1);
			}
		}

		public void RemoveAllSteps()
		{
			_steps = new List<ConfigStepVO> ();
		}
		#endregion
	}
}
