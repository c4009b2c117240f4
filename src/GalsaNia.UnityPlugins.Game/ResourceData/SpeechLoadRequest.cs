using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ResourceData {

    /// <summary>
    /// A speech load request that hands over an audio clip once its asset bundle request is done
    /// </summary>
    public class SpeechLoadRequest : LoadRequest {
        string _leafId;

        AssetBundleRequest _request;
        Action<String, AudioClip> _result;

        /// <summary>
        /// Builds a speech request
        /// </summary>
        /// <param name="leafId">speech id</param>
        /// <param name="request">asset bundle request</param>
        /// <param name="result">future audioclip</param>
        public SpeechLoadRequest(string leafId, AssetBundleRequest request, Action<String, AudioClip> result) {
            // The id is passed back with the clip so the caller can tell which speech finished.
            _leafId = leafId;
            _request = request;
            _result = result;
        }

        /// <summary>
        /// Checks for an done speech request and process the result
        /// </summary>
        /// <returns>returns true if no further check of this load request is needed</returns>
        public bool Update() {
            if (_request.isDone) {
                // A non-audio asset or a failed load reaches the callback as a null clip, still
                // paired with its id.
                _result(_leafId, (_request.asset as AudioClip));
                return true;
            } else
                return false;
        }
    }
}
