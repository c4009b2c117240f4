/*
 * A debug view page that shows memory data for the current scene and lets the user refresh it or
 * dump it, either with on-screen buttons or with joystick buttons 0 and 1. The MemoryData object
 * is created lazily on the first refresh, dump or scene change. A scene change clears the data and
 * refreshes it for the request's target scene id. Other refreshes use the scene name from
 * GetSceneName.
 */
using GalsaNia.UnityPlugins.Game.SceneChange;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
  public class MemoryDebugMode : DebugMode
  {
    private MemoryData _currentData;

    public override string Name { get { return "Memory"; } }
    public override string Description { get { return ""; } }

    bool _refreshDown = false;
    bool _dumpDown = false;

    #region ctor

    public MemoryDebugMode(DebugView view)
      : base(view)
    {
    }

    #endregion

    public override void PrintContent()
    {
      if (GUILayout.Button("[A] Refresh"))
        RefreshData();

      if (GUILayout.Button("[B] Dump Data"))
        DumpData();

      if (_currentData == null)
      {
        GUILayout.Label("no data ...");
      }
      else
      {
        _currentData.Print();
      }
    }

    public override void Update()
    {
      // _refreshDown latches the press, so holding the button refreshes once and only allows
      // another refresh after it is released.
      if (Input.GetKeyDown(KeyCode.JoystickButton0) && !_refreshDown)
      {
        RefreshData();
        _refreshDown = true;
      }
      if (Input.GetKeyUp(KeyCode.JoystickButton0) && _refreshDown)
        _refreshDown = false;

      if (Input.GetKeyDown(KeyCode.JoystickButton1) && !_dumpDown)
      {
        DumpData();
        _dumpDown = false;
      }
      if (Input.GetKeyUp(KeyCode.JoystickButton1) && _dumpDown)
        _dumpDown = true;
    }

    /// <summary>
    /// Uses the request's target scene id rather than GetSceneName, and clears the old data before
    /// refreshing it.
    /// </summary>
    public override void OnSceneChanged(SceneChangeRequest request)
    {
      base.OnSceneChanged(request);
      if (_currentData == null)
        _currentData = new MemoryData();

      _currentData.Clear();
      _currentData.RefreshData(request.TargetSceneId);
    }

    private void RefreshData()
    {
      if (_currentData == null)
        _currentData = new MemoryData();
      _currentData.RefreshData(GetSceneName());
    }

    private void DumpData()
    {
      if (_currentData == null)
        _currentData = new MemoryData();
      _currentData.DumpData(GetSceneName(), string.Empty);
    }

    /// <summary>
    /// The scene name falls back in this order: the loaded level name, then the game state's
    /// current scene id when the application and game context exist, then "UNKNOWN".
    /// </summary>
    private string GetSceneName()
    {
      if (!string.IsNullOrEmpty(Application.loadedLevelName))
        return Application.loadedLevelName;

      if (View.Application != null && View.Application.GameContext != null)
        return View.Application.GameContext.GameState.GetCurrentSceneId();

      return "UNKNOWN";
      
    }
  }
}
