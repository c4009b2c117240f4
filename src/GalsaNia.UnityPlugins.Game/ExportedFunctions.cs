/*
 * Implements the script functions the game logic calls and forwards them to the application's
 * scene manager, camera manager and game control. A shot request for the scene already loaded only
 * switches the camera shot; anything else goes through a scene change built by SceneChangeFactory.
 * The avatar queries read the transform of the scene manager's avatar character.
 */
using GalsaNia.Game.Core.Scripting;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game
{
    /// <summary>
    /// The script functions of the logic. Scene, shot and game changes go through the application,
    /// which loads the levels and tells the logic when they are entered.
    /// </summary>
    public class ExportedFunctions : AbstractExportedFunctions
    {
        private AbstractGameApplication _application;

        public ExportedFunctions(AbstractGameApplication application)
        {
            _application = application;
        }

        public override void GoToScene(string assetId)
        {
            _application.SceneManager.ChangeScene(SceneChangeFactory.BuildDefaultSceneChange(assetId));
        }

        public override void SwitchToScene(string assetId)
        {
            _application.SceneManager.ChangeScene(SceneChangeFactory.BuildDefaultSceneChange(assetId));
        }

        public override void GoToShot(string assetId, string shotName)
        {
            // If the asset id equals the current scene, the shot switches without reloading;
            // otherwise the new scene is loaded and starts at that shot.
            if (assetId == GetCurrentScene())
                _application.CameraManager.SwitchShot(shotName);
            else
                _application.SceneManager.ChangeScene(SceneChangeFactory.BuildDefaultSceneChange(assetId, shotName));
        }

        public override void SpawnInScene(string assetId, string shotName, string position, string rotation)
        {
            // Position and rotation stay strings here and are passed unparsed to the factory.
            _application.SceneManager.ChangeScene(SceneChangeFactory.BuildSpawnSceneChange(assetId, shotName, position, rotation));
        }

        public override void SetCurrentShot(string sceneId, string shotname)
        {
            // Only a shot in the current scene is switched here; other scenes fall back to the
            // base implementation.
            if (sceneId == GetCurrentScene())
                _application.CameraManager.SwitchShot(shotname);
            else
                base.SetCurrentShot(sceneId, shotname);
        }

        public override void GameOver()
        {
            _application.StopGame(true, ApplicationState.MainMenu);
        }

        public override string GetAvatarPosition()
        {
            SceneCharacter avatar = _application.SceneManager.GetAvatarCharacter();
            // Returns an empty string while no avatar is in the scene, so callers must check for
            // it before parsing.
            if (avatar == null)
                return "";
            Vector3 pos = avatar.GameObject.transform.position;
            // Space-separated floats built by string concatenation, so they use the current
            // culture's decimal separator, e.g. "1.5 0 -2".
            return pos.x + " " + pos.y + " " + pos.z;
        }

        public override string GetAvatarRotation()
        {
            SceneCharacter avatar = _application.SceneManager.GetAvatarCharacter();
            if (avatar == null)
                return "";
            Quaternion rot = avatar.GameObject.transform.rotation;
            // Raw quaternion components in x y z w order, not Euler angles.
            return rot.x + " " + rot.y + " " + rot.z + " " + rot.w;
        }
    }
}
