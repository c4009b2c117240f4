/*
 * Moves the attachment sources of scene objects onto this object's transform. Attach records where
 * a source starts and how long its move should take. Every LateUpdate then blends each registered
 * source from that start toward this transform's current position and rotation. Once the time is
 * up, it pins the source to the transform and reports success a single time. Entries stay
 * registered after finishing, so a source keeps following this transform until Detach removes it.
 */
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Identifiers
{
    public class AttachmentTargetIdentifier : MonoBehaviour
    {
        public string Identifier;

        private class AttachmentInfo
        {
            public SceneObjectBase sob;
            public Vector3 startPos;
            public Quaternion startRot;

            public float delay;

            public float currTime;
            public ApplicationActionCompleteCallback callback;
            public bool TweenDone()
            {
                // A delay of zero or less counts as done at once, so LateUpdate snaps the source
                // without ever dividing by the delay.
                return (currTime >= delay);
            }

            public void Update(float dt)
            {
                currTime += dt;
            }
        }

        List<AttachmentInfo> _attachments = new List<AttachmentInfo>();

        internal void Detach( SceneObjectBase sceneObjectBase)
        {
            // Removes every entry for the object, including duplicates left by repeated Attach
            // calls.
            _attachments.RemoveAll( a => a.sob == sceneObjectBase);
        }

        internal void Attach( SceneObjectBase sceneObjectBase, float delay, ApplicationActionCompleteCallback onComplete )
        {
            var ai = new AttachmentInfo( );
            ai.sob                  = sceneObjectBase;
            // The start pose is read here, so AttachmentSource must already be set when Attach is
            // called.
            ai.startPos             = sceneObjectBase.AttachmentSource.transform.position;
            ai.startRot             = sceneObjectBase.AttachmentSource.transform.rotation;
            ai.delay                = delay;
            ai.callback             = onComplete;

            _attachments.Add( ai );
        }

        public void LateUpdate()
        {
            foreach ( AttachmentInfo ai in _attachments )
            {
                if ( ai.sob.AttachmentSource == null )
                    continue; // no attachment source, don't do anything.

                if ( ai.TweenDone())
                {
                    ai.sob.AttachmentSource.transform.position  = transform.position;
                    ai.sob.AttachmentSource.transform.rotation  = transform.rotation;

                    if ( ai.callback != null )
                    {
                        ai.callback( ApplicationActionResult.Success );
                        ai.callback = null;
                    }
                }
                else
                {
                    ai.Update( Time.deltaTime );

                    // Example: delay 2 and currTime 0.5 give 0.25. On the last tweening frame the
                    // ratio can pass 1, and both Lerp calls clamp it, so the source lands exactly
                    // on the target.
                    float percentage = ai.currTime / ai.delay;
                    ai.sob.AttachmentSource.transform.position  = Vector3.Lerp  ( ai.startPos, transform.position, percentage );
                    ai.sob.AttachmentSource.transform.rotation  = Quaternion.Lerp( ai.startRot, transform.rotation, percentage );
                }
            }
        }
    }
}
