/*
 * Internal categories for grouping memory data: animation, textures, audio, meshes and materials,
 * shaders, bundles, scripts, and objects, with Other last.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
    internal enum MemoryDataType
    {
        AnimationReference,
        Animation,

        RenderTexture,
        Texture,

        AudioManager,
        Audio,

        Mesh,
        Materials,

        Shader,
        AssetBundle,
        Script,

        GameObject,
        Components,
        ScriptableObject,

        Other
    }
}
