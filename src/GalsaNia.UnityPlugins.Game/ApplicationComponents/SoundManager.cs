/*
 * Central audio component: one GameObject parented under the application's generated object
 * carries the music AudioSource and any extra sources made on request, while the component tracks
 * scene effect sources, per-character speech players, pending per-source fades and a scene-wide
 * global fade. Each channel's volume is its config value times a runtime factor times a static
 * modifier, with the global fade folded in on request. Scene changes run in order: effects fade
 * out when the change is requested, every scene-bound list is cleared on change, the lists are
 * rebuilt from tagged objects once the new scene is loaded, and effects fade back in on
 * completion. OnUpdate drives the speech players and ducks music and effects while foreground
 * speech plays. It also advances the music player, the pending fades and the global fade each
 * frame.
 */
using System;
using System.Collections.Generic;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.Audio;
using GalsaNia.UnityPlugins.Game.Audio.EventSounds;
using GalsaNia.UnityPlugins.Game.Behaviours.Audio;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    /// <summary>
    /// Every volume getter reads Application.Config.Data, which is why Config is declared as a
    /// required component.
    /// </summary>
    [RequireApplicationComponent(typeof (Config))]
    public class SoundManager : AbstractApplicationComponent
    {
        /// <summary>
        /// Static multipliers applied after config volume and runtime factor, so a change reaches
        /// every later volume calculation. For example, music at config 1.0 and factor 1 comes out
        /// at 0.55.
        /// </summary>
        public static float MUSIC_VOLUME_MOD = 0.55f;
        public static float EFFECT_VOLUME_MOD = 1;
        public static float SPEECH_VOLUME_MOD = 1;

        /// <summary>
        /// Scene-bound state: the SfxCollection, effect lists, event assets, speakers and pending
        /// fades are cleared in OnSceneChange and refilled from the next scene.
        /// </summary>
        private SfxCollection     _sfxCollection                          = null;
        private List<SoundAsset>  _eventSoundAssets;
        /// <summary>
        /// Runtime factors multiplied into the config volumes. All three are reset to 1 when the
        /// game context changes, and _speechFactor is set to 0 in scenes whose settings have
        /// MuteSpeech.
        /// </summary>
        private float             _speechFactor                           = 1;
        private float             _effectFactor                           = 1;
        private float             _musicFactor                            = 1;
        private bool              _musicEnabled                           = true;
        /// <summary>
        /// Per-source fades advanced in OnUpdate; each is dropped once its AddTime returns true.
        /// </summary>
        private HashSet<VolumeFade> _pendingFades;
        /// <summary>
        /// Scene-wide fade level. It moves to 0 when effects fade out, rises from 0 to 1 on scene
        /// entry and drops to 0.5 while speech ducks.
        /// </summary>
        private GlobalFade _globalFade;

        private MusicPlayer       _music;
        private Dictionary<string, CharacterSpeechPlayer> _speakers;
        /// <summary>
        /// Seconds of Time.deltaTime gathered after foreground speech stops; undamping waits until
        /// this reaches 0.5.
        /// </summary>
        private float             _speechDampDelay                        = 0;
        private bool              _isSpeechDamped                         = false;


        /// <summary>
        /// Holds the music AudioSource and every source added by CreateAudioSource.
        /// </summary>
        private GameObject        _audioGameObject;
        private AudioSource       _musicSource;

        /// <summary>
        /// _currentEffects holds sources tagged SoundEffect, which are faded and ducked.
        /// _currentDynamicEffects holds DynamicSoundEffect sources, which only get level changes
        /// through UpdateEffectVolume.
        /// </summary>
        private List<SoundItem> _currentEffects;
        private List<SoundItem> _currentDynamicEffects;

        public SoundManager(AbstractGameApplication application)
            : base(application)
        {
            _eventSoundAssets       = new List<SoundAsset>();
            _pendingFades           = new HashSet<VolumeFade>();
            _globalFade             = new GlobalFade(1);
            _currentEffects         = new List<SoundItem>();
            _currentDynamicEffects  = new List<SoundItem>();

            _audioGameObject        = new GameObject("music_source");
            _audioGameObject.transform.parent   = Application.GeneratedGameObject.transform;
            GameObject.DontDestroyOnLoad(_audioGameObject);
            _musicSource            = _audioGameObject.AddComponent<AudioSource>();
            _speakers               = new Dictionary<string, CharacterSpeechPlayer>();

        }
        public override void Init()
        {
            // The player is built here rather than in the constructor, so EnableMusic,
            // DisableMusic and SetMusicPitch check _music for null and leave the player alone
            // before Init.
            _music                  = new MusicPlayer(this, _musicSource);
            base.Init();
        }

        public override void OnConfigChanged(Config.ConfigData oldConfig, Config.ConfigData newConfig)
        {
            base.OnConfigChanged(oldConfig, newConfig);
            if (oldConfig != null && newConfig != null)
                Debug.Log("old config: " + oldConfig.MusicVolume + " new config: " + newConfig.MusicVolume);
            else if (newConfig != null)
                Debug.Log("old config is null, new config: " + newConfig.MusicVolume);
            // A first config (old one null) updates both channels; after that, only a changed
            // MusicVolume or EffectVolume triggers an update. Music moves over 0.25 s, while
            // effects are passed a time of 0.
            if ((oldConfig == null && newConfig != null)
                || oldConfig.MusicVolume != newConfig.MusicVolume)
            {
                UpdateMusicVolume(0.25f);
            }
            if ((oldConfig == null && newConfig != null)
                || oldConfig.EffectVolume != newConfig.EffectVolume)
            {
                UpdateEffectVolume(0);
            }
        }

        public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
            base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);
            // Factors set under the old context, such as a scene's speech mute, are discarded
            // together with the music priority state.
            _speechFactor           = 1;
            _effectFactor           = 1;
            _musicFactor            = 1;
            _music.ResetPriority();
        }

        /// <summary>
        /// For example, config speech 0.8 with factor 1 gives 0.8. With includeGlobalFade and a
        /// fade of 1 the result is halved again to 0.4, so speech gets only half the global level.
        /// </summary>
        public float GetSpeechVolume(bool includeGlobalFade = false)
        {
            float result = Application.Config.Data.SpeachVolume * _speechFactor * SPEECH_VOLUME_MOD;
            if(includeGlobalFade)
                result *= _globalFade.CurrentVolume*0.5f;
            return result;
        }

        public float GetMusicVolume()
        {
            // Disabled music reads as 0 whatever the config says, so EnableMusic and DisableMusic
            // only need to push the volume again.
            float result = 0;
            if(_musicEnabled)
                result = Application.Config.Data.MusicVolume * _musicFactor * MUSIC_VOLUME_MOD;
            return result;
        }

        /// <summary>
        /// Stores the factor, then hands the player the transition time for the new level.
        /// </summary>
        public void SetMusicVolume(float factor, float time = 0)
        {
            _musicFactor            = factor;
            UpdateMusicVolume(time);
        }

        /// <summary>
        /// Unlike speech, the global fade is applied at full strength. For example, config 0.6,
        /// factor 1 and fade 0.5 give 0.3.
        /// </summary>
        public float GetEffectVolume(bool includeGlobalFade = false)
        {
            float result = Application.Config.Data.EffectVolume * _effectFactor * EFFECT_VOLUME_MOD;
            if (includeGlobalFade)
                result *= _globalFade.CurrentVolume;
            return result;
        }

        public void SetEffectVolume(float factor, float time = 0)
        {
            _effectFactor           = factor;
            UpdateEffectVolume(time);
        }

        /// <summary>
        /// Dynamic effects get the new level here, even though FadeAllEffects and speech ducking
        /// touch only _currentEffects.
        /// </summary>
        public void UpdateEffectVolume(float time)
        {
            _currentEffects.ForEach(item => item.UpdateVolume(time));
            _currentDynamicEffects.ForEach(item => item.UpdateVolume(time));
        }

        public void UpdateMusicVolume(float time)
        {
            _music.UpdateVolume(time);
        }

        /// <summary>
        /// Each call adds another AudioSource to the shared holder object, which OnSceneChange does
        /// not clear.
        /// </summary>
        public AudioSource CreateAudioSource()
        {
            return _audioGameObject.AddComponent<AudioSource>();
        }

        // ##################
        // SCENE CHANGE
        public override void OnSceneChangeRequested(SceneChange.SceneChangeRequest request, SceneChange.SceneChangeActions actions)
        {
            // Effects fade out over 90% of the exit fade, so they finish slightly before it does;
            // a 0.5 s exit gives 0.45 s.
            if (request.ExitFadeTime > 0)
            {
                FadeAllEffects(0, request.ExitFadeTime*0.9f);
            }
        }

        public override void OnSceneChange(SceneChange.SceneChangeRequest request)
        {
            // Drops every reference tied to the outgoing scene. Pending fades are discarded
            // unfinished, and speech players are built again on first use in the new scene.
            _sfxCollection          = null;
            _pendingFades.Clear();
            _currentEffects.Clear();
            _currentDynamicEffects.Clear();
            _eventSoundAssets.Clear();
            _speakers.Clear();
        }

        public override void OnSceneChanged(SceneChange.SceneChangeRequest request)
        {

            // Null when the new scene has no SfxCollection; PlayEventSound then reports Failed.
            _sfxCollection = GameObject.FindObjectOfType(typeof(SfxCollection)) as SfxCollection;

            // Without scene settings, speech stays unmuted.
            if (Application.SceneManager.CurrentSceneSettings != null &&
                Application.SceneManager.CurrentSceneSettings.MuteSpeech)
                _speechFactor = 0;
            else
                _speechFactor = 1;

            SetComponentBehaviours(this);

            _eventSoundAssets.Clear();

            // Find every SoundEffect in the new scene
            GameObject[] soundEffects = GameObject.FindGameObjectsWithTag("SoundEffect");
            foreach (GameObject soundEffect in soundEffects)
            {
                // An object whose nearest SceneObjectIdentifier is disabled is skipped, so its
                // sources are never tracked, faded or enabled.
                if (RecursiveCheckEnabled(soundEffect) == false)
                    continue;

                AudioSource[] audioSources = soundEffect.GetComponents<AudioSource>();
                foreach (AudioSource audioSource in audioSources)
                {
                    SoundItem item = new SoundItem(this, audioSource);
                    _currentEffects.Add(item);
                    // Effect sources are expected to start disabled. An enabled one is disabled
                    // here, and OnSceneChangeComplete enables it again at volume 0 when the
                    // request has an enter fade.
                    if (audioSource.enabled)
                    {
                        Debug.LogWarning("SoundEffect was enabled in Scene. Please disable to ensure smooth scene change!", audioSource);
                        item.Disable();
                    }
                }
            }

            soundEffects = GameObject.FindGameObjectsWithTag("DynamicSoundEffect");
            foreach (GameObject soundEffect in soundEffects)
            {
                // Only the object's own audio component is taken here, whereas every AudioSource
                // on a SoundEffect object is wrapped.
                if(soundEffect.audio != null)
                    _currentDynamicEffects.Add(new SoundItem (this, soundEffect.audio));
            }

            // Starts the scene's MusicRequest if there is one; otherwise the current music is left
            // untouched here.
            RequestSceneMusic();
        }

        

        /// <summary>
        /// Walks from obj up through its parents to the first object carrying a
        /// SceneObjectIdentifier and returns that identifier's IsEnabled. If none is found up to
        /// the root, the object counts as enabled.
        /// </summary>
        private bool RecursiveCheckEnabled(GameObject obj)
        {
            if(obj.GetComponent<SceneObjectIdentifier>() != null)
                return obj.GetComponent<SceneObjectIdentifier>().IsEnabled;
            else if(obj.transform.parent != null)
                return RecursiveCheckEnabled(obj.transform.parent.gameObject);
            else
                return true;
           
        }

        public override void OnSceneChangeComplete(SceneChange.SceneChangeRequest request, SceneChange.SceneChangeActions actions)
        {
            // Runs only with an enter fade. Each effect's volume is zeroed before Enable so it
            // starts silent, the global fade drops to 0, and both climb to 1 over EnterFadeTime.
            // With an EnterFadeTime of 0, this method leaves effects as OnSceneChanged set them.
            if (request.EnterFadeTime > 0)
            {
                Debug.Log("enter fade: " + request.EnterFadeTime);
                _currentEffects.ForEach(effect =>
                {
                    effect.SetVolume(0);
                    effect.Enable();
                });
                _globalFade.Set(0);
                FadeAllEffects(1, request.EnterFadeTime);
            }
        }
        // ##################

        public override void OnApplicationStateChanged(ApplicationState oldState, ApplicationState newState)
        {
            // Start, main menu and in-game menu play the main theme and fade effects out over 1 s.
            // Returning in-game restores the scene's MusicRequest, or stops all music over 1 s if
            // there is none, and fades effects back in. Credits reuse the main theme, and other
            // states change nothing.
            if (newState == ApplicationState.Start ||
                newState == ApplicationState.MainMenu ||
                newState == ApplicationState.IngameMenu)
            {
                RequestMainMenuMusic(true);
                FadeAllEffects(0, 1);
            }
            else if (newState == ApplicationState.Ingame)
            {
                if (!RequestSceneMusic())
                    _music.StopAll(1);
                FadeAllEffects(1, 1);
            }
            else if (newState == ApplicationState.Credits)
            {
                RequestCreditsMusic();
            }
        }

        private void RequestCreditsMusic()
        {
            RequestMainMenuMusic(true);
        }

        public void RequestMainMenuMusic(bool enqueueOld = true)
        {
            // Read before the forced Play replaces it, so the item playing until now can be passed
            // to Enqueue when enqueueOld is set.
            MusicItem oldMusic = _music.CurrentMusic;
            MusicItem menuMusic;
            bool loop = true;
            // Arguments follow PlayMusic's order: priority 1, volume 1, fade 1, looping.
            menuMusic = new MusicItem(this, Application.ResourceManager, "main_theme", 1, 1, 1, loop);
            _music.Play(menuMusic, true);
            if (enqueueOld)
                _music.Enqueue(oldMusic);
        }

        public void RequestMusic(MusicRequest request)
        {
            // Played without force, unlike the menu theme.
            PlayMusic(new MusicItem(this, Application.ResourceManager, request), false);
        }

        public void PlayMusic(string musicId, int priority, float volume, float fade, bool loop, bool force = false)
        {
            MusicItem item = new MusicItem(this, Application.ResourceManager, musicId, priority, volume, fade, loop);
            PlayMusic(item,force);
        }

        public void StopMusic(float fadeTime)
        {
            _music.Stop(fadeTime);
        }
        public void StopAllMusic(float fadeTime)
        {
            _music.StopAll(fadeTime);
        }

        private void PlayMusic(MusicItem item, bool force = false)
        {
            _music.Play(item, force);
        }

        // ##################
        // SPEECH
        public virtual void PlaySpokenText(SpokenTextAsset text, float delay, bool backgroundSpeech, ApplicationActionCompleteCallback onComplete)
        {
            // Speech players are keyed by the speaker's AssetId and created on first use. If
            // creation fails, onComplete receives Failed and nothing plays.
            string speakerId                    = text.Speaker.AssetId;
            if (!_speakers.ContainsKey(speakerId))
            {   
                // try to create
                if (!CreateCharacterSpeechPlayer(speakerId))
                {
                    // couldn't create
                    if (onComplete != null)
                        onComplete(ApplicationActionResult.Failed);
                    return;
                }
            }

            _speakers[speakerId].PlaySpeech(text, delay, backgroundSpeech, onComplete);
        }

        private bool CreateCharacterSpeechPlayer(string characterId)
        {
            AudioSource source                  = null;
            // Needs both the character in the current scene and its speech AudioSource. If either
            // is missing, it logs a warning and returns false without caching, so the next line
            // for that speaker tries again.
            SceneCharacter speaker              = Application.SceneManager.GetCharacter(characterId);
            if (speaker == null)
            {
                Debug.LogWarning("Speaking character '" + characterId + "' is missing in scene!");
                return false;
            }

            source                              = speaker.GetSpeechSource(); 
            if (source == null)
            {
                Debug.LogWarning("Speaking Character '" + characterId + "' has no focus target!");
                return false;
            }

            _speakers.Add(characterId, new CharacterSpeechPlayer(source, this, Application.ResourceManager));
            return true;
        }


        public void CancelSpokenText(SpokenTextAsset text)
        {
            CharacterSpeechPlayer speaker;
            // Cancels only when the speaker reports it is speaking this text; an unknown speaker
            // is ignored.
            if (_speakers.TryGetValue(text.Speaker.AssetId, out speaker))
            {
                if (speaker.IsSpeaking(text))
                {
                    speaker.CancelSpeech();
                }
            }
        }

        /// <summary>
        /// Ducks music and scene effects over 0.25 s and moves the global fade to 0.5. The flag
        /// makes repeated calls do nothing until UndampSpeech runs.
        /// </summary>
        private void DampSpeech()
        {
            if (!_isSpeechDamped)
            {
                _isSpeechDamped = true;
                _music.Damp(0.25f);
                _currentEffects.ForEach(item => item.Damp(0.25f));
                _globalFade.Move(0.5f, 0.25f);
            }
        }

        /// <summary>
        /// Reverses the ducking more slowly, over 0.5 s, and brings the global fade back to 1.
        /// </summary>
        private void UndampSpeech()
        {
            if (_isSpeechDamped)
            {
                _isSpeechDamped = false;
                _music.Undamp(0.5f);
                _currentEffects.ForEach(item => item.Undamp(0.5f));
                _globalFade.Move(1f, 0.5f);
            }
        }

        // ##################

        // ##################
        // EFFECTS
        public void Fade(AudioSource source, float start, float target, float time, ApplicationActionCompleteCallback callback = null)
        {
            // HashSet.Add keeps an existing equal element, so an equal fade is removed first to
            // let the new one, with its own start, target and callback, take its place.
            VolumeFade fade                     = new VolumeFade(source, start, target, time, callback);
            if (_pendingFades.Contains(fade))
                _pendingFades.Remove(fade);
            _pendingFades.Add(fade);
        }

        public void FadeAllEffects(float target, float time, ApplicationActionCompleteCallback callback = null)
        {
            // The global fade moves even when no effects are tracked.
            _globalFade.Move(target, time);
            // With no effects, the callback receives Success at once. Otherwise a ResultCollection
            // wraps the caller's callback and hands each effect its own callback from AddCallback.
            if (_currentEffects.Count == 0 && callback != null)
            {
                callback(ApplicationActionResult.Success);
            }
            else
            {
                ResultCollection collection = new ResultCollection(callback);
                _currentEffects.ForEach(effect => effect.Fade(target, time, collection.AddCallback()));
            }
        }


        public void PlayEventSound(string target, string filename, float volume, ApplicationActionCompleteCallback onComplete = null)
        {
            volume              = SfxInfo.GetVolume(filename, target, volume);
            
            if (_sfxCollection != null)
            {
                SfxCollection.Sfx sfx = _sfxCollection.GetSfx(filename);
                if (sfx != null)
                {
                    // The sound plays even when the target or its focus transform is missing; it
                    // is then left unattached with a warning, and onComplete stays with
                    // PlayAndDestroy.
                    GameObject go           = PlaySfx(sfx,onComplete, volume);
                    SceneObjectBase obj     = Application.SceneManager.GetObject(target);
                    if (obj != null && go != null)
                    {
                        Transform tgt = obj.GetFocusTransform();
                        if (tgt != null)
                        {
                            // Parenting to the focus transform with zeroed local position and
                            // rotation makes the sound follow the target.
                            go.transform.parent = tgt;
                            go.transform.localPosition = Vector3.zero;
                            go.transform.localRotation = Quaternion.identity;
                        }
                        else
                            Debug.LogWarning("Couldn't attach event sound to traget \"" + target + "\" focus target is missing!");
                    }
                    else
                        Debug.LogWarning("Couldn't attach event sound to traget \"" + target + "\" is missing!");
                }
                else
                {
                    // Only a missing clip or a missing SfxCollection reports Failed; the attach
                    // failures above do not.
                    Debug.LogWarning("Couldn't play event sound: \"" + filename + "\" is missing!");
                    if (onComplete != null)
                        onComplete(ApplicationActionResult.Failed);
                }
            }
            else
            {
                Debug.LogWarning("Couldn't play event sound: scene is missing a SfxCollection!");
                if (onComplete != null)
                    onComplete(ApplicationActionResult.Failed);
            }
        }

        public GameObject PlaySfx(Behaviours.Audio.SfxCollection.Sfx sfx, ApplicationActionCompleteCallback onComplete = null, float volume = 0, bool includeGlobalFade = true)
        {
            // A null sfx returns null without calling onComplete.
            if (sfx != null)
            {
                GameObject go                    = InstantiateAudioSourcePrefab();
                go.audio.clip                    = sfx.Clip;
                // The prefab may already carry PlayAndDestroy; it is added only when absent.
                if (go.GetComponent<PlayAndDestroy>() == null)
                    go.AddComponent<PlayAndDestroy>();
                // A volume of 0 falls back to GetEffectVolume(); for example, config 0.6 and
                // factor 1 play at 0.6.
                go.GetComponent<PlayAndDestroy>().Play(volume != 0 ? volume : GetEffectVolume(), this, onComplete, includeGlobalFade);
                return go;
            }
            else
                return null;
        }

        public GameObject InstantiateAudioSourcePrefab(string name = "DefaultAudioSource", GameObject parent = null)
        {
            // The prefab path is "Audio/" plus name, so the default is Audio/DefaultAudioSource.
            // Without a parent, the object stays at the world origin.
            GameObject prefab               = Application.ResourceManager.GetPrefab("Audio/" + name);
            GameObject go                   = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
            if (parent != null)
            {
                go.transform.parent         = parent.transform;
                go.transform.localPosition  = Vector3.zero;
                go.transform.localRotation  = Quaternion.identity;
            }
            return go;
        }

        // ##################

        public void Pause()
        {
            // Only speech players are paused; music, effects and fades keep running.
            foreach(CharacterSpeechPlayer speaker in _speakers.Values)
                speaker.Pause();
        }

        public void UnPause()
        {
            foreach (CharacterSpeechPlayer speaker in _speakers.Values)
                speaker.Resume();
        }

        public void EnableMusic()
        {
            _musicEnabled = true;
            if(_music != null)
                UpdateMusicVolume(0);
        }


        public void DisableMusic()
        {
            _musicEnabled = false;
            if (_music != null)
                UpdateMusicVolume(0);
        }

        public override void OnUpdate()
        {
            // Speakers are updated first so the check sees this frame's state. Only speech that is
            // not background speech counts toward ducking.
            bool isSpeaking = false;
            foreach (CharacterSpeechPlayer speakers in _speakers.Values)
            {
                speakers.Update();
                if (speakers.IsSpeaking() && !speakers.IsBackgroundSpeech)
                    isSpeaking = true;
            }
            if (isSpeaking && !_isSpeechDamped)
            {
                DampSpeech();
                _speechDampDelay = 0;
            }
            // Undamping waits until _speechDampDelay has gathered 0.5 s of Time.deltaTime with no
            // foreground speech.
            if (!isSpeaking && _isSpeechDamped)
            {
                if(_speechDampDelay < 0.5f)
                    _speechDampDelay += Time.deltaTime;
                else
                    UndampSpeech();
            }

            // Music, pending fades and the global fade advance on the GUI system's delta time.
            _music.Update(Application.GuiSystem.DeltaTime);

            // RemoveWhere calls AddTime on every fade and drops each one that returns true.
            _pendingFades.RemoveWhere(fade => fade.AddTime(Application.GuiSystem.DeltaTime));
            _globalFade.AddTime(Application.GuiSystem.DeltaTime);
        }

 

        private bool RequestSceneMusic()
        {
            // Only the first MusicRequest found is used, with a warning if there are several. The
            // method returns false when there is none, so callers can decide whether to stop
            // music.
            MusicRequest[] requests = GameObject.FindObjectsOfType(typeof(MusicRequest)) as MusicRequest[];
            if (requests.Length > 1)
                Debug.LogWarning("There is more than one MusicRequest present in this scene!");
            if (requests.Length >= 1)
            {
                RequestMusic(requests[0]);
                return true;
            }
            return false;
        }

        internal void SetMusicPitch(float pitch)
        {
            if(_music != null)
                _music.Pitch(pitch);
        }
    }
}
