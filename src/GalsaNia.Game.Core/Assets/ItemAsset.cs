/*
 * Game item asset that joins editor-side data (visualisations, pick size, image offset, pick
 * layer, script logic) with the item's runtime ItemState, which lives in the current game state.
 * The state is loaded lazily through CurrentState. It is reloaded whenever the pool manager
 * reports a game-state change, and Start binds it to a GameContext's state; most members then read
 * or write that state object directly. Interaction modes, action sequences, mouse-over texts and
 * the visual state are stored as ids in the state and resolved to assets through the pools on each
 * read. Saving, file deletion, reset and asset-use checks are passed on to the attached
 * AssetLogic.
 */
using System;
using System.Collections.Generic;
using Pixelpracht.Geometry2D;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Game;

namespace GalsaNia.Game.Core.Assets
{
    public class ItemAsset : Asset
    {
        string status = null;
        /// <summary>
        /// Cached runtime state. It stays null until CurrentState, Start or a game-state change
        /// fills it, and it is nulled again on removal from the pool. Members that use this field
        /// instead of CurrentState expect it to be loaded already.
        /// </summary>
        protected ItemState state;
        Vector2D pickSize;
        Vector2D imageOffset;
        int pickLayer;
        AssetLogic logic;
        List<Visualisation> visz;
        /// <summary>
        /// Set by Start and cleared by Stop; GetRectangle reads its current scene, so Start must
        /// have run first.
        /// </summary>
        protected GameContext currentContext;

        public ItemAsset()
        {
            // Each constructed item listens for game-state changes so its cached state follows a
            // newly loaded game; RemovingFromPool detaches the handler again.
            PoolManager.Instance.GameStateChanged += new EventHandler(Item_GameStateChanged);
            visz = new List<Visualisation>();
            logic = new AssetLogic();
            // Script edits in the logic are reported through the pool as a change of this asset.
            logic.ScriptChanged += new EventHandler(logic_ScriptChanged);
            // Default pick area is 40 by 40.
            PickSize = new Vector2D(40, 40);
        }

        void logic_ScriptChanged(object sender, EventArgs e)
        {
            Pool.FireAssetLogicChanged(this);
        }

        public virtual void Item_GameStateChanged(object sender, EventArgs e)
        {
            // Replaces the cached state with this item's state, found by Id, from whatever game
            // state the pool manager now holds.
            CurrentState = PoolManager.Instance.CurrentGameState.GetItemState(Id);
        }

        public override void RemovingFromPool()
        {
            // The logic's back reference is cleared through the Logic property before the field is
            // nulled; in the reverse order Logic would already return null here.
            Logic.ControlledAsset = null;
            logic = null;
            state = null;
            base.RemovingFromPool();
            // Removing a freshly created delegate works because delegates for the same method and
            // target compare equal.
            PoolManager.Instance.GameStateChanged -= new EventHandler(Item_GameStateChanged);
        }

        /// <summary>
        /// Informal Text String, e.g. to be rendered on map
        /// </summary>
        public string Status
        {
            get { return status; }
            set
            {
                status = value;
            }
        }

        public override AssetLogic GetLogic()
        {
            return logic;
        }

        /// <summary>
        /// CurrentState convenient way to get interaction mode and set interaction mode
        /// </summary>
        public InteractionMode InteractionMode
        {
            get
            {
              // Reads the stored mode string from the cached state directly, without the lazy load
              // that CurrentState performs.
              return InteractionModeFatory.FromString(state.InteractionMode);
            }
            set
            {
               state.InteractionMode = InteractionModeFatory.ToString(value);
            }
        }

        public bool IsPickable()
        {
            // An item is not pickable when its mode is NONE, when its state carries the ItemIgnore
            // flag, or while its location id is "avatar".
            if (InteractionMode == InteractionMode.NONE)
            {
                return false;
            }
            if((CurrentState.InteractionFlags & InteractionFlags.ItemIgnore) != 0)
            {
                return false;
            }
            if (CurrentState.CurrentLocation == "avatar")
            {
                return false;
            }
            return true;
        }


        public int PickLayer
        {
            get { return pickLayer; }
            set { pickLayer = value; }
        }

        public Vector2D ImageOffset
        {
            get
            {
                return imageOffset;
            }
            set
            {
                imageOffset = value;
            }
        }

        public Vector2D PickSize
        {
            get
            {
                if (pickSize.Length == 0 && GetCurrentVisualisation() != null)
                {
                    throw new NotImplementedException("Image Size is not yet implemented");
                }
                return pickSize;
            }
            set
            {
                pickSize = value;
                // Negative components are clamped to zero, so (-5, 10) is stored as (0, 10).
                if (pickSize.X < 0)
                {
                    pickSize.X = 0;
                }
                if (pickSize.Y < 0)
                {
                    pickSize.Y = 0;
                }
            }
        }

        public void SetInteractionMode(string mode, string characterId = null)
        {
            // With a character id the mode is stored for that character only; otherwise it becomes
            // the item's general mode.
            if (characterId != null)
            {
                state.SetCharacterInteractionMode(mode, characterId);
            }
            else
            {
                state.InteractionMode = mode;
            }
        }

        public void SetInteractionSequence(string mode, AssetRef seqRef, string characterId = null)
        {
            // A null reference is stored as the sequence id "none".
            if(seqRef == null)
            {
                CurrentState.SetInteractionSequence(mode, "none", characterId);
            }
            else
            {
                CurrentState.SetInteractionSequence(mode, seqRef.AssetId, characterId);
            }
        }

        public void SetInteractionSequence(string mode, ActionSequence seq, string characterId = null)
        {
            // Same as the AssetRef overload, but the id comes from the sequence itself.
            if(seq == null)
            {
                CurrentState.SetInteractionSequence(mode, "none", characterId);
            }
            else
            {
                CurrentState.SetInteractionSequence(mode, seq.Id, characterId);
            }
        }

        public void SetUsedByInteractionSequence(string itemid, string seqid, string characterId)
        {
            state.SetUsedByInteractionSequence(itemid, seqid, characterId);
        }

        public void SetUsedByInteractionSequence(string itemid, string seqid, string conditionstate, string characterId)
        {
            state.SetUsedByInteractionSequence(itemid, seqid, conditionstate, characterId);
        }

        public virtual ActionSequence GetCurrentActionSequence(string mode)
        {
            // The mode string maps to a sequence id in the state, which is resolved through the
            // action sequence pool on every call.
            string sequencekey = state.GetInteractionSequenceId(mode);
            return PoolManager.Instance.GetPool<ActionSequencePool>().GetTypedAssetById(sequencekey);
        }

        public ActionSequence GetCurrentActionSequence(InteractionMode im)
        {
            return GetCurrentActionSequence(InteractionModeFatory.ToString(im));
        }

        public ActionSequence GetCurrentUsedByActionSequence(ItemAsset handItem)
        {
            // The sequence for using a hand item on this item is looked up by that hand item, then
            // resolved through the pool.
            string sequencekey = state.GetUsedByInteractionSequenceId(handItem);
            return PoolManager.Instance.GetPool<ActionSequencePool>().GetTypedAssetById(sequencekey);
        }

        public Scene GetCurrentScene()
        {
            return PoolManager.Instance.GetPool<ScenePool>().GetTypedAssetById(state.CurrentScene);
        }

        public void SetCurrentScene(string sceneid)
        {
            state.CurrentScene = sceneid;
        }
        public virtual ItemState CurrentState
        {
            get
            {
                // Lazy load: the first read fetches this item's state by Id from the pool
                // manager's current game state.
                if (state == null)
                {
                    state = PoolManager.Instance.CurrentGameState.GetItemState(Id);
                }
                return state;
            }
            set
            {
                state = value;
            }
        }
        public List<Visualisation> Visualisations
        {
            get
            {
                return visz;
            }
            set
            {
                visz = value;
            }
        }

        public Visualisation GetCurrentVisualisation()
        {
            // Returns the first visualisation whose Id matches the state's VisualisationId, or
            // null when none matches.
            foreach (Visualisation v in this.Visualisations)
            {
                if (v.Id == CurrentState.VisualisationId)
                {
                    return v;
                }
            }
            return null;
        }

        public Util.EventUtil<AssetEventHandler> VisualStateChanged = new Util.EventUtil<AssetEventHandler>();

        public void SetVisualState(string id)
        {
            // Listeners are notified only when the id actually changes, so setting the same id
            // twice fires once.
            if (state.VisualisationId != id)
            {
                state.VisualisationId = id;
                VisualStateChanged.Invoke(new object[] { this, new AssetEventArgs(this) });
            }
        }

        public string GetVisualState()
        {
            return state.VisualisationId;
        }

        public void SetCurrentMouseOverText(TextAsset text, string characterId = null)
        {
            // Sets the general text with no hand item and no condition.
            state.SetMouseOverText(text, null, null, characterId);
        }

        public void SetCurrentMouseOverText(TextAsset text, ItemAsset handItem, string condition, string characterId)
        {
            state.SetMouseOverText(text, handItem, condition, characterId);
        }

        public TextAsset GetCurrentMouseOverText(ItemAsset handItem)
        {
            // No text is shown when the hand item cannot be used on this item or when the item is
            // flagged ItemIgnore. Otherwise the text id stored for that hand item (or for an empty
            // hand) is resolved through the text pool.
            if (handItem != null && !logic.CanInteractWith(handItem))
            {
                return null;
            }
            if ((CurrentState.InteractionFlags & InteractionFlags.ItemIgnore) != 0)
            {
                return null;
            }
            string textID = CurrentState.GetMouseOverText(handItem);
            return PoolManager.Instance.GetPool<TextPool>().GetTypedAssetById(textID);
        }
        #region ItemLogic Helper Methods

        public AssetLogic Logic
        {
            get { return logic; }
        }

        #endregion

        public virtual Rectangle2D GetRectangle()
        {
            // Needs Start to have set currentContext. An unknown location id yields an empty
            // rectangle. Otherwise the position and pick size come from the location, called with
            // the current scene's id first and its shot name second.
            LocationPool locationPool = PoolManager.Instance.GetPool<LocationPool>();
            Location location = locationPool.GetTypedAssetById(CurrentState.CurrentLocation);
            if (location != null)
            {
                string currentShot = currentContext.CurrentScene.Id;
                string currentScene = currentContext.CurrentScene.CurrentShotName;
                Vector2D pos = location.GetPosition(currentShot, currentScene);
                Vector2D sz = location.GetPickSize(currentShot, currentScene);
                return new Rectangle2D(pos.X, pos.Y, sz.X, sz.Y);
            }
            else
            {
                return new Rectangle2D();
            }
        }

        public override void OnSave(AbstractAssetLoader loader)
        {
            Logic.OnSave(loader);
        }

        public override void OnSaveBackup(AbstractAssetLoader loader)
        {
            Logic.OnSaveBackup(loader);
        }

        public override void OnDeleteAssetFiles(AbstractAssetLoader loader)
        {
            Logic.OnDeleteAssetFiles(loader);
        }

        public override bool UsesAsset(Asset a)
        {
            // An asset counts as used when any visualisation uses it, when it is the Location the
            // item currently stands on, when the logic uses it, or when the base class says so;
            // the first match returns true.
            foreach (Visualisation v in visz)
            {
                if (v.UsesAsset(a))
                {
                    return true;
                }
            }
            if (a is Location && a.Id == this.CurrentState.CurrentLocation)
            {
                return true;
            }
            if (Logic.UsesAsset(a))
            {
                return true;
            }
            return base.UsesAsset(a);
        }

        public virtual void Start(GameContext gameContext)
        {
            currentContext = gameContext;
            // The state is taken from the given context's game state, not from the pool manager's
            // current one.
            CurrentState = gameContext.GameState.GetItemState(Id);
            Logic.Start(gameContext);
        }

        public virtual void Stop()
        {
            currentContext = null;
            Logic.Stop();
        }

        public virtual void Reset()
        {
            // Resets that touch the state are skipped when no state has been loaded, but the logic
            // is reset in every case.
            if (state != null)
            {
                SetInteractionMode("none");
                SetCurrentMouseOverText(null);
                state.RemoveAllInteractionSequences();
                state.RemoveAllInteractionMouseovers();
            }
            Logic.Reset();
        }

        public override void ReplaceId(string oldId, string newId)
        {
            // Visualisations update their references first, then the base class handles the
            // asset's own references.
            foreach (Visualisation v in visz)
            {
                v.ReplaceId(oldId, newId);
            }
            base.ReplaceId(oldId, newId);
        }
    }
}
