using System.Collections.Generic;
using UnityEngine;
using alsanex.ralleria.view.components;

namespace AssetProject
{
	/// <summary>
	/// One ghosting effect as set up on GhostingBehavior: it fades renderers by lowering the
	/// alpha of their materials' colours. Amount 0 leaves a material's own colour, amount 1 scales
	/// its alpha by GhostAlpha. The colour each material had before it was first faded is kept,
	/// so every amount is worked out from it and RemoveLocal can put it back.
	/// </summary>
	[System.Serializable]
	public class GhostingSettings
	{
		public float GhostAlpha = 0.3f;									// alpha factor at full ghosting

		private float _AppliedGhostAlpha = float.NaN;
		private static Dictionary<Material, Color> _OriginalColors = new Dictionary<Material, Color>();

		/// <summary>
		/// True when GhostAlpha was changed since RememberCurrentSettings last took it over.
		/// </summary>
		public bool HasChanged
		{
			get { return GhostAlpha != _AppliedGhostAlpha; }
		}

		/// <summary>
		/// Takes over the current settings; the Apply methods use the settings taken over last.
		/// </summary>
		public void RememberCurrentSettings()
		{
			_AppliedGhostAlpha = GhostAlpha;
		}

		/// <summary>
		/// Fades every mesh renderer in the scene, or with aEnvironmentOnly only those below the
		/// EnvironmentBehavior, by aAmount.
		/// </summary>
		public void ApplyGlobal(float aAmount, bool aEnvironmentOnly)
		{
			IEnumerable<MeshRenderer> theRenderers;
			if(aEnvironmentOnly)
			{
				EnvironmentBehavior theEnvironment = Object.FindObjectOfType<EnvironmentBehavior>();
				theRenderers = theEnvironment != null ? theEnvironment.GetComponentsInChildren<MeshRenderer>() : new MeshRenderer[0];
			}
			else
			{
				theRenderers = Object.FindObjectsOfType<MeshRenderer>();
			}
			ApplyLocal(theRenderers, aAmount);
		}

		/// <summary>
		/// Fades the given renderers by aAmount.
		/// </summary>
		public void ApplyLocal(IEnumerable<MeshRenderer> aRenderers, float aAmount)
		{
			float theAlphaFactor = Mathf.Lerp(1f, float.IsNaN(_AppliedGhostAlpha) ? GhostAlpha : _AppliedGhostAlpha, aAmount);
			foreach(Material theMaterial in GetMaterials(aRenderers))
			{
				Color theOriginal;
				if(!_OriginalColors.TryGetValue(theMaterial, out theOriginal))
				{
					theOriginal = theMaterial.color;
					_OriginalColors[theMaterial] = theOriginal;
				}
				Color theColor = theOriginal;
				theColor.a = theOriginal.a * theAlphaFactor;
				theMaterial.color = theColor;
			}
		}

		/// <summary>
		/// Gives the given renderers' materials back the colours they had before ghosting.
		/// </summary>
		public void RemoveLocal(IEnumerable<MeshRenderer> aRenderers)
		{
			foreach(Material theMaterial in GetMaterials(aRenderers))
			{
				Color theOriginal;
				if(_OriginalColors.TryGetValue(theMaterial, out theOriginal))
				{
					theMaterial.color = theOriginal;
					_OriginalColors.Remove(theMaterial);
				}
			}
		}

		private static List<Material> GetMaterials(IEnumerable<MeshRenderer> aRenderers)
		{
			List<Material> theMaterials = new List<Material>();
			if(aRenderers == null)
			{
				return theMaterials;
			}
			foreach(MeshRenderer theRenderer in aRenderers)
			{
				if(theRenderer == null || theRenderer.materials == null)
				{
					continue;
				}
				foreach(Material theMaterial in theRenderer.materials)
				{
					if(theMaterial != null)
					{
						theMaterials.Add(theMaterial);
					}
				}
			}
			return theMaterials;
		}
	}
}
