/*
 * Lets a debugger browse the scene's animation providers one at a time and trigger their
 * animations. The provider list comes from a scene scan at construction and after each scene
 * change; OnSceneChange empties it and clears the selection first. Arrow keys, joystick buttons
 * and the on-screen arrow buttons all step through the list with wrap-around. PrintContent shows
 * the selected provider's name, an enable/disable toggle when it carries a SceneObjectIdentifier,
 * and one button per animation.
 */
using GalsaNia.UnityPlugins.Game.Behaviours;
using UnityEngine;
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.SceneChange;


namespace GalsaNia.UnityPlugins.Game.DebugView
{
    public class SimpleAnimationDebugMode : DebugMode
    {
        public override string Name
        {
           get{ return "Simple Animation";	}
        }

        public override string Description
        {
            get { return "[A] Previous Item\n[B] Next Item"; }
        }

        #region Member

        /// <summary>
        /// Rebuilt by UpdateProviders; _currentProvider is either null or one of these entries.
        /// </summary>
        private List<AbstractAnimationProvider> _providers = new List<AbstractAnimationProvider>();
        private AbstractAnimationProvider _currentProvider = null;
        
        #endregion

        public SimpleAnimationDebugMode(DebugView view)
			: base(view)
        {
            UpdateProviders();
        }

	    public override void OnSceneChange(SceneChangeRequest request)
	    {
		    _providers.Clear();
		    _currentProvider = null;
	    }

	    public override void OnSceneChanged(SceneChangeRequest request)
	    {
		    base.OnSceneChanged(request);
            UpdateProviders();
        }

        private void UpdateProviders()
        {
            _providers.Clear();
            
            foreach (Object obj in GameObject.FindObjectsOfType(typeof(AbstractAnimationProvider)))
            {
                AbstractAnimationProvider provider = obj as AbstractAnimationProvider;
                // Auto-animation controllers are skipped here; they still derive from
                // AbstractAnimationProvider, so without this check the scan would list them.
                if (provider is AbstractAutoAnimationController)
                    continue;
                _providers.Add(provider);

            }

            // Selection resets to the first provider found; with none found, _currentProvider
            // keeps its value, which after OnSceneChange is null.
            if (_providers.Count > 0)
                _currentProvider = _providers[0];
        }

	    public override void Update()
        {
            // Joystick button 1 steps forward and button 0 steps back.
            if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.JoystickButton1))
                Next();

            if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.JoystickButton0))
                Previous();
        }


        public override void PrintContent()
        {
            // Nothing is drawn without a selection, e.g. between OnSceneChange and OnSceneChanged
            // or when the scene has no providers.
            if (_currentProvider == null) return;
            GUILayout.BeginVertical(GetBackgroundStyle());

            GUILayout.BeginHorizontal(GUILayout.Width(View.menuWidth));
            if (GUILayout.Button("<", GUILayout.Width(25)))
                Previous();

            if (GUILayout.Button(">", GUILayout.Width(25)))
                Next();

            GUILayout.Label(_currentProvider.name, CreateFontStyle(16, FontStyle.Bold, FontColor.Yellow, TextAnchor.MiddleLeft));

            GUILayout.EndHorizontal();

            SceneObjectIdentifier identi = _currentProvider.GetComponent<SceneObjectIdentifier>();

            if (identi != null)
            {
                if (identi.IsEnabled)
                {
                    if (GUILayout.Button("DISABLE ASSET"))
                        identi.DisableAsset(false);
                }
                else
                {
                    if (GUILayout.Button("ENABLE ASSET"))
                        identi.EnableAsset();
                }
            }


            foreach(string animationName in _currentProvider.GetAnimations())
            {
                if (GUILayout.Button(animationName))
                    PlayAnimation(animationName);

            }

            GUILayout.EndVertical();
        }

        private void PlayAnimation(string name)
        {
            _currentProvider.PlayAnimation(name,true);
        }


        private void Next()
        {
            if (_providers.Count == 0)
                return;

            // IndexOf returns -1 when nothing is selected, so Next then picks index 0. With 3
            // providers, stepping on from index 2 gives 3, which wraps to 0.
            int index = _providers.IndexOf(_currentProvider);
            index++;
            if (index >= _providers.Count)
                index = 0;

            _currentProvider = _providers[index];
        }

        private void Previous()
        {
            if (_providers.Count == 0)
                return;

            // From index 0 the index becomes -1, and with no selection -1 becomes -2; both wrap to
            // the last entry, e.g. 2 of 3.
            int index = _providers.IndexOf(_currentProvider);
            index--;
            if (index <0 )
                index = _providers.Count -1;

            _currentProvider = _providers[index];
        }
        
    }

}
