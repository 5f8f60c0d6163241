/*
 * Animates a ghosting effect each frame by moving a current amount toward a target amount and
 * applying it through a settings object chosen by effect type. One global setting, applied to the
 * whole scene or only to the environment, is kept alongside any number of local settings bound to
 * mesh renderers; AddGhostingSetting registers them, StartEffect enables the component, and Update
 * advances them until each reaches its target. A setting that reaches its target fires its
 * completion notification once through OnTargetReached, and the component disables itself when
 * nothing is left to animate.
 */
using System;
using System.Collections.Generic;
using alsanex.ralleria.model.param;
using UnityEngine;
using GameObject = UnityEngine.GameObject;
using Object = UnityEngine.Object;

namespace alsanex.ralleria.view.components
{
    public class GhostingBehavior : MonoBehaviour
    {
        public enum EFFECT_TYPE
        {
            GLOBAL_GHOST,
            PART_SELECT,
        }

        /// <summary>
        /// Holds all the effect types
        /// </summary>
        public AssetProject.GhostingSettings[] SettingTypes;

        /// <summary>
        /// Last global amount applied; a new global setting with a start of -1 continues from here,
        /// so the fade does not jump.
        /// </summary>
        private float _LastGlobalValue = 0.0f;
        private float _Threshold = 0.05f;
        private GhostingObject _GlobalSettings;
        private List<GhostingObject> _LocalSettings = new List<GhostingObject>();

        private void Awake()
        {
            UpdateGhostEffect(true);
        }

        /**
         * Update
         */
        private void Update()
        {
            UpdateGhostEffect();
        }

        public void AddGhostingSetting(GhostingParams aParams)
        {
            if (aParams == null)
                return;

            var newObj = new GhostingObject();
            newObj.currentAmount = aParams.startAmount;
            newObj.targetAmount = aParams.targetAmount;
            newObj.effectSpeed = aParams.effectSpeed;
            newObj.environmentOnly = aParams.environmentOnly;
            newObj.clearLocal = aParams.clearLocal;
            // The effect type's numeric value indexes SettingTypes, so the array order must follow
            // the enum, with GLOBAL_GHOST at 0 and PART_SELECT at 1. A null entry drops the
            // setting.
            newObj.settings = SettingTypes[(int)aParams.effectType];
            newObj.meshRenderers = aParams.meshRenderers;
            newObj.onCompleteNotification = aParams.onCompleteNotification;
            
            if (newObj.settings == null)
                return;

            // Without renderers the setting replaces any previous global setting; with renderers
            // it is appended, so several local settings can run at once.
            if (newObj.meshRenderers == null)
            {
                if (newObj.currentAmount == -1)
                    newObj.currentAmount = _LastGlobalValue;

                _GlobalSettings = newObj;
            }
            else
                _LocalSettings.Add(newObj);
        }

        public void StartEffect()
        {
            if (_GlobalSettings != null || _LocalSettings.Count > 0)
            {
                // Re-enables Update, which UpdateGhostEffect turns off once no setting is left.
                enabled = true;
                UpdateGhostEffect(true);
            }
        }

        public void ResetAllLocals()
        {
            if (_GlobalSettings != null || _LocalSettings.Count > 0)
            {
                // Local overrides are removed from their renderers before the list is replaced;
                // the global setting is left as it is.
                foreach (var obj in _LocalSettings)
                {
                    if(obj.meshRenderers != null)
                        obj.settings.RemoveLocal(obj.meshRenderers);
                }

                _LocalSettings = new List<GhostingObject>();
            }
        }

        private void UpdateGhostEffect(bool aForceUpdate = false)
        {
            if (_GlobalSettings != null)
            {
                if (_GlobalSettings.settings.HasChanged)
                    _GlobalSettings.settings.RememberCurrentSettings();

                _GlobalSettings.settings.ApplyGlobal(_GlobalSettings.currentAmount, _GlobalSettings.environmentOnly);
                _LastGlobalValue = _GlobalSettings.currentAmount;

                // A non-null result means the target was reached, one frame after the final amount
                // was applied, so the global setting is dropped.
                var result = EvalSetting(_GlobalSettings);
                if (result != null)
                    _GlobalSettings = null;
            }

            if (_LocalSettings.Count > 0)
            {
                var completedSettings = new List<GhostingObject>();

                foreach (var obj in _LocalSettings)
                {
                    if (obj.settings.HasChanged)
                        obj.settings.RememberCurrentSettings();

                    obj.settings.ApplyLocal(obj.meshRenderers, obj.currentAmount);

                    var result = EvalSetting(obj);
                    if (result != null)
                        completedSettings.Add(result);
                }

                // Finished local settings are removed only once no global setting is active, so
                // they stay applied while a global fade is still running; clearLocal decides
                // whether their renderer overrides are removed as well.
                if (_GlobalSettings == null)
                {
                    foreach (var obj in completedSettings)
                    {
                        if(obj.clearLocal && obj.meshRenderers != null)
                            obj.settings.RemoveLocal(obj.meshRenderers);

                        _LocalSettings.Remove(obj);
                    }
                }
            }

            // With nothing left to animate, the component disables itself, which stops Update
            // until StartEffect enables it again.
            if (_GlobalSettings == null && _LocalSettings.Count == 0)
                enabled = false;
        }

        /// <summary>
        /// Moves currentAmount toward the target with Lerp, using effectSpeed as the factor, and
        /// snaps when the gap is within _Threshold; for example, current 0, target 1 and speed 0.2
        /// give 0.2, then 0.36, and once the gap drops under 0.05 the amount becomes exactly 1.
        /// Only a call that finds the amount already at the target returns the object.
        /// </summary>
        private GhostingObject EvalSetting(GhostingObject theObj)
        {
            if (theObj.targetAmount != theObj.currentAmount)
            {
                if (Mathf.Abs(theObj.targetAmount - theObj.currentAmount) < _Threshold)
                    theObj.currentAmount = theObj.targetAmount;
                else
                    theObj.currentAmount = Mathf.Lerp(theObj.currentAmount, theObj.targetAmount, theObj.effectSpeed);
            }
            else
            {
                if (theObj.onCompleteNotification != null)
                {
                    var notification = theObj.onCompleteNotification;
                    // Cleared before the callback so the notification is delivered at most once,
                    // even though the object may be evaluated again on later frames.
                    theObj.onCompleteNotification = null;
                    OnTargetReached(notification);
                }

                return theObj;
            }

            return null;
        }

        private class GhostingObject
        {
            public float currentAmount { get; set; }
            public float targetAmount { get; set; }
            public float effectSpeed { get; set; }
            public AssetProject.GhostingSettings settings { get; set; }
            public bool environmentOnly { get; set; }
            public bool clearLocal { get; set; }
            public IEnumerable<MeshRenderer> meshRenderers { get; set; }
            public NotificationParams onCompleteNotification { get; set; }
        }

        #region Public Signal Declarations
        public delegate void OnComplete(NotificationParams aParams);
        /// <summary>
        /// Receives completion notifications; it is invoked directly, so it needs a handler before
        /// any setting that carries a notification reaches its target.
        /// </summary>
        public OnComplete OnTargetReached;

        #endregion
    }
}
