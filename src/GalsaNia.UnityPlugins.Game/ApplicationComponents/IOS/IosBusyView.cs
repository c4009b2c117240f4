/*
 * Extends the base busy view for iOS with a half-transparent background and one label each for
 * saving, loading and syncing. Each Init* override first lets the base build its parent drawable,
 * then adds a label one ZDepth step below it. It also hooks the parent's OnEffectDone so the label
 * hides once the parent's "hide" effect ends. The Show* overrides reveal the matching label, and
 * saving and syncing also reveal the background. Hide keeps the background up while a saving or
 * syncing cause is still set.
 */
using GalsaNia.Game.Core;
using GalsaNia.Game.Core.Util.EventArguments;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.View;
using UnityEngine;
namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.IOS
{
	[RequireApplicationComponent(typeof(GuiSystem))]
	public class IosBusyView : BusyView
	{
		public IosBusyView( AbstractGameApplication application ) : base( application ) { }
		public override void Init()
		{
			// The background is built before base.Init runs; Hide, ShowSaving and ShowSyncing all
			// dereference _background.
			InitBackground();
			base.Init();
		}
		GUI.GuiSprite _background = null;
		GUI.Label _saving = null;
		GUI.Label _loading = null;
		GUI.Label _syncing = null;
		private void InitBackground()
		{
			_background = Application.GuiElementFactory.CreatePropertyBound<GUI.GuiSprite>("LoadingScreenView/Background", Application.GuiSystem.Screen);
			_background.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Loading);
			// Black at half alpha; it stays hidden until a saving or syncing state shows it.
			_background.Color = new Color(0, 0, 0, 0.5f);
			_background.Substantial = false;
			_background.Pickable = true;
			_background.Clickable = true;
			_background.Hide(false);
		}
		protected override void InitSaving( GUI.Drawable parent )
		{
			base.InitSaving( parent );
			_saving = Application.GuiElementFactory.CreatePropertyBound<GUI.Label>("BusyView/Saving", parent);
			_saving.ZDepth = parent.ZDepth - 1;
			parent.OnEffectDone += (sender, args) =>
			{
				if (args.Value == "hide")
					_saving.Hide(false);
			};
		}
		protected override void InitLoading( GUI.Drawable parent )
		{
			base.InitLoading( parent );
			_loading = Application.GuiElementFactory.CreatePropertyBound<GUI.Label>("BusyView/Loading", parent);
			_loading.ZDepth = parent.ZDepth - 1;
			parent.OnEffectDone += (sender, args) =>
			{
				// This runs on every effect end of the parent, not only on "hide".
				UpdateScrollPosition();
				if (args.Value == "hide")
					_loading.Hide(false);
			};
		}
		protected override void InitSyncing(GUI.Drawable parent)
		{
			base.InitSyncing(parent);
			_syncing = Application.GuiElementFactory.CreatePropertyBound<GUI.Label>("BusyView/Syncing", parent);
			_syncing.ZDepth = parent.ZDepth - 1;
			_syncing.Text = "iCloud";
			parent.OnEffectDone += (sender, args) =>
			{
				UpdateScrollPosition();
				if (args.Value == "hide")
					_syncing.Hide(false);
			};
		}
		public override void Hide( Cause cause )
		{
			base.Hide( cause );
			// Loading never shows the background, so only the two causes that show it decide
			// whether it stays.
			if (!_IsSet(Cause.Saving) && !_IsSet(Cause.Syncing))
				_background.Hide(false);
		}
		protected override void ShowSaving( Cause cause )
		{
			base.ShowSaving( cause );
			_background.Show(false);
			_saving.Show(false);
		}
		protected override void ShowLoading( Cause cause )
		{
			base.ShowLoading( cause );
			_loading.Show(false);
		}
		protected override void ShowSyncing( Cause cause )
		{
			base.ShowSyncing( cause );
			_background.Show (false);
			_syncing.Show (false);
		}
		internal void SetProgress(int value)
		{
			// At 100 the percentage is replaced by the localized "busy_loading" text; any other
			// value, such as 42, becomes "42 %".
			if (value == 100)
			{
				_loading.Text = Application.ResourceManager.GetLocalizedString("busy_loading");
			}
			else
			{
				string BUSY_POST = " %";
				string per = value.ToString()+ BUSY_POST;
				_loading.Text = per;
			}
		}
	}
}
