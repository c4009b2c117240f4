using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    /// <summary>
    /// Tag object instances to appear on specific platforms.
    /// Removes tagged objects, if the platform checks are not met.
    /// </summary>
    public class PlatformTag : MonoBehaviour
    {
        /// <summary>
        /// The type of this platform tag.
        /// </summary>
        public PlatformTagType type;

        /// <summary>
        /// Removes this tag object on incompatible platforms.
        /// </summary>
        public void Awake()
        {
            // DestroyImmediate removes the object during Awake, so on a non-matching platform none
            // of its later callbacks run.
            if (!IsPlatformMatch(Application.platform))
                GameObject.DestroyImmediate(gameObject);
        }

        /// <summary>
        /// Checks to see if this PlatformTag suits the given platform.
        /// </summary>
        /// <param name="platform">The platform to match against.</param>
        /// <returns>True if this tag is for given platform.</returns>
        public bool IsPlatformMatch(RuntimePlatform platform)
        {
            // A tag type without a case here, or a platform not listed under its case, falls
            // through to false, and the object is destroyed.
            switch (type)
            {
                case PlatformTagType.Consoles:
                    switch (platform)
                    {
                        case RuntimePlatform.PS3:
                        case RuntimePlatform.XBOX360:
                            return true;

                        default:
                            return false;
                    }

                case PlatformTagType.Standalone:
                    switch (platform)
                    {
                        // The Windows and macOS editors count as standalone, so standalone-tagged
                        // objects survive in those editors.
                        case RuntimePlatform.OSXEditor:
                        case RuntimePlatform.OSXPlayer:
                        case RuntimePlatform.WindowsPlayer:
                        case RuntimePlatform.OSXDashboardPlayer:
                        case RuntimePlatform.WindowsEditor:
                        case RuntimePlatform.LinuxPlayer:
                            return true;

                        default:
                            return false;
                    }
            }
            return false;
        }
    }
}
