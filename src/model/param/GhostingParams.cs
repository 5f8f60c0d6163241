/*
 * Describes one ghosting fade for GhostingBehavior.AddGhostingSetting, which copies these values
 * into its own record. Null renderers make it the single global setting; otherwise it is added as
 * a local setting on those renderers. A startAmount of -1 on a global setting resumes from the
 * last applied global value. onCompleteNotification is not set by the constructor and must be
 * assigned afterwards to be notified when the target is reached.
 */
using System.Collections.Generic;
using alsanex.ralleria.view.components;
using UnityEngine;

namespace alsanex.ralleria.model.param
{
	/// <summary>
	/// Ghosting parameters
	/// </summary>
	public class GhostingParams
	{
        public GhostingParams(float aStartAmount, float aTargetAmount, float aSpeed, bool aEnvOnly = false, IEnumerable<MeshRenderer> aRenderers = null, bool aClearLocal = false, GhostingBehavior.EFFECT_TYPE aEffectType = GhostingBehavior.EFFECT_TYPE.GLOBAL_GHOST)
        {
            startAmount = aStartAmount;
            targetAmount = aTargetAmount;
            effectSpeed = aSpeed;
            environmentOnly = aEnvOnly;
            effectType = aEffectType;
            meshRenderers = aRenderers;
            clearLocal = aClearLocal;
        }

		public float startAmount { get; set; }
		public float targetAmount { get; set; }
		public float effectSpeed { get; set; }
		public GhostingBehavior.EFFECT_TYPE effectType { get; set; }
		public bool environmentOnly { get; set; }
		public bool clearLocal { get; set; }
        public IEnumerable<MeshRenderer> meshRenderers { get; set; }

        public NotificationParams onCompleteNotification { get; set; }
	}
}
