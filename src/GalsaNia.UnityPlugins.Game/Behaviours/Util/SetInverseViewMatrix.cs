/*
 * Runs in edit mode as well as play mode; Start does nothing.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Util {
  [ExecuteInEditMode]
  public class SetInverseViewMatrix : MonoBehaviour {
    int propID;
    void Start() { }
  }
}
