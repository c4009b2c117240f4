/*
 * Keeps savegames as xml files with the .ksg extension in the savegame folder, and holds them in a
 * list kept sorted, with the newest autosave item remembered separately. Manual saves get new
 * timestamped files, while autosaves reuse one item, so the same file is overwritten each time.
 * Store fills in the item's metadata and a copy of the game state, writes the file and adds it to
 * the list, all while the busy view is shown. Loading starts the saved chapter, or the first
 * chapter of the target episode for episode-complete saves. Time played counts up only while the
 * game is running and is kept across loads. Autosaves run when the avatar arrives in its current
 * scene, and, when ActionAutosave is on, after a sequence ends once CanSave allows it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using GalsaNia.Game.Core.Events;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.Savegame;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.View;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    /// <summary>
    /// Keeps the savegames as xml files (*.ksg) in the user's savegame folder.
    /// The autosave slot is rewritten each time the avatar enters a scene (and after each sequence with ActionAutosave).
    /// </summary>
    public class SavegameManager : AbstractSavegameManager
    {
        public const string SAVEGAME_EXTENSION = ".ksg";
        public const string AUTOSAVE_NAME = "autosave";

        /// <summary>
        /// Sorted again after every add, so readers see it in the items' own ordering.
        /// </summary>
        private List<AbstractSavegameItem> _savegames = new List<AbstractSavegameItem>();
        /// <summary>
        /// Set from the savegame on load and reset on a new game.
        /// </summary>
        private TimeSpan _timePlayed = TimeSpan.Zero;
        /// <summary>
        /// Set while a savegame is being started, so the switch from the main menu to loading does
        /// not reset the time played.
        /// </summary>
        private bool _loading = false;
        /// <summary>
        /// Set when a sequence ends with ActionAutosave on. OnUpdate runs the autosave and clears
        /// the flag once CanSave allows it.
        /// </summary>
        private bool _autosavePending = false;

        public AbstractSavegameItem AutosaveItem { get; private set; }

        public SavegameManager(AbstractGameApplication application)
            : base(application)
        {
        }

        public override void Init()
        {
            ReloadSavegameList();
            base.Init();
        }

        #region savegame list

        public void ReloadSavegameList()
        {
            // The list and the autosave reference are both rebuilt from disk, so a missing folder
            // leaves the list empty with no autosave.
            _savegames.Clear();
            AutosaveItem = null;

            string folder = PathUtil.GetSavegameFolder();
            if (!Directory.Exists(folder))
                return;

            foreach (string file in Directory.GetFiles(folder, "*" + SAVEGAME_EXTENSION))
            {
                // A file that cannot be read or parsed is logged and skipped, so one broken file
                // does not hide the others.
                try
                {
                    AddSavegame(new XmlSavegameItem(File.ReadAllBytes(file), file));
                }
                catch (Exception e)
                {
                    Debug.LogWarning("invalid savegame '" + file + "': " + e.Message);
                }
            }
        }

        public override IEnumerable<AbstractSavegameItem> GetSavegames()
        {
            return _savegames;
        }

        private void AddSavegame(AbstractSavegameItem item)
        {
            // Whether an item counts as a duplicate depends on its Equals. Re-storing the same
            // autosave item instance therefore updates it in place without adding it again.
            if (!_savegames.Contains(item))
                _savegames.Add(item);
            _savegames.Sort();

            // The last autosave-typed item added becomes AutosaveItem, so GetAutosaveItem and
            // LoadAutosave reuse it.
            if (item.Type == AbstractSavegameItem.SavegameType.Autosave)
                AutosaveItem = item;
        }

        #endregion

        #region save

        public override void Save(string name, SaveOperationEventHandler onComplete = null)
        {
            // Each manual save gets a new unique file, so no existing savegame is overwritten.
            Save(name, new XmlSavegameItem(CreateFilename()), onComplete);
        }

        public override void Save(string name, AbstractSavegameItem item, SaveOperationEventHandler onComplete = null)
        {
            // Manual saves are never episode-complete and have no target episode. The result,
            // including Failed, is passed to the callback.
            SaveOperationResult result = Store(item, name, AbstractSavegameItem.SavegameType.Default, false, "");
            if (onComplete != null)
                onComplete(this, new SavegameSaveOperationEventArgs(result));
        }

        public override void Autosave()
        {
            // Reusing the existing autosave item overwrites the same file instead of creating a
            // new one per autosave.
            Store(GetAutosaveItem(), AUTOSAVE_NAME, AbstractSavegameItem.SavegameType.Autosave, false, "");
        }

        public override void EpisodeAutosave(string targetEpisode)
        {
            // Marks the autosave as episode-complete with the target episode, which Load later
            // uses to start that episode's first chapter.
            Store(GetAutosaveItem(), AUTOSAVE_NAME, AbstractSavegameItem.SavegameType.Autosave, true, targetEpisode);
        }

        private AbstractSavegameItem GetAutosaveItem()
        {
            if (AutosaveItem != null)
                return AutosaveItem;
            // Without a previous autosave, the item points to autosave.ksg in the savegame folder.
            return new XmlSavegameItem(PathUtil.CombinePath(PathUtil.GetSavegameFolder(), AUTOSAVE_NAME + SAVEGAME_EXTENSION));
        }

        private string CreateFilename()
        {
            string folder = PathUtil.GetSavegameFolder();
            // The base name is the local time in the pattern yyyyMMdd_HHmmss. If that file exists,
            // the suffixes _1, _2 and so on are tried in turn, e.g. with base and _1 taken the
            // result ends in _2.ksg.
            string name = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            string filename = PathUtil.CombinePath(folder, name + SAVEGAME_EXTENSION);
            for (int i = 1; File.Exists(filename); i++)
                filename = PathUtil.CombinePath(folder, name + "_" + i + SAVEGAME_EXTENSION);
            return filename;
        }

        private SaveOperationResult Store(AbstractSavegameItem item, string name, AbstractSavegameItem.SavegameType type, bool episodeComplete, string targetEpisode)
        {
            // Without a context or game state nothing is written and the busy view is never shown.
            if (Context == null || Context.GameState == null)
                return SaveOperationResult.Failed;

            // The finally block hides the busy view on success and on an exception alike.
            Application.BusyView.Show(BusyView.Cause.Saving);
            try
            {
                item.Version = Application.GetGameVersion();
                item.Type = type;
                item.EpisodeCompleteSavegame = episodeComplete;
                item.TargetedEpisode = targetEpisode;
                item.Name = name;
                item.Episode = Application.GetCurrentEpisodeName();
                item.Chapter = Application.GetCurrentChapterName();
                item.CreationDateTime = DateTime.Now;
                item.TimePlayed = CurrentTimePlayed;
                item.Gamestate = CopyGameState();

                // The file is written before the item is added to the list. If writing throws, the
                // exception is logged and Failed returned, but the item's fields have already been
                // overwritten.
                WriteSavegame(item);
                AddSavegame(item);
                Debug.Log("[Savegame] saved '" + name + "' (" + type + ") to " + item.Filename);
                return SaveOperationResult.Success;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return SaveOperationResult.Failed;
            }
            finally
            {
                Application.BusyView.Hide(BusyView.Cause.Saving);
            }
        }

        /// <summary>
        /// Copy of the current game state, with the avatar's placement on the current character node.
        /// </summary>
        private XmlElement CopyGameState()
        {
            // The copy is taken from the context, so setting attributes on it leaves the live game
            // state unchanged.
            XmlElement gamestate = Context.CopyGameState().DocumentElement;

            SceneCharacter avatar = Application.SceneManager.GetAvatarCharacter();
            XmlElement character = gamestate.SelectSingleNode("currentcharacter") as XmlElement;
            // The position is stored only when an avatar is in the scene, it allows serializing
            // its position and the state has a currentcharacter node.
            if (avatar != null && character != null && avatar.SerializePosition)
            {
                Vector3 pos = avatar.GameObject.transform.position;
                Quaternion rot = avatar.GameObject.transform.rotation;
                // Invariant formatting with spaces between the values, e.g. "1.5 0 -2", so the
                // decimal point does not depend on the user's culture.
                character.SetAttribute("position", pos.x.ToString(CultureInfo.InvariantCulture) + " " + pos.y.ToString(CultureInfo.InvariantCulture) + " " + pos.z.ToString(CultureInfo.InvariantCulture));
                character.SetAttribute("rotation", rot.x.ToString(CultureInfo.InvariantCulture) + " " + rot.y.ToString(CultureInfo.InvariantCulture) + " " + rot.z.ToString(CultureInfo.InvariantCulture) + " " + rot.w.ToString(CultureInfo.InvariantCulture));
            }
            return gamestate;
        }

        protected override void WriteSavegame(AbstractSavegameItem item)
        {
            // The folder is created when it is missing, so the first save on a fresh install still
            // succeeds.
            string folder = Path.GetDirectoryName(item.Filename);
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
            File.WriteAllBytes(item.Filename, item.GetData());
        }

        protected override void DeleteSavegame(AbstractSavegameItem item)
        {
            if (File.Exists(item.Filename))
                File.Delete(item.Filename);
            // The item leaves the list even when its file is already gone, and the autosave
            // reference is cleared when the item was the autosave.
            _savegames.Remove(item);
            if (AutosaveItem == item)
                AutosaveItem = null;
        }

        #endregion

        #region load

        public override void Load(AbstractSavegameItem item, LoadOperationEventHandler onComplete = null)
        {
            // The result stays Failure unless a chapter is actually started.
            LoadOperationResult result = LoadOperationResult.Failure;
            XmlElement gamestate = item.Gamestate;
            Debug.Log("[Savegame] loading '" + item.Name + "' (" + item.Episode + ", " + item.Chapter + ")");

            if (gamestate != null)
            {
                // Set before StartChapter, so the application state changes that it causes keep
                // the restored time played.
                _loading = true;
                _timePlayed = item.TimePlayed;

                if (item.EpisodeCompleteSavegame)
                {
                    EpisodeInfo episode = Application.ChapterLoader.GetEpisodeInfo(item.TargetedEpisode);
                    // An episode-complete save with an unknown episode, or an episode with no
                    // chapters, fails without starting anything.
                    if (episode != null && episode.Chapters.Length > 0)
                    {
                        // Only the global state is carried over into the first chapter of the
                        // target episode, and it starts in that chapter's start scene.
                        GlobalState globals = GameState.Create(gamestate, null).GetGlobalState();
                        Application.StartChapter(episode.Id, episode.Chapters[0].ChapterName, null, episode.Chapters[0].StartScene, globals);
                        result = LoadOperationResult.Success;
                    }
                }
                else if (Application.ChapterLoader.GetEpisodeInfo(item.Episode) != null)
                {
                    // An ordinary save restores the full game state into its own episode and
                    // chapter, as long as that episode is still known.
                    Application.StartChapter(item.Episode, item.Chapter, GameState.Create(gamestate, null));
                    result = LoadOperationResult.Success;
                }

                // On failure the flag is reset at once, so a later new game resets the time played
                // again.
                _loading = result == LoadOperationResult.Success;
            }

            // The callback runs in every case, including a savegame without a game state.
            if (onComplete != null)
                onComplete(this, new SavegameLoadOperationEventArgs(result));
        }

        /// <summary>
        /// Continue: loads the latest autosave, if there is one.
        /// </summary>
        public void LoadAutosave()
        {
            // With no autosave this does nothing, and no callback is made.
            if (AutosaveItem != null)
                Load(AutosaveItem);
        }

        #endregion

        #region time played

        public override TimeSpan CurrentTimePlayed
        {
            get { return _timePlayed; }
        }

        public override void OnUpdate()
        {
            // Time counts only while in game, so menus and loading screens add nothing.
            if (Application.ApplicationState == ApplicationState.Ingame)
                _timePlayed += TimeSpan.FromSeconds(Time.deltaTime);

            // CanSave is checked on every frame until it allows saving, so the deferred autosave
            // is delayed, not dropped.
            if (_autosavePending && CanSave())
            {
                _autosavePending = false;
                Autosave();
            }
        }

        public override void OnApplicationStateChanged(ApplicationState oldState, ApplicationState newState)
        {
            // a game started from the main menu without a savegame is a new game
            if (newState == ApplicationState.Loading && oldState == ApplicationState.MainMenu && !_loading)
                _timePlayed = TimeSpan.Zero;
            else if (newState == ApplicationState.Ingame)
                _loading = false;
        }

        #endregion

        #region autosave

        public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
            // The sequence handler is moved from the old context to the new one, so only the
            // active context's sequences can trigger an autosave.
            if (oldContext != null)
                oldContext.SequencePlayer.ActiveChanged -= OnSequencePlayerActiveChanged;

            base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);
            // A pending autosave from the old context is dropped so that it is never applied to
            // the new one.
            _autosavePending = false;

            if (newContext != null)
                newContext.SequencePlayer.ActiveChanged += OnSequencePlayerActiveChanged;
        }

        public override void OnSceneChangeComplete(SceneChangeRequest request, SceneChangeActions actions)
        {
            // An autosave is made only when the scene reached is the game state's current scene,
            // which skips changes that lead elsewhere.
            if (Context != null && Context.GameState.GetCurrentSceneId() == request.TargetSceneId)
                Autosave();
        }

        private void OnSequencePlayerActiveChanged(object sender, SequencePlayerActiveChangedEventArgs e)
        {
            // the sequence's blocks are lifted after this event: the autosave waits until the player may interact
            if (!e.Active && Application.ActionAutosave)
                _autosavePending = true;
        }

        #endregion
    }
}
