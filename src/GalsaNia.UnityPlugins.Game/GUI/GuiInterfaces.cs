using GalsaNia.Game.Core.Assets;
using GalsaNia.UnityPlugins.Game.GUI;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI
{
    public interface IGuiProperties
    {
        void Push();
        void Pull();
    }

    public interface IGuiPropertiesFactory
    {
        void CreateSettingsAsset(ScriptableObject settings, string path);
    }

    public interface IGuiItemAsset
    {
        ItemAsset ItemAsset
        {
            get;
        }
    }

    /// <summary>
    /// The second Draw overload also takes Bounds to define the element's size and shape.
    /// </summary>
    public interface IGuiRenderTarget
    {
        void Draw(Mesh mesh, Material material, Vector2 topLeft, Vector2 bottomRight, int zDepth);

        /// <summary>
        /// this method draws the 2D UI Element and wants additional specific optional Paramters to define the size and shape of the material.
        /// </summary>
        void Draw(Mesh mesh, Material _material, Vector2 ScreenTopLeft, Vector2 ScreenBottomRight, Bounds bounds, int ZDepth);
    }

    /// <summary>
    /// Gives GUI elements fonts by name and localized strings by key.
    /// </summary>
    public interface IGuiSystem
    {
        GuiFont GetFont(string name);
        string Localize(string key);
    }

    internal interface ILocalizable
    {
        void Localize();
    }
}
