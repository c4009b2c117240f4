/*
 * Scrolls the texture named TextureName on each material of the renderer by OffsetVelocity per
 * second, scaled by frame time. It edits the shared materials, so every renderer that uses the
 * same material scrolls as well.
 */
using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    [AddComponentMenu("GalsaNia/Dynamic UV Matrix")]
    public class DynamicUVMatrix : MonoBehaviour
    {
        public string TextureName = "_MainTex";
        public Vector2 OffsetVelocity = new Vector2();
        public void Update()
        {
            if (gameObject.renderer != null)
            {
                Material[] mats = renderer.sharedMaterials;
                Material mat; Vector2 scale, offset;
                foreach (var m in mats)
                {
                    mat = m;
                    scale = mat.GetTextureScale(TextureName);
                    offset = mat.GetTextureOffset(TextureName);
                    offset += OffsetVelocity * Time.deltaTime;

                    // A component is wrapped only when it passes the tiling scale. With scale 1
                    // and offset 1.2, it becomes 0.2.
                    if (offset.x > scale.x)
                        offset.x = offset.x - scale.x;
                    if (offset.y > scale.y)
                        offset.y = offset.y - scale.y;

                    mat.SetTextureOffset(TextureName, offset);
                }
            }
        }
    }
}
