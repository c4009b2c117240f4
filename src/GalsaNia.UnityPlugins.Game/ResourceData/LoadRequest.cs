using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ResourceData {

    /// <summary>
    /// A generic load request that hands over an asset once its asset bundle request is done
    /// </summary>
    public class LoadRequest<T> : LoadRequest where T : UnityEngine.Object {
        AssetBundleRequest _request;
        Action<T> _result;

        /// <summary>
        /// Builds a asset bundle request
        /// </summary>
        /// <param name="request">asset bundle request</param>
        /// <param name="result">future asset</param>
        public LoadRequest(AssetBundleRequest request, Action<T> result) {
            _request = request;
            _result = result;
        }

        /// <summary>
        /// Checks for an done asset bundle request and process the result
        /// </summary>
        /// <returns>returns true if no further check of this load request is needed</returns>
        public bool Update() {
            // Once done, the callback runs on every call. Drop the request after the first true.
            if (_request.isDone) {
                // A wrong asset type becomes null through 'as', so the callback can receive null.
                _result((_request.asset as T));
                return true;
            } else {
                return false;
            }
        }
    }
}
