/*
 * Interactive preview for characters and lighting. Start collects this object's children as
 * selectable characters and, when lightSetup is set, its children as selectable light groups.
 * OnGUI draws buttons that deactivate the rest and activate one character or light group, plus a
 * background toggle, animation buttons for the chosen character and a speed slider. Update rotates
 * and raises the whole object while the right mouse button is held, scales it with the mouse wheel
 * and hides the GUI on Space. Awake switches off the application's GUI camera, waiting for
 * application init if it hasn't finished.
 */
using System.Collections.Generic;
using GalsaNia.Game.Core.Game;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	public class CharacterPreviewBehaviour : MonoBehaviour
	{
		/// <summary>
		/// Each child of this object is a light group; the first child of the active group is what
		/// the background toggle shows or hides.
		/// </summary>
		public GameObject lightSetup;
		private List<GameObject> lightGroups;
		private List<GameObject> children;

		private Vector3 initialMousePosition;
		private Vector3 initialPosition;
		private float initialRotation;

		/// <summary>
		/// True from the right-button press until its release; while it is set, Update rotates and
		/// moves the object relative to values captured at the press.
		/// </summary>
		private bool mouseDown = false;

		GameObject currentChild;
		AnimationState currentState;

		GameObject currentLightgroup;

		private bool backgroundOn = true;

		private float scale = 1;

		private bool drawGUI = true;

		private void Awake()
		{
			if (AbstractGameApplication.Instance == null)
				AbstractGameApplication.AppInitComplete += OnAppInitComplete;
			else
				AbstractGameApplication.Instance.GuiSystem.GuiCamera.enabled = false;
		}

		private void OnAppInitComplete()
		{
			AbstractGameApplication.Instance.GuiSystem.GuiCamera.enabled = false;
		}
		// Use this for initialization
		void Start()
		{
			children = new List<GameObject>();
			int childCount = transform.childCount;
			for (int i = 0; i < childCount; ++i)
			{
				GameObject child = transform.GetChild(i).gameObject;
				this.children.Add(child);

				if (child.activeInHierarchy)
					currentLightgroup = child;
			}
			// Without lightSetup, lightGroups stays null and OnGUI draws no light buttons.
			if (lightSetup != null)
			{
				lightGroups = new List<GameObject>();
				childCount = lightSetup.transform.childCount;
				for (int i = 0; i < childCount; ++i)
				{
					GameObject child = lightSetup.transform.GetChild(i).gameObject;
					this.lightGroups.Add(child);

					if (child.activeInHierarchy)
						currentLightgroup = child;
				}
			}
		}

		// Update is called once per frame
		void Update()
		{
			if (Input.GetMouseButtonDown(1))
			{
				mouseDown = true;
				initialMousePosition = Input.mousePosition;
				initialPosition = transform.position;
				initialRotation = transform.eulerAngles.y;
			}

			// A wheel step with axis value 1 adds 0.1 to the uniform scale, which is applied to
			// all three axes every frame.
			scale += Input.GetAxis("MouseWheel")/10;
			transform.localScale = new Vector3(scale, scale, scale);

			if (Input.GetMouseButtonUp(1))
			{
				mouseDown = false;
			}

			if (Input.GetKeyDown(KeyCode.Space))
			{
				drawGUI = !drawGUI;
			}

			if (mouseDown)
			{
				Vector3 deltaMouse = Input.mousePosition - initialMousePosition;
				// Yaw is the angle at the press minus the horizontal drag in pixels, so dragging
				// 90 pixels right turns 90 degrees; a vertical drag over the full screen height
				// raises the object by one unit.
				transform.eulerAngles = new Vector3(0, initialRotation - deltaMouse.x, 0);
				transform.position = initialPosition + new Vector3(0, deltaMouse.y/Screen.height, 0);
			}
		}
		void OnGUI()
		{
			if (!drawGUI)
				return;

			GUILayoutOption[] options = new GUILayoutOption[0];
			GUILayout.BeginVertical(options);
			GUILayout.Label("Leertaste zum ein- und ausblenden der GUI.");

			GUILayout.Label("Licht:");
			if (lightGroups != null)
			{
				foreach (GameObject child in lightGroups)
				{
					if (GUILayout.Button(child.name, options))
					{
						DeactivateAllLightSetups();
						child.SetActive(true);
						currentLightgroup = child;
					}
				}
			}

		    backgroundOn = GUILayout.Toggle(backgroundOn, "Hintergrund Anzeigen");

            // The active light group needs at least one child, which acts as the background.
            if(currentLightgroup)
		        currentLightgroup.transform.GetChild(0).gameObject.SetActive(backgroundOn);

			GUILayout.Label("Rechte Maustaste gedrückt halten\nzum Rotieren und Verschieben des Characters.");
			foreach (GameObject child in children)
			{
				if (GUILayout.Button(child.name, options))
				{
					DeactivateAllChildren();
					child.SetActive(true);
					currentChild = child;
				}
			}

			if(currentChild != null)
			{
				GUILayout.Label("Animationen:");
				if(currentChild.animation != null)
				{
					foreach(AnimationState animation in currentChild.animation)
					{
						if(GUILayout.Button(animation.clip.name, options))
						{
							// Loops from the start at normal speed; PlayMode.StopAll stops the
							// character's other animations.
							animation.wrapMode = WrapMode.Loop;
							animation.time = 0;
							animation.speed = 1;
							currentChild.animation.clip = animation.clip;
							currentChild.animation.Play(animation.clip.name, PlayMode.StopAll);
							currentState = animation;
						}
					}
				}
			}
			if(currentState)
			{
				GUILayout.Label("Animationssteuerung:");
				GUILayout.Label("Geschwindigkeit:");
				// The slider's range of 0 to 2 is written straight into the selected state's
				// speed.
				currentState.speed = GUILayout.HorizontalSlider(currentState.speed, 0, 2, options);
			}
			GUILayout.EndVertical();
		}

		private void DeactivateAllChildren()
		{
			foreach (GameObject child in children)
			{
				child.SetActive(false);
			}
		}

		private void DeactivateAllLightSetups()
		{
			foreach (GameObject child in lightGroups)
			{
				child.SetActive(false);
			}
		}
	}
}
