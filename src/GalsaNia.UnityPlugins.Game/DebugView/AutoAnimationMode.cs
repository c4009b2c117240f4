/*
 * A debug mode that lists the scene's auto-animation controllers that have a merged config, and
 * lets the user cycle through them with arrow keys, joystick buttons or on-screen buttons. For the
 * current controller it draws toggles for its scene asset, facial and focus components. It also
 * draws one button per state, which switches to that state, and one per animation, which plays it.
 * The list is cleared when a scene change begins and rebuilt once the change has completed.
 */
using System;
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.AnimationItems;
using GalsaNia.UnityPlugins.Game.Behaviours.Character;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.SceneChange;
using UnityEngine;
using System.Linq;

namespace GalsaNia.UnityPlugins.Game.DebugView {
public class AutoAnimationMode : DebugMode {
	public override string Name {
		get { return "Auto Animation"; }
	}
	
	public override string Description {
		get {
			return "[A] Previous Char\n" +
				"[B] Next Char";
		}
	}

	#region Member Variables
	/// <summary>
	/// Toggled by the SHOW IDs button; when set, animation labels append db_id.
	/// </summary>
	private bool _showIds = false;

	/// <summary>
	/// Holds the controllers found by the last UpdateControllers and is null between a scene change
	/// and the rebuild, which Next and Previous check for.
	/// </summary>
	private AbstractAutoAnimationController[] _controllers;
	private AbstractAutoAnimationController _currentController;
	#endregion

	#region Ctor
	public AutoAnimationMode(DebugView view) : base(view) {
		UpdateControllers();
	}
	#endregion

	#region Methods
	public override void OnSceneChange (SceneChangeRequest request) {
		// PrintContent returns early while _currentController is null.
		_controllers = null;
		_currentController = null;
	}
	
	public override void OnSceneChanged (SceneChangeRequest request) {
		base.OnSceneChanged(request);
		UpdateControllers();
	}

	/// <summary>
	/// Scans every loaded AbstractAutoAnimationController, keeps those with a MergedConfig, and
	/// selects the first, or none if the list is empty.
	/// </summary>
	public void UpdateControllers() {
		_currentController = null;

		List<AbstractAutoAnimationController> controllers = new List<AbstractAutoAnimationController>();
		AbstractAutoAnimationController controller;
		foreach (UnityEngine.Object obj in UnityEngine.Object.FindObjectsOfType(typeof(AbstractAutoAnimationController))) {
			controller = (AbstractAutoAnimationController)obj;

			if (controller.MergedConfig != null) controllers.Add(controller);
		}

		_controllers = controllers.ToArray();
		if (_controllers.Length > 0) _currentController = _controllers[0];
	}

	public override void Update() {
		// Either key of a pair triggers the same step, and both steps can fire in one frame.
		if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.JoystickButton1)) Next();
		if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.JoystickButton0)) Previous();
	}

	public override void PrintContent() {
		if (_currentController == null) return;
		
		GUILayout.BeginVertical(GetBackgroundStyle());
			GUILayout.BeginHorizontal(GUILayout.Width(View.menuWidth));
				if (GUILayout.Button("<", GUILayout.Width(25))) Previous();
				if (GUILayout.Button(">", GUILayout.Width(25))) Next();
				
				GUILayout.Label(_currentController.name, CreateFontStyle(16, FontStyle.Bold, FontColor.Yellow, TextAnchor.MiddleLeft));
				if (!_currentController.enabled) GUILayout.Label("CONTOLLER IS DISABLED", CreateFontStyle(14, FontStyle.Bold, FontColor.Red, TextAnchor.MiddleCenter));
			GUILayout.EndHorizontal();

			GUILayout.BeginVertical();
				if (GUILayout.Button("SHOW IDs")) _showIds = !_showIds;

				// Each toggle shows only the action opposite to the component's current state, and
				// only when that component is on the controller.
				SceneObjectIdentifier id = _currentController.GetComponent<SceneObjectIdentifier>();
				if (id != null) {
					if (id.IsEnabled) {
						if (GUILayout.Button("DISABLE ASSET")) id.DisableAsset();
					} else {
						if (GUILayout.Button("ENABLE ASSET")) id.EnableAsset();
					}
				}
				
				FacialController fc = _currentController.gameObject.GetComponent<FacialController>();
				if (fc != null) {
					if (fc.enabled) {
						if (GUILayout.Button("DISABLE FACIAL")) fc.enabled = false;
					} else {
						if (GUILayout.Button("ENABLE FACIAL")) fc.enabled = true;
					}
				}

				FocusController focus = _currentController.gameObject.GetComponent<FocusController>();
				if (focus != null) {
					if (focus.enabled) {
						if (GUILayout.Button("DISABLE FOCUS")) focus.enabled = false;
					} else {
						if (GUILayout.Button("ENABLE FOCUS")) focus.enabled = true;
					}
				}
				
				foreach (AutoAnimationState state in _currentController.MergedConfig.States) {
					DrawState(state, _currentController);
					GUILayout.Label(" ", CreateFontStyle(4));
				}
			GUILayout.EndVertical();
		GUILayout.EndVertical();
	}
	
	private void DrawState(AutoAnimationState state, AbstractAutoAnimationController controller) {
		GUILayout.BeginVertical();
			// The state name is green when it is the controller's CurrentState; clicking it calls
			// SetVisualState with that name.
			if (GUILayout.Button(state.name, CreateFontStyle(14, FontStyle.Bold, controller.CurrentState == state ? FontColor.Green : FontColor.Normal, TextAnchor.MiddleLeft))) {
				controller.SetVisualState(state.name, false, null);
			}

			DrawAnimations<AutoAnimationItem>("[S]\t", state.Specials, controller);
			DrawAnimations<AutoAnimationIdleItem>("[I]\t", state.Idles, controller);
			DrawAnimations<AutoAnimationTransitionItem>("[T]\t", state.Transitions, controller);
		GUILayout.EndVertical();
	}

	/// <summary>
	/// Draws one button per item, prefixed with type and green for the CurrentAnimation, then a
	/// small spacer; an empty list draws nothing, not even the spacer.
	/// </summary>
	private void DrawAnimations<T>(string type, List<T> animations, AbstractAutoAnimationController controller) where T: AutoAnimationItem {
		if (animations.Count == 0) return;
		
		AutoAnimationItem item;
		foreach (T anim in animations) {
			item = (AutoAnimationItem)anim;
			if (GUILayout.Button(PrintAnimation(type, item), CreateFontStyle(12, FontStyle.Normal, controller.CurrentAnimation == item ? FontColor.Green : FontColor.Normal, TextAnchor.MiddleLeft))) {
				PlayAnimation(item.name, controller);
			}
		}

		GUILayout.Label("", CreateFontStyle(2));
	}
	
	/// <summary>
	/// Builds type plus Name, e.g. "[I]\t" and Wave give "[I]\tWave", with " (id)" appended when
	/// IDs are shown.
	/// </summary>
	private string PrintAnimation(string type, AutoAnimationItem i) {
		string text = type;

		// Name
		text += i.Name;
		
		// Id
		if (_showIds) {
			object tmp = text;
			text = tmp + " (" + i.db_id + ")";
		}
		
		// Ret
		return text;
	}
	
	private void PlayAnimation(string animName, AbstractAutoAnimationController controller) {
		controller.PlayAnimation(animName);
	}

	private void Next() {
		if (_controllers == null || _controllers.Length == 0) return;
		// IndexOf gives -1 when the current controller is not in the array, and incrementing that
		// yields 0, the first entry.
		int index = Array.IndexOf(_controllers, _currentController);

		index++;
		// Wraps past the end to 0, e.g. with 3 controllers index 3 becomes 0.
		if (!(index < _controllers.Length)) index = 0;

		_currentController = _controllers[index];
	}
	
	private void Previous() {
		if (_controllers == null || _controllers.Length == 0) return;
		int index = Array.IndexOf(_controllers, _currentController);

		index--;
		// Wraps before the start to the last entry; a -1 from IndexOf becomes -2 and also lands
		// here.
		if (index < 0) index = _controllers.Length - 1;

		_currentController = _controllers[index];
	}
	#endregion
}
}
