/*
 * At start, swaps each child mesh renderer's shared material for the entry in SharedMaterials with
 * the same name, so matching renderers end up sharing those material instances.
 */
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours {
  class MaterialSharer : MonoBehaviour {
    public Material[] SharedMaterials;

    public void Start() {
      int i = 0;
      foreach (MeshRenderer renderer in GetComponentsInChildren<MeshRenderer>()) {
        if (renderer.gameObject.name.Contains("Blatt")) ++i;
        foreach (Material material in SharedMaterials) {
          if (renderer.sharedMaterial.name == material.name) {
            renderer.sharedMaterial = material;
          }
        }
      }
      Debug.LogError("Count: " + i);
    }

  }
}
