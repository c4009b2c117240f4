/*
 * Application component that shows animated busy indicators at the bottom-left of the GUI safe
 * frame: a scroll for saving, gears for loading and a cloud for syncing. Show and Hide add and
 * remove Cause bits in _causes and show or hide the matching indicator, and UpdateScrollPosition
 * stacks the visible ones. OnUpdate times saving separately, keeping the scroll up for at least
 * MIN_VISIBLE_TIME and until Saving is cleared. Subclasses can add content through the Init hooks.
 */
using System;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using static GalsaNia.UnityPlugins.Game.GUI.Utilities;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game.Notification;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

using GalsaNia.UnityPlugins.Game.View;
using GalsaNia.UnityPlugins.Game.Util;

namespace GalsaNia.UnityPlugins.Game.View
{
    [GalsaNia.UnityPlugins.Game.ApplicationComponents.RequireApplicationComponent(typeof(GalsaNia.UnityPlugins.Game.ApplicationComponents.GuiSystem))]
	public class BusyView : AbstractApplicationComponent
	{
		/// how long a scroll representing a saving action should be shown, regardless of the speed of the saving action
		private const float MIN_VISIBLE_TIME = 3f;

        /// <summary>
        /// These are flags, so several causes can be active together. LoadingChapter, LoadingScene,
        /// LoadingStorage and Installing all drive the gears.
        /// </summary>
        [System.Flags]
        public enum Cause
        {
            None = 0,

            LoadingChapter = 1,
            LoadingScene = 2,
            Syncing = 4,
            Saving = 16,
            
            LoadingStorage = 32,

            // We are also busy installing game files.
            Installing = 64
        }

		private Cause _causes = Cause.None;
		
		/// Time out counter for saving due to the 3 second rule
		private float _time = -1f;

		private SpriteAnimation _scroll = null;
        private SpriteAnimation _gears = null;
        private SpriteAnimation _syncingIndicator = null;
		
		public BusyView(AbstractGameApplication application) : base(application)
		{
		}

		/// <summary>
		/// All three indicators are created hidden before base.Init runs.
		/// </summary>
		public override void Init()
		{
			InitScroll();
            InitGears();
            InitSyncingIndicator();

			base.Init();
		}

		private void InitScroll()
		{
			_scroll = Application.GuiElementFactory.Create<SpriteAnimation>("BusyView/Scroll", Application.GuiSystem.SafeFrame);
			_scroll.ImageAtlas = Application.ResourceManager.GetImageAtlas("BusyView/scroll");
			_scroll.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Busy);
            _scroll.Width = 64;
            _scroll.Height = 64;
			_scroll.FramesPerSecond = 2;
			_scroll.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f, true, true));
			_scroll.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f, true, true));
			_scroll.Visible = false;
			_scroll.Pickable = false;
			_scroll.Substantial = false;
			Align.BottomLeft(_scroll);
			
			InitSaving(_scroll);
		}
		
		protected virtual void InitSaving(Drawable parent)
		{}

        private void InitGears()
        {
            _gears = Application.GuiElementFactory.Create<SpriteAnimation>("BusyView/Gears", Application.GuiSystem.SafeFrame);
            _gears.ImageAtlas = Application.ResourceManager.GetImageAtlas("BusyView/gears");
            _gears.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Busy);
            _gears.Width = 64;
            _gears.Height = 64;
            _gears.FramesPerSecond = 2;
            _gears.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f, true, true));
            _gears.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f, true, true));
            _gears.Visible = false;
            _gears.Pickable = false;
            _gears.Substantial = false;
            Align.BottomLeft(_gears);

            InitLoading(_gears);
        }

        protected virtual void InitLoading(Drawable parent)
        { }


        private void InitSyncingIndicator()
        {
            _syncingIndicator = Application.GuiElementFactory.Create<SpriteAnimation>("BusyView/Cloud", Application.GuiSystem.SafeFrame);
            _syncingIndicator.ImageAtlas = Application.ResourceManager.GetImageAtlas("BusyView/cloud");
            _syncingIndicator.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Busy);
            _syncingIndicator.Width = 64;
            _syncingIndicator.Height = 64;
            _syncingIndicator.FramesPerSecond = 2;
            _syncingIndicator.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f, true, true));
            _syncingIndicator.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f, true, true));
            _syncingIndicator.Visible = false;
            _syncingIndicator.Pickable = false;
            _syncingIndicator.Substantial = false;
            Align.BottomLeft(_syncingIndicator);

            InitSyncing(_syncingIndicator);
        }

        protected virtual void InitSyncing(Drawable parent)
        { }

		/// <summary>
		/// _time is -1 while no saving display is being timed, and then nothing here runs,
		/// base.OnUpdate included. Example: a save cleared after 1 second hides the scroll once the
		/// 3 seconds elapse, while one cleared after 5 seconds hides it on the first update after
		/// Hide(Saving).
		/// </summary>
		public override void OnUpdate()
		{
			if (_time == -1f)
				return;
			
			if (_time > 0f)
				_time -= Application.GuiSystem.DeltaTime;
			else if(!_IsSet(Cause.Saving))
			{
				_scroll.Hide();
                _time = -1f;
			}
			
			base.OnUpdate();
		}
		
		private void _Set(Cause cause)
		{
			_causes |= cause;
		}
		
		private void _Unset(Cause cause)
		{
			_causes = _causes & ~cause;
		}
		
		/// <summary>
		/// True only when every bit of cause is set, so a combined cause needs all its parts, and
		/// None always counts as set.
		/// </summary>
		protected bool _IsSet(Cause cause)
		{
			return (_causes & cause) == cause;
		}

		public virtual void Show(Cause cause)
		{
            UnityEngine.Debug.Log("Show: " + cause);
			// A repeated Show for an already active cause does nothing.
			if (_IsSet(cause))
				return;
			
			_Set(cause);
			
			// Saving and Syncing have their own indicators. Every other cause goes to the loading
			// check, which calls ShowLoading unless all the other loading causes are already set.
			// Example: showing LoadingScene while only LoadingChapter is set still calls
			// ShowLoading.
			if (cause == Cause.Saving)
				ShowSaving(cause);
            else if (cause == Cause.Syncing)
                ShowSyncing(cause);
			else if (!_IsSet(~cause & (Cause.LoadingChapter | Cause.LoadingScene | Cause.LoadingStorage | Cause.Installing)))
				ShowLoading(cause);
		}

		public virtual void Hide(Cause cause)
		{
            UnityEngine.Debug.Log("Hide: " + cause);
			// A Hide for a cause that is not fully set is ignored.
			if (!_IsSet(cause))
				return;
			
			_Unset(cause);

         if (cause == Cause.Syncing)
             HideSyncing(cause);
         
		 // Any accepted Hide, including Saving and Syncing, hides the gears once no loading cause
		 // remains. Only OnUpdate hides the scroll.
		 if (!_IsSet(Cause.LoadingChapter) && !_IsSet(Cause.LoadingScene) && !_IsSet(Cause.LoadingStorage) && !_IsSet(Cause.Installing))
             HideLoading(cause);
		}
		
		protected virtual void ShowSaving(Cause cause)
		{
			// Each time Saving is shown, the timer restarts, so the scroll stays up for a full
			// MIN_VISIBLE_TIME from this call.
			_time = MIN_VISIBLE_TIME;
			_scroll.Show();
			_scroll.CurrentFrame = 0;
            UpdateScrollPosition();
		}

        protected virtual void ShowLoading(Cause cause)
        {
            _gears.Show();
            UpdateScrollPosition();
        }

        protected virtual void ShowSyncing(Cause cause)
        {
            _syncingIndicator.Show();
            UpdateScrollPosition();
        }

        /// <summary>
        /// Stacks the visible indicators starting from the gears, with each one offset by the
        /// previous indicator's height plus 4. Example: with all three Visible at height 64, the
        /// cloud gets Y -68 and the scroll Y -136. With only the scroll visible, it gets Y 0.
        /// </summary>
        protected void UpdateScrollPosition()
        {
            int offset = _gears.Visible ? -(_gears.Height + 4) : 0;
            if (_syncingIndicator.Visible)
            {
                _syncingIndicator.Y = offset;
                offset -= (_syncingIndicator.Height + 4);
            }
            if(_scroll.Visible)
                _scroll.Y = offset;
        }
		
		/// <summary>
		/// Logs the cause, the remaining causes and the stack trace before hiding the gears.
		/// </summary>
		protected virtual void HideLoading(Cause cause)
		{
            UnityEngine.Debug.Log("[BV] HideLoading: " + cause);
            UnityEngine.Debug.Log("[BV] Causes: " + _causes);
            UnityEngine.Debug.Log(StackTraceUtility.ExtractStackTrace());
            _gears.Hide();
        }

        protected virtual void HideSyncing(Cause cause)
        {
            _syncingIndicator.Hide();
        }

        public virtual void SetTargetedChapter(string chapter)
        { }
	}
}
