/*
 * Debug view for browsing the scene hierarchy and toggling objects on and off. It keeps the root
 * objects of the scene and the children at the current path; PrintContent draws a row per object
 * with the object's own active flag and a colour summarising its whole subtree, and applies root
 * or path changes only after drawing. Scene change hooks empty both lists and rebuild them once
 * the new scene is loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.UnityPlugins.Game.SceneChange;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView {
  class GameObjectToggleDebugMode : DebugMode {
    private string path = "";
    private string oldPath = "";

    private List<ActivatableGameObject> GameObjectsAtPath = new List<ActivatableGameObject>();
    private List<ActivatableGameObject> RootGameObjects = new List<ActivatableGameObject>();
    private bool _updateRoots = false;

    public GameObjectToggleDebugMode(DebugView view) : base(view) { }

    public override string Name {
      get { return "GameObjectToggle"; }
    }

    public override string Description {
      get { return ""; }
    }

    public override void Update() { }

    private class ActivatableGameObjectComparer : IEqualityComparer<ActivatableGameObject> {
      /// <summary>
      /// Identity is the GameObject instance, so two wrappers of the same object count as equal
      /// when deduplicating roots.
      /// </summary>
      public bool Equals(ActivatableGameObject a1, ActivatableGameObject a2) {
        return a1.gameObject.GetInstanceID() == a2.gameObject.GetInstanceID();
      }

      public int GetHashCode(ActivatableGameObject a) {
        return a.gameObject.GetHashCode();
      }
    }

    private static ActivatableGameObjectComparer _comparer = new ActivatableGameObjectComparer();

    public void UpdateGameObjectsAtPath() {
      oldPath = path;

      GameObjectsAtPath.Clear();

      // Paths look like "/Root/Child", built by appending "/" and a name; an empty path means the
      // root list.
      if (path == "") {
        GameObjectsAtPath.AddRange(RootGameObjects);
      } else {
        foreach (Transform transform in GameObject.Find(path).transform) {
          GameObjectsAtPath.Add(new ActivatableGameObject(transform.gameObject));
        }
      }
    }

    private enum ActivationState {
      NoSubobjects,
      AllActive,
      SomeActive,
      AllInactive
    }

    /// <summary>
    /// Folds one child's flag into a running state: NoSubobjects plus true gives AllActive,
    /// AllActive plus false gives SomeActive, and SomeActive stays put.
    /// </summary>
    private static ActivationState Combine(ActivationState state, bool active) {
      if ((state == ActivationState.AllActive || state == ActivationState.NoSubobjects) && active)
        return ActivationState.AllActive;
      else if ((state == ActivationState.AllInactive || state == ActivationState.NoSubobjects) && !active)
        return ActivationState.AllInactive;
      else
        return ActivationState.SomeActive;
    }

    /// <summary>
    /// Merges two subtree states with NoSubobjects as the neutral value; any other mismatch, e.g.
    /// AllActive with AllInactive, gives SomeActive.
    /// </summary>
    private static ActivationState Combine(ActivationState state1, ActivationState state2) {
      if (state1 == state2) {
        return state1;
      }
      else if (state1 == ActivationState.NoSubobjects) {
        return state2;
      }
      else if (state2 == ActivationState.NoSubobjects) {
        return state1;
      }
      else {
        return ActivationState.SomeActive;
      }
    }

    private class ActivatableGameObject {
      public GameObject gameObject;
      public ActivationState subobjectsState;

      public ActivatableGameObject(GameObject gameObject) {
        this.gameObject = gameObject;

        // Computed once here, so the colour does not change after a toggle until the list is
        // rebuilt.
        subobjectsState = CheckActive(gameObject);
      }

      /// <summary>
      /// Each child's own flag and its entire subtree are folded in, so the state covers all
      /// descendants, not only direct children.
      /// </summary>
      private ActivationState CheckActive(GameObject go) {
        ActivationState state = ActivationState.NoSubobjects;

        foreach (Transform transform in go.transform) {
          state = Combine(state, transform.gameObject.activeSelf);
          state = Combine(state, CheckActive(transform.gameObject));
        }
        return state;
      }
    }

    public override void PrintContent() {
      GUILayout.BeginHorizontal();

      if (GUILayout.Button("root")) {
        _updateRoots = true;
        path = "";
      }
      else if (GUILayout.Button("back") && path.Length > 0) {
        // Drops the last segment: "/A/B" becomes "/A", and "/A" becomes the empty root path.
        path = path.Substring(0, path.LastIndexOf("/"));
      }

      GUILayout.EndHorizontal();

      GUILayout.Label(path);

      foreach (ActivatableGameObject go in GameObjectsAtPath) {
        PrintGameObjectToggle(go);
      }

      // Root and path updates run after the rows are drawn, so the lists are not changed while
      // being iterated in this pass.
      if (_updateRoots) {
        UpdateRootGameObjects();
        _updateRoots = false;
      }

      if (path != oldPath)
        UpdateGameObjectsAtPath();
    }

    private void PrintGameObjectToggle(ActivatableGameObject go) {
      GUILayout.BeginHorizontal();


      if (go.gameObject.activeSelf)
        SetGuiBackgroundColor(Color.green);
      else
        SetGuiBackgroundColor(Color.red);

      if (GUILayout.Button(go.gameObject.name))
        go.gameObject.SetActive(!go.gameObject.activeSelf);

      if (go.subobjectsState == ActivationState.NoSubobjects) {
        GUILayout.Label("not available", GUILayout.Width(80));
      }
      else {
        switch (go.subobjectsState) {
          case ActivationState.AllActive:
            SetGuiBackgroundColor(Color.green);
            break;
          case ActivationState.SomeActive:
            SetGuiBackgroundColor(Color.blue);
            break;
          case ActivationState.AllInactive:
            SetGuiBackgroundColor(Color.red);
            break;
        }
        string pathNew = path + "/" + go.gameObject.name;
        // Only active objects get the open button; GameObject.Find, used to list the next level,
        // finds active objects only.
        if (go.gameObject.activeSelf && GUILayout.Button(">", GUILayout.Width(80))) {
          path = pathNew;
        }
      }
      GUILayout.EndHorizontal();

      RestoreGuiBackgroundColor();
    }

    public override void OnSceneChange(SceneChangeRequest request) {
      GameObjectsAtPath.Clear();
      RootGameObjects.Clear();
    }

    public override void OnSceneChanged(SceneChange.SceneChangeRequest request) {
      UpdateRootGameObjects();
      path = "";
      UpdateGameObjectsAtPath();
    }

    /// <summary>
    /// FindObjectsOfType returns only active objects; roots are appended without clearing, so a
    /// rescan from the root button adds new roots and keeps existing entries with their earlier
    /// subtree state.
    /// </summary>
    void UpdateRootGameObjects() {
      UnityEngine.Object[] GameObjects = UnityEngine.Object.FindObjectsOfType(typeof(GameObject));

      for (int i = 0; i < GameObjects.Length; ++i) {
        GameObject item = (GameObject)GameObjects[i];

        if (item.transform.parent == null) {
          var go = new ActivatableGameObject(item);
          if (!RootGameObjects.Contains(go, _comparer))
            RootGameObjects.Add(go);
        }
      }
    }
  }
}
