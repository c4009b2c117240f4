/*
 * Each frame, stretches two rope objects to span the gap between this object and roll2, centres
 * them vertically between the two, and rescales the texture tiling so the texture keeps its
 * density as the ropes lengthen. Start records rope1's starting Y scale and tiling from its shared
 * material as the reference for that ratio, so it must run before the first Update. Update writes
 * through renderer.material, which in Unity gives each renderer its own material instance.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    public class RopeLengthBehaviour : MonoBehaviour
    {
        public GameObject rope1, rope2, roll2;

        private float initialScale, initialTiling;

        public void Start()
        {
            initialTiling = rope1.renderer.sharedMaterial.mainTextureScale.y;
            initialScale = rope1.transform.localScale.y;
        }

        public void Update()
        {
            // Half the distance between the two ends; for example, ends at y 0 and y -4 give
            // scaleY 2 and posY -2.
            float scaleY = (roll2.transform.position - this.transform.position).magnitude / 2.0f;
            float posY = (this.transform.position.y + roll2.transform.position.y) / 2.0f;

            rope1.transform.localScale = new Vector3 (
                rope1.transform.localScale.x,
                scaleY,
                rope1.transform.localScale.z
            );
            rope2.transform.localScale = new Vector3(
                rope2.transform.localScale.x,
                scaleY,
                rope2.transform.localScale.z
            );

            rope1.transform.position = new Vector3 (
                rope1.transform.position.x,
                posY,
                rope1.transform.position.z
            );
            rope2.transform.position = new Vector3 (
                rope2.transform.position.x,
                posY,
                rope2.transform.position.z
            );

            // Tiling grows in proportion to scale: a starting tiling of 1 at scale 1 becomes 2
            // when scaleY is 2.
            float tiling = initialTiling * (scaleY / initialScale);

            rope1.renderer.material.mainTextureScale = rope2.renderer.material.mainTextureScale = new Vector2 (
                rope1.renderer.material.mainTextureScale.x,
                tiling
            );

            rope1.renderer.material.mainTextureOffset = new Vector2 (
                rope2.renderer.material.mainTextureOffset.x,
                - tiling
            );
            rope2.renderer.material.mainTextureOffset = new Vector2 (
                rope2.renderer.material.mainTextureOffset.x,
                tiling
            );
        }
    }
}
