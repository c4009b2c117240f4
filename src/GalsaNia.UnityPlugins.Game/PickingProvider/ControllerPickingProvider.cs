/*
 * Controller-driven picking keeps a set of candidate scene objects the avatar could interact with.
 * It mirrors every addition and removal into the controller picking view and chooses one candidate
 * as the focused item. Each Update reads the avatar's picking origin transform and refreshes
 * candidates, either from the active hotspot view or from scene interactables filtered by a
 * distance-and-cone test. It refocuses when the set changed. Focus prefers the current item, then
 * the last focused one, then the nearest, and the secondary input vector moves focus through the
 * view. Scene, shot, character and context changes reset cached state, and Update does nothing
 * until EnsureAvatar has found the picking origin.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.View.InGame;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.PickingProvider
{
    public class ControllerPickingProvider : AbstractPickingProvider
    {
        /// <summary>
        /// Fallback picking range in world units, used when an item's identifier gives no positive
        /// range.
        /// </summary>
        private const float _focusRange = 2.5f;
        /// <summary>
        /// Fallback maximum angle in degrees between facing and item direction at zero distance;
        /// IsItemInRange widens it to double at the range edge.
        /// </summary>
        private const float _focusAngle = 60f;
        /// <summary>
        /// Items closer than this distance count as in range whatever their direction.
        /// </summary>
        private const float _ignoreAngleDist = 0.5f;
        
        private bool _enabled;

        private View.ControllerPickingView _view;
        private SceneCharacter _avatar;
        private GameObject _avatarFocusGo;
        /// <summary>
        /// Items currently shown in the view; additions and removals go through AddCandidate and
        /// RemoveCandidate so the set and view stay matched.
        /// </summary>
        private HashSet<LogicSceneObjectBase> _candidates;
        private LogicSceneObjectBase _focusItem;
        /// <summary>
        /// Set only when a non-null item gets focus, so FocusItem(null) does not clear it, and
        /// UpdateFocusItem can return to it once it is a candidate again.
        /// </summary>
        private LogicSceneObjectBase _lastFocus;

        private Vector3 _avatarPos;
        private Vector3 _avatarDir;
        /// <summary>
        /// Avatar facing projected onto the horizontal XZ plane, recomputed each Update.
        /// </summary>
        private Vector2 _avatarDir2D;
        private Vector2 _itemDir2D;
        /// <summary>
        /// Scratch list reused for iteration so candidates can change inside loops;
        /// GetInteractableItems returns it, so its contents last only until the next refill.
        /// </summary>
        private List<LogicSceneObjectBase> _tempLogicSceneObjects;

        /// <summary>
        /// The secondary-vector subscription is made once here; the character-change subscription
        /// is made here only if a context already exists, and OnGameContextChanged moves it between
        /// contexts afterwards.
        /// </summary>
        public ControllerPickingProvider(ApplicationComponents.Picking parent, bool enabled)
            : base(parent, enabled)
        {
            _enabled = enabled;

            _view = Parent.Application.ControllerPickingView;
            _candidates = new HashSet<LogicSceneObjectBase>();
            _avatarDir2D = new Vector2();
            _tempLogicSceneObjects = new List<LogicSceneObjectBase>();

            Parent.Application.InputManager.OnSecondaryVectorChanged += OnSecondaryVectorChanged;
            if (Parent.Application.GameContext != null)
                (Parent.Application.GameContext as UnityGameContext).CurrentCharacterChanged += OnCurrentCharacterChanged;
        }

        public override void Enable()
        {
            EnsureAvatar();

            _enabled = true;
        }

        /// <summary>
        /// ClearCandidates removes every item from the view and clears MouseOverItem, but leaves
        /// the avatar's own focus untouched.
        /// </summary>
        public override void Disable()
        {
            _enabled = false;

            ClearCandidates();
        }

        public override void OnGameContextChanged(GalsaNia.Game.Core.Game.GameContext oldContext, GalsaNia.Game.Core.Game.GameContext newContext,
            Game.UnityGameControl oldControl, Game.UnityGameControl newControl)
        {
            base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);

            // Drops cached avatar and focus state; the avatar is looked up again on the next
            // Enable, scene change or character change.
            _avatar = null;
            _avatarFocusGo = null;
            _candidates.Clear();
            _focusItem = null;
            _lastFocus = null;

            if (oldContext != null) (oldContext as UnityGameContext).CurrentCharacterChanged -= OnCurrentCharacterChanged;
            if (newContext != null) (newContext as UnityGameContext).CurrentCharacterChanged += OnCurrentCharacterChanged;
        }

        private void OnCurrentCharacterChanged(string newCharacterId, string oldCharacterId, string targetSceneId)
        {
            // The avatar is a different character now, so both references are dropped before
            // EnsureAvatar fetches them again.
            _avatar = null;
            _avatarFocusGo = null;

            ClearCandidates();
            EnsureAvatar();
        }

        public override void OnSceneChange(SceneChangeRequest request)
        {
            base.OnSceneChange(request);

            _avatar = null;
            ClearCandidates();
        }

        public override void OnSceneChanged(SceneChangeRequest request)
        {
            base.OnSceneChanged(request);

            // Re-fetches the avatar for the new scene and starts candidate tracking from empty,
            // with no remembered last focus.
            EnsureAvatar();
            ClearCandidates();
            _lastFocus = null;
        }

        public override void OnShotChanged(SceneCamera newShot)
        {
            base.OnShotChanged(newShot);

            // A new camera shot empties the candidate list, so the next Update rebuilds it from
            // scratch.
            if (_enabled)
            {
                ClearCandidates();
                _lastFocus = null;
            }
        }

        /// <summary>
        /// Fills in whichever of the avatar and its picking origin object is missing, logging when
        /// either cannot be found.
        /// </summary>
        private void EnsureAvatar(bool forceRefresh = false)
        {
            if (_avatar == null)
            {
                _avatar = Parent.Application.SceneManager.GetAvatarCharacter();
                if (_avatar == null)
                    Debug.Log("Unable to set Avatar for ControllerPicking!");
            }

            if (_avatar != null && _avatarFocusGo == null)
            {
                // The tagged object supplies the position and rotation that Update uses as the
                // picking origin.
                _avatarFocusGo = _avatar.GetFirstObjectWithTag("ControllerPickingOrigin");
                if (_avatarFocusGo == null)
                    Debug.LogWarning("Unable to find 'ControllerPickingOrigin' of Avatar!  Controller Picking wont be possible in this Scene!");
            }
        }

        private void OnSecondaryVectorChanged(Vector2 vector)
        {
            // Only stick deflections with magnitude over 0.8 move focus, so small deflections are
            // ignored.
            if (vector.magnitude > 0.8f)
                FocusDirection(vector);
        }

        public override void Update()
        {
            base.Update();

            if (!_enabled || _avatarFocusGo == null)
                return;

            _avatarPos = _avatarFocusGo.transform.position;
            // The origin's local up axis is taken as facing; its X and Z form the 2D direction, so
            // a facing of (0.6, 0.2, 0.8) gives (0.6, 0.8) after normalizing.
            _avatarDir = _avatarFocusGo.transform.rotation * new Vector3(0f, 1f, 0f);
            _avatarDir2D.x = _avatarDir.x;
            _avatarDir2D.y = _avatarDir.z;
            _avatarDir2D.Normalize();

            // Focus is recalculated only when the candidate set changed, or when there are no
            // candidates but a mouse-over item is still set.
            bool update = UpdateCandidates();
            if (update)
            {
                UpdateFocusItem();
            }
        }

        private bool UpdateCandidates()
        {
            bool update = false;

            HotspotView hsView = Parent.Application.InGameViewManager.HotspotView;
            
            _tempLogicSceneObjects.Clear();

            LogicSceneObjectBase item;
            
            // With the hotspot view active, candidates are exactly the pickable hotspots
            // regardless of distance; otherwise the range test decides.
            if (Parent.Application.InGameViewManager.HotspotView.IsActive)
            {
                // Add new candidates
                _tempLogicSceneObjects.AddRange(hsView.Hotspots);
                foreach (LogicSceneObjectBase it in _tempLogicSceneObjects)
                {
                    item = it;
                    if (_candidates.Contains(item))
                        continue;

                    if (!IsPickableSceneAsset(item.Asset, Parent.Context.HandItem))
                        continue;

                    AddCandidate(item);
                    update = true;
                }

                // Remove outdated candidates
                _tempLogicSceneObjects.Clear();
                // Candidates are copied first because RemoveCandidate changes the set being
                // iterated.
                _tempLogicSceneObjects.AddRange(_candidates);
                foreach (LogicSceneObjectBase it in _tempLogicSceneObjects)
                {
                    item = it;
                    if (hsView.Hotspots.Contains(item) && IsPickableSceneAsset(item.Asset, Parent.Context.HandItem))
                        continue;

                    RemoveCandidate(item);
                    update = true;
                }
            }
            else
            {
                // GetInteractableItems refills the scratch list; AddCandidate and RemoveCandidate
                // leave that list untouched while it is iterated.
                foreach (LogicSceneObjectBase it in GetInteractableItems())
                {
                    item = it;
                    bool inRange = IsItemInRange(item);

                    if (inRange && !_candidates.Contains(item))
                    {
                        AddCandidate(item);
                        update = true;
                    }
                    else if (!inRange && _candidates.Contains(item))
                    {
                        RemoveCandidate(item);
                        update = true;
                    }
                }
            }

            // Forcing an update here lets UpdateFocusItem find no candidate and call
            // FocusItem(null), which clears the lingering MouseOverItem.
            if (!update && _candidates.Count < 1 && Parent.Context.MouseOverItem != null)
            {
                update = true;
            }
            
            return update;
        }

        private List<LogicSceneObjectBase> GetInteractableItems()
        {
            _tempLogicSceneObjects.Clear();
            _tempLogicSceneObjects.AddRange(Parent.Application.SceneManager.GetInteractableObjects());

            // Walks backwards so RemoveAt does not shift the indices still to be visited.
            for (int i = _tempLogicSceneObjects.Count() - 1; i >= 0; i--)
            {
                LogicSceneObjectBase it = _tempLogicSceneObjects.ElementAt(i);
                if (!IsPickableSceneAsset(it.Asset, Parent.Context.HandItem))
                    _tempLogicSceneObjects.RemoveAt(i);
            }

            return _tempLogicSceneObjects;
        }

        private bool IsItemInRange(LogicSceneObjectBase item)
        {
            // When time runs faster than normal, every item counts as in range.
            if (Time.timeScale > 1f)
                return true;
            
            if (item.Asset == null || item.Identifier == null)
                return false;

            string thingId = item.Asset.Id;

            Vector3 itemPos = item.GetFocusPosition();
            // Identifier values of zero or less fall back to the default range and angle.
            float range = item.Identifier.PickingRange > 0f ? item.Identifier.PickingRange : _focusRange;

            float r = (itemPos - _avatarPos).magnitude;
            if (r > range)
                return false;

            float ignoreAngleDist = _ignoreAngleDist;
            if (r <= ignoreAngleDist)
                return true;

            _itemDir2D.x = itemPos.x - _avatarPos.x;
            _itemDir2D.y = itemPos.z - _avatarPos.z;
            _itemDir2D.Normalize();

            float angle = item.Identifier.PickingAngle > 0f ? item.Identifier.PickingAngle : _focusAngle;
            float angle2 = Vector2.Angle(_itemDir2D, _avatarDir2D);
            // The allowed angle grows linearly from the base angle at the origin to twice it at
            // the range edge: with defaults, an item 1.25 away passes up to 90 degrees, and one at
            // 2.5 up to 120.
            if (angle2 > Mathf.Lerp(angle, angle*2f, r / range))
                return false;

            return true;
        }

        private void AddCandidate(LogicSceneObjectBase item)
        {
            _view.AddItem(item);
            _candidates.Add(item);
        }

        /// <summary>
        /// Unfocusing in the view leaves _focusItem set; UpdateFocusItem then sees it is no longer
        /// a candidate and picks another.
        /// </summary>
        private void RemoveCandidate(LogicSceneObjectBase item)
        {
            if (_focusItem == item)
                _view.UnfocusItem(item);

            _view.RemoveItem(item);
            _candidates.Remove(item);
        }

        /// <summary>
        /// Passes setAvatarFocus as false, so the view and MouseOverItem are cleared while the
        /// avatar keeps its focus.
        /// </summary>
        private void ClearCandidates()
        {
            foreach (LogicSceneObjectBase item in _candidates)
            {
                if (_focusItem == item)
                {
                    _view.UnfocusItem(item);
                    _focusItem = null;
                }

                _view.RemoveItem(item);
            }

            _candidates.Clear();
            FocusItem(null, false);
        }

        /// <summary>
        /// Keeps the current focus while it remains a candidate, then prefers the last focused
        /// item, and only then falls back to the nearest candidate.
        /// </summary>
        private void UpdateFocusItem()
        {
            if (_focusItem != null && _candidates.Contains(_focusItem))
                return;

            if (_lastFocus != null && _candidates.Contains(_lastFocus))
            {
                FocusItem(_lastFocus);
                return;
            }

            LogicSceneObjectBase closestItem = null;
            // Starting at infinity lets any candidate win the first comparison; with no candidates
            // closestItem stays null and focus is cleared.
            float closestDistance = float.PositiveInfinity;

            foreach (LogicSceneObjectBase item in _candidates)
            {
                float r = GetItemDistance(item);
                if (r < closestDistance)
                {
                    closestDistance = r;
                    closestItem = item;
                }
            }

            FocusItem(closestItem);
        }

        private void FocusDirection(Vector2 v)
        {
            // Directional moves need a current focus and at least one other candidate; the view
            // decides which item lies in direction v.
            if (_focusItem != null && _candidates.Count > 1)
            {
                LogicSceneObjectBase item = _view.GetItem(_focusItem, v);
                if (item != null)
                    FocusItem(item);
            }
        }

        private void FocusNextItem()
        {
            if (_focusItem != null && _candidates.Count > 1)
            {
                // Passing true asks the view for the neighbour after the focused item, and false
                // for the one before.
                LogicSceneObjectBase item = _view.GetAdjacentItem(_focusItem, true);
                if (item != null)
                    FocusItem(item);
            }
        }

        private void FocusPreviousItem()
        {
            if (_focusItem != null && _candidates.Count > 1)
            {
                LogicSceneObjectBase item = _view.GetAdjacentItem(_focusItem, false);
                if (item != null)
                    FocusItem(item);
            }
        }

        /// <summary>
        /// Unfocuses any previous item, then mirrors the new one into the view, the context's
        /// MouseOverItem (null if the asset is not an ItemAsset) and, unless setAvatarFocus is
        /// false, the avatar's focus without turning.
        /// </summary>
        private void FocusItem(LogicSceneObjectBase item, bool setAvatarFocus = true)
        {
            if (_focusItem != null)
                _view.UnfocusItem(_focusItem);

            _focusItem = item;

            if (item != null)
                _lastFocus = item;

            if (item != null)
            {
                _view.FocusItem(item);

                if (Parent.Context != null)
                    Parent.Context.MouseOverItem = item.Asset as ItemAsset;

                if (_avatar != null && setAvatarFocus)
                    _avatar.Focus(item, turn: false);
            }
            else
            {
                if (Parent.Context != null)
                    Parent.Context.MouseOverItem = null;

                if (_avatar != null && setAvatarFocus)
                    _avatar.Unfocus();
            }
        }

        /// <summary>
        /// Straight 3D distance from the picking origin, ignoring facing, used only to pick the
        /// nearest candidate.
        /// </summary>
        private float GetItemDistance(LogicSceneObjectBase item)
        {
            Vector3 pos = item.GetFocusPosition();
            float r = (pos - _avatarPos).magnitude;

            return r;
        }
    }
}
