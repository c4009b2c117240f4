/*
 * A full-screen overlay sprite that fades between transparent (Up) and opaque (Down). The
 * parameterless Up and Down switch at once. The timed overloads set a start state, a target state,
 * a duration and a callback, and Update then advances _progress from 0 to 1, driving the alpha.
 * When the fade finishes, the current state becomes the target and the callback receives Success.
 * Starting any new fade first reports Canceled to a pending callback. Fade reuses the timed
 * overloads, but lets the fade use a custom colour.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI
{
  public class Curtain
  {
    public enum State
    {
      Up = 0,
      Down = 1
    }

    public enum FadeActionResult
    {
      Success = 0,
      Failed = 1,
      Canceled = 2
    }

    public delegate void FadeActionComplete(FadeActionResult result);

    /// <summary>
    /// Only fades started with a callback count here, because the test is whether a callback is
    /// pending.
    /// </summary>
    public bool IsFading { get { return _pendingCallback != null; } }
    /// <summary>
    /// Reports down during any fade that has a callback, including a fade going up.
    /// </summary>
    public bool IsDown { get { return IsFading || _currentState == State.Down; } }
    public State TargetState { get { return _targetState; } }

    private State _currentState = State.Up;
    private State _targetState = State.Up;
    private float _progress = 0.0f;
    private float _duration = 0.0f;

    private FadeActionComplete _pendingCallback = null;
    private GuiSprite _overlay = null;

    private Color _color = new Color(0, 0, 0);

    public Curtain(int width, int height, GuiSprite overlay)
    {
      _overlay = overlay;
      _overlay.Pickable = false;
      _overlay.Substantial = false;

      // The overlay sits at -1,-1, and Resize adds extra pixels so that it overlaps every screen
      // edge.
      _overlay.X = -1;
      _overlay.Y = -1;

      Resize(width, height);
      Up();
    }

    private float Alpha
    {
      get { return _overlay.Color.a; }
      // Rebuilds the colour from _color's RGB with the new alpha, and hides the sprite when the
      // alpha is exactly 0.
      set { _overlay.Color = new Color(_color.r, _color.g, _color.b, value); _overlay.Visible = value != 0; }
    }

    public void Resize(int width, int height)
    {
      _overlay.Width = width + 2;  // +2 == 1px larger for the curtain overlay
      _overlay.Height = height + 3; // +3 == 2px larger for the curtain overlay!
    }


    internal void Update(float deltaTime)
    {
      if (_currentState == _targetState)
        return;

      // Elapsed time is rebuilt from the progress: with a 2 s duration and progress 0.25 it is 0.5
      // s, plus 0.1 s gives progress 0.3. A zero duration divides a positive time by 0, which the
      // clamp turns into 1, so the fade ends on the next update.
      float time = _duration * _progress;
      time += deltaTime;

      _progress = Mathf.Clamp01(time / _duration);

      if (_targetState == State.Up)
        Alpha = 1.0f - _progress;
      else
        Alpha = _progress;

      if (_progress == 1.0f)
      {
        _currentState = _targetState;
        if (_pendingCallback != null)
          _pendingCallback(FadeActionResult.Success);

        _pendingCallback = null;
      }
    }

    public void Up()
    {
      UnityEngine.Debug.Log("[CURTAIN] up");
      CancelPending();

      _color = new Color(0, 0, 0);

      _currentState = _targetState = State.Up;
      Alpha = 0.0f;
    }

    public void Down()
    {
      UnityEngine.Debug.Log("[CURTAIN] down");
      CancelPending();

      _color = new Color(0, 0, 0);

      _currentState = _targetState = State.Down;
      Alpha = 1.0f;

    }


    public void Up(float time, FadeActionComplete onComplete = null)
    {
      UnityEngine.Debug.Log(string.Format("[CURTAIN] up (time: {0})", time));
      CancelPending();

      // Reversing mid-fade keeps the current opacity: going down at 0.3 becomes up at 0.7, and the
      // alpha 1-0.7 stays 0.3. From rest at Down the fade starts at 0, and from rest at Up it is
      // set to 1, so it completes on the next update.
      if (_currentState != _targetState) _progress = _targetState == State.Down ? 1.0f - _progress : -_progress;
      else if (_currentState != State.Up) _progress = 0.0f;
      else _progress = 1.0f;

      _color = new Color(0, 0, 0);

      _duration = time;
      // Forcing the current state to the opposite of the target is what makes Update run the fade.
      _currentState = State.Down;
      _targetState = State.Up;
      _pendingCallback = onComplete;
    }

    public void Down(float time, FadeActionComplete onComplete = null)
    {
      UnityEngine.Debug.Log("[CURTAIN] down (time: " + time + ")\t" + UnityEngine.StackTraceUtility.ExtractStackTrace());
      CancelPending();

      if (_currentState != _targetState) _progress = _targetState == State.Up ? 1.0f - _progress : -_progress;
      else if (_currentState != State.Down) _progress = 0.0f;
      else _progress = 1.0f;

      _color = new Color(0, 0, 0);

      _duration = time;
      _currentState = State.Up;
      _targetState = State.Down;
      _pendingCallback = onComplete;
    }

    public void Fade(Color targetColor, float time, FadeActionComplete onComplete = null)
    {
      UnityEngine.Debug.Log("[CURTAIN] fade (color: " + targetColor.ToString() + " time: " + time + ")");
      // Only an alpha of exactly 0 or 1 starts a fade; any other alpha reports Failed. _color is
      // assigned after Up or Down because both reset it to black.
      if (targetColor.a == 0.0f) Up(time, onComplete);
      else if (targetColor.a == 1.0f) Down(time, onComplete);
      else if (onComplete != null) onComplete(FadeActionResult.Failed);

      _color = targetColor;
    }

    private void CancelPending()
    {
      if (_pendingCallback != null) _pendingCallback(FadeActionResult.Canceled);
      _pendingCallback = null;
    }

    internal void SetRemainingDownTime(float time)
    {
      // The new total is the elapsed time plus the given time, while _progress is kept unchanged.
      _duration = _duration * _progress + time;
    }
  }
}
