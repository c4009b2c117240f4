/*
 * Places this camera each frame at the pose of an enabled scene camera, plus a point that moves
 * along the line from start to target. UpdateTrainPos advances _progress by the distance travelled
 * divided by that line's length and wraps it so it never exceeds 1. Update then copies the pose of
 * each enabled camera not tagged GuiCamera or BgCamera, so the last one found wins. Both start and
 * target must be assigned.
 */
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras
{
    [RequireComponent(typeof(Camera))]
    [AddComponentMenu("GalsaNia/Camera/Bg Motion Cam")]
    class TerrainMotionCam : MonoBehaviour
    {
        public GameObject start = null;
        public GameObject target = null;
        public float speed = 20.0f;
        private Vector3 _trainPos = new Vector3();
        private float _progress = 0.0f;

        public void Update()
        {
            UpdateTrainPos();

            var cams = UnityEngine.Object.FindObjectsOfType(typeof(Camera));
            for (int i = 0; i < cams.Length; i++)
            {
                var cam = (Camera)cams[i];

                if (cam.tag == "GuiCamera" || cam.tag == "BgCamera")
                    continue;

                if (cam.enabled)
                {
                    transform.position = cam.transform.position;
                    transform.rotation = cam.transform.rotation;
                    transform.position += _trainPos;
                }
            }
        }

        private void UpdateTrainPos()
        {
            var bla = start.transform.position - target.transform.position;
            var _distance = bla.magnitude;


            // For example, speed 20 at 0.05 s per frame moves 1 unit, which adds 0.01 to _progress
            // on a 100-unit line.
            float _move_distance = speed * Time.deltaTime;

            if (_distance > 0.0f)
                _progress += _move_distance / _distance;

            while (_progress > 1.0f)
                _progress -= 1.0f;

            _trainPos = start.transform.position + (target.transform.position - start.transform.position) * _progress;


        }

    }
}
