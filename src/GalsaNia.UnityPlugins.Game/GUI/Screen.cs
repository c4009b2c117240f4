/*
 * A GUI root that draws its child elements through a camera as world-space meshes. Two rectangles
 * are kept: the screen rect in logical GUI units, with y pointing down, and the target rect in
 * camera pixels. ScreenToTarget maps logical points into the target rect and flips y for Unity's
 * bottom-up pixels. Draw converts two corners to world points, scales the mesh to span them and
 * draws it on the GUI layer. Screen dimensions must be set before drawing, because the mappings
 * divide by Width and Height.
 */
using System;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.Util;

namespace GalsaNia.UnityPlugins.Game.GUI
{
  public class Screen : AbstractGuiElement, IGuiRenderTarget
  {
    private Rect _targetRect;
    private Rect _screenRect;
    private float _diagonal;
    private int _guiLayer = 0;
    private Camera _cam = null;


    public Screen(IGuiSystem context, Camera cam)
      : base("")
    {
      _owner = context;
      _cam = cam;
      SetDefaulTargetRect();

      // The layer index is set only if the culling mask is exactly one bit; a mask of 256 gives
      // layer 8, and any other mask leaves layer 0.
      for (int idx = 0; idx < 32; idx++)
      {
        if (1 << idx == cam.cullingMask)
        {
          _guiLayer = idx;
          return;
        }
      }
    }

    public void SetScreenDimensions(int width, int height)
    {
      _screenRect = new Rect(0.0f ,0.0f, width, height);
      RecalculateDiagonal();
    }

    public void SetScreenDimensions(int height)
    {
      // Keeps the target rect's aspect ratio: a 1920x1080 target with a height of 720 gives a
      // width of 1280.
      int width = (int)(height * (TargetRect.width / TargetRect.height));
      SetScreenDimensions(width, height);
    }

    public void SetTargetRect(Rect targetRect)
    {
      _targetRect = targetRect;
    }

    public void SetTargetRect(Rect targetRect, float scaleFactor)
    {
      _targetRect = new Rect(targetRect.xMin * scaleFactor, targetRect.yMin * scaleFactor, targetRect.width * scaleFactor, targetRect.height * scaleFactor);
    }

    public void SetDefaulTargetRect()
    {
      _targetRect = new Rect(0.0f, 0.0f, _cam.pixelWidth, _cam.pixelHeight);
    }

    public void SetTargetRect(int xMin, int yMin, int xMax, int yMax)
    {
      // Setting xMin or yMin on a Rect moves that edge and keeps the max edge, so setting all four
      // edges gives exactly the given bounds.
      _targetRect.xMin =  xMin;
      _targetRect.yMin =  yMin;
      _targetRect.xMax = xMax;
      _targetRect.yMax = yMax;
    }

    public Rect TargetRect
    {
      get { return _targetRect; }
    }

    public override Rect ScreenRect
    {
      get { return _screenRect; }
    }

    public int Width
    {
      get { return (int)_screenRect.width; }
      set
      {
        _screenRect.width = value;
        RecalculateDiagonal();
      }
    }

    public int Height
    {
      get { return (int)_screenRect.height; }
      set
      {
        _screenRect.height = value;
        RecalculateDiagonal();
      }
    }

    private void RecalculateDiagonal()
    {
      // The getters truncate to int, so 1280x720 gives a diagonal of about 1468.6.
      _diagonal = Mathf.Sqrt(Width * Width + Height * Height);
    }

    public float Diagonal
    {
      get { return _diagonal; }
    }

    public void Render()
    

    {
      foreach (AbstractGuiElement element in Children)
      {
        element.Draw(this);
      }
    }

    public void Draw(Mesh mesh, Material material, Vector2 topLeft, Vector2 bottomRight, Bounds bounds, int zDepth)
    {
      Vector3 unityPos = new Vector3(topLeft.x, topLeft.y);
      Vector3 ueWorld = _cam.ScreenToWorldPoint(ScreenToTarget(unityPos));

      Vector3 lrPos = new Vector3(bottomRight.x, bottomRight.y);
      Vector3 lrWorld = _cam.ScreenToWorldPoint(ScreenToTarget(lrPos));

      // Scaling by the bounds size stretches a mesh of any size to span the two corner points.
      float WidthScale = Math.Abs(ueWorld.x - lrWorld.x) / bounds.size.x;
      float HeightScale = Math.Abs(ueWorld.y - lrWorld.y) / bounds.size.y;

      // Sets the world z from the near plane plus 1 plus zDepth, shifted by the mesh's bounds
      // centre, so a larger zDepth is drawn farther back.
      ueWorld.z = _cam.nearClipPlane + 1.0f + zDepth - mesh.bounds.center.z;

      var m = Matrix4x4.TRS(ueWorld,
                              Quaternion.identity,
                              new Vector3(WidthScale, HeightScale, 1.0f));
      Graphics.DrawMesh(mesh, m, material, _guiLayer, _cam);
    }

    public void Draw(Mesh mesh, Material material, Vector2 topLeft, Vector2 bottomRight, int zDepth)
    {
      Draw(mesh, material, topLeft, bottomRight, mesh.bounds, zDepth);
    }

    public Vector3 ScreenToTarget(Vector3 screenPos)
    {
      // With a 1920x1080 target at the origin, a 1280x720 screen and a camera 1080 pixels high,
      // (640,360) maps to (960,540).
      float xTarget = _targetRect.x + screenPos.x * (_targetRect.width / Width);
      float yTarget = _cam.pixelHeight - _targetRect.y - screenPos.y * (_targetRect.height / Height);

      return new Vector3(xTarget, yTarget);
    }

    public Vector3 TargetToScreen(Vector3 targetPos)
    {
      // Inverts ScreenToTarget, including the y flip.
      float xScreen = (targetPos.x - _targetRect.x) / (_targetRect.width /  Width);
      float yScreen = -(targetPos.y - _cam.pixelHeight + _targetRect.y)  / (_targetRect.height / Height);

      return new Vector3(xScreen, yScreen);
    }

    public Vector3 UVToScreen(Vector3 uv)
    {
      // The UV is scaled by the camera's full pixel size, not by the target rect, before it is
      // converted.
      float x = uv.x * _cam.pixelWidth;
      float y = uv.y * _cam.pixelHeight;

      return TargetToScreen(new Vector2(x, y));
    }

  }
}
