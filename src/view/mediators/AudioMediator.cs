/*
 * PureMVC mediator for the audio container view. When the application is initialized, it
 * instantiates its component and finds the AudioContainerBehavior inside it. If the user's
 * settings have audio on, it loads the sounds and requests the music track. After that it handles
 * three notifications: AudioOptionChanged loads sounds or stops and unloads them, PlaySound passes
 * a sound name and random flag to the view, and StopAllSounds halts playback. Every view call is
 * skipped while no view has been found.
 */
using alsanex.ralleria.view.components;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.param;

namespace alsanex.ralleria.view.mediators
{
    using System.Collections.Generic;
    using UnityEngine;
    using PureMVC.Interfaces;

    internal class AudioMediator : BaseViewMediator
    {
        // Miembros

        public new const string NAME = "AudioMediator";

        protected AudioContainerBehavior _View;

        // Métodos

        public AudioMediator() : base(NAME)
        {
            ComponentName = "AudioContainer";
            PrefabPath    = "Prefabs/Views/";
        }

        // Métodos protegidos

        protected override void HandleApplicationInitialized()
        {
            InstantiateComponent();
        }

        protected override void InstantiateComponent()
        {
            base.InstantiateComponent();

            // When no GameObject exists, _View stays null and every later sound request is
            // ignored.
            if (_GameObject != null)
            {
                _View = _GameObject.GetComponentInChildren<AudioContainerBehavior>();
            }

            var userProfileProxy = Facade.RetrieveProxy("UserProfileProxy") as UserProfileProxy;
            if (userProfileProxy != null)
            {
                if ((userProfileProxy.UserSettings.AudioOn) && (_View != null))
                {
                    _View.LoadSounds();
                    // Music starts through a notification, so it passes through the same PlaySound
                    // handling as any other sound, with random set to false.
                    SendNotification("PlaySound", new SoundPlayParams("MUSIC", false));
                }
            }
        }

        // IMediator:

        public override IEnumerable<string> ListNotificationInterests
        {
            get
            {
                // Extends the base list of interests instead of replacing it, so base
                // notifications are still delivered.
                return new List<string>(base.ListNotificationInterests)
                {
                    "AudioOptionChanged",
                    "PlaySound",
                    "StopAllSounds"
                };
            }
        }

        public override void HandleNotification(INotification aNotification)
        {
            // Base handling runs first, for every notification.
            base.HandleNotification(aNotification);

            switch (aNotification.Name)
            {
                case "AudioOptionChanged":
                    {
                        // The body must be a boxed bool; any other body makes the unboxing throw.
                        bool audioOn = (bool)aNotification.Body;
                        if (_View != null)
                        {
                            if (audioOn)
                            {
                                _View.LoadSounds();
                                SendNotification("PlaySound", new SoundPlayParams("MUSIC", false));
                            }
                            else
                            {
                                // Sounds are stopped before being unloaded.
                                _View.StopAllSounds();
                                _View.UnloadSounds();
                            }
                        }
                    }
                    break;
                case "PlaySound":
                    {
                        // The body must be a SoundPlayParams carrying the sound name and the
                        // random flag.
                        var playSoundParams = (SoundPlayParams)aNotification.Body;
                        if (_View != null)
                        {
                            _View.Play(playSoundParams.sndName, playSoundParams.random);
                        }
                    }
                    break;
                case "StopAllSounds":
                    {
                        if (_View != null)
                        {
                            _View.StopAllSounds();
                        }
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
