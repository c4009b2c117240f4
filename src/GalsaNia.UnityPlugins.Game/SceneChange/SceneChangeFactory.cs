/*
 * Builds preset SceneChangeRequest values for the kinds of scene transition, which differ in fade
 * times, curtain use, avatar spawning and spawn placement. The fade times feed SoundManager: a
 * positive ExitFadeTime fades scene effects out over 90% of it, a positive EnterFadeTime fades
 * them in from silence, and 0 skips that step.
 */
using GalsaNia.UnityPlugins.Game.SceneObjects;

namespace GalsaNia.UnityPlugins.Game.SceneChange
{
    public class SceneChangeFactory
    {
        /// <summary>
        /// Standard transition: half-second fades on both sides, so effects fade out over 0.45 s,
        /// with the curtain on and the avatar spawned.
        /// </summary>
        public static SceneChangeRequest BuildDefaultSceneChange(string sceneId, string targetShot = "default") 
        {
            return new SceneChangeRequest()
            {
                TargetSceneId                   = sceneId,
                TargetShot                      = targetShot,
                ExitFadeTime                    = 0.5f,
                EnterFadeTime                   = 0.5f,
                SpawnAvatar                     = true,
                UseCurtain                      = true,
                RestorePlacementOfAvatar        = false
            };
        }

        /// <summary>
        /// Same as the default except that RestorePlacementOfAvatar is true.
        /// </summary>
        public static SceneChangeRequest BuildAvatarChangeSceneChange(string sceneId, string targetShot = "default")
        {
            return new SceneChangeRequest()
            {
                TargetSceneId = sceneId,
                TargetShot = targetShot,
                ExitFadeTime = 0.5f,
                EnterFadeTime = 0.5f,
                SpawnAvatar = true,
                UseCurtain = true,
                RestorePlacementOfAvatar = true
            };
        }

        /// <summary>
        /// No exit fade and a 2 s enter fade without curtain. The avatar is spawned only when a
        /// spawn point is given, so passing null starts the scene without one.
        /// </summary>
        public static SceneChangeRequest BuildGameStartedSceneChange(string sceneId, string targetShot = "default", ISpawnPoint spawnPoint = null)
        {
            return new SceneChangeRequest()
            {
                TargetSceneId                   = sceneId,
                TargetShot                      = targetShot,
                ExitFadeTime                    = 0f,
                EnterFadeTime                   = 2.0f,
                UseCurtain                      = false,
                SpawnPoint                      = spawnPoint,
                SpawnAvatar                     = (spawnPoint != null), 
                RestorePlacementOfAvatar        = false
            };
        }

        /// <summary>
        /// Spawns the avatar at an explicit position and rotation, passed as strings to
        /// ManualSpanPoint.
        /// </summary>
        public static SceneChangeRequest BuildSpawnSceneChange(string sceneId, string targetShot, string position, string rotation)
        {
            return new SceneChangeRequest()
            {
                TargetSceneId                   = sceneId,
                TargetShot                      = targetShot,
                ExitFadeTime                    = 0.5f,
                EnterFadeTime                   = 0.5f,
                UseCurtain                      = true,
                SpawnPoint                      = new ManualSpanPoint(position, rotation),
                SpawnAvatar                     = true,
                RestorePlacementOfAvatar        = false
            };
        }

        /// <summary>
        /// Fades out over 0.5 s but enters with no fade, no curtain and no avatar, always at the
        /// default shot.
        /// </summary>
        public static SceneChangeRequest BuildQuitGameChange(string targetScene)
        {
            return new SceneChangeRequest()
            {
                ExitFadeTime                    = 0.5f,
                EnterFadeTime                   = 0f,
                UseCurtain                      = false,
                SpawnAvatar                     = false,
                TargetSceneId                   = targetScene,
                TargetShot                      = "default",
                RestorePlacementOfAvatar        = false
            };
        }

        /// <summary>
        /// Every fade and the curtain are off and nothing is spawned, so SoundManager skips both
        /// effect fades.
        /// </summary>
        public static SceneChangeRequest BuildBenchmarkSceneChange(string sceneId)
        {
            return new SceneChangeRequest()
            {
                TargetSceneId                   = sceneId,
                TargetShot                      = "default",
                ExitFadeTime                    = 0f,
                EnterFadeTime                   = 0f,
                UseCurtain                      = false,
                SpawnAvatar                     = false,
                RestorePlacementOfAvatar        = false
            };
        }
    }
}
