using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Audio
{
  /// <summary>
  /// Fades the volume of the sound source by its sideways distance from the camera's view axis
  /// (full volume within fullVolumeDistance, silent from silentDistance on). Owns the source's volume.
  /// </summary>
  [AddComponentMenu("GalsaNia/Audio/Lateral Fade")]
  [RequireComponent(typeof (AudioSource))]
  public class LateralFade : MonoBehaviour, IApplicationComponentBehaviour<SoundManager>
  {
    public float fullVolumeDistance = 2.0f;
    public float silentDistance = 10.0f;

    private SoundManager _manager;
    private float _baseVolume;

    public void Awake()
    {
      // The editor volume is captured once as the ceiling, because Update overwrites audio.volume
      // every frame.
      _baseVolume = audio.volume;
    }

    public void SetComponent(SoundManager component)
    {
      _manager = component;
    }

    public void Update()
    {
      // Until a SoundManager is assigned, the volume is left untouched.
      if (_manager == null || Camera.main == null)
        return;

      // Only the sideways offset in camera space counts. For example, 6 units aside with the
      // defaults 2 and 10 gives half the base volume, times the effect volume.
      float lateral = Mathf.Abs(Camera.main.transform.InverseTransformPoint(transform.position).x);
      audio.volume = _baseVolume * (1.0f - Mathf.InverseLerp(fullVolumeDistance, silentDistance, lateral)) * _manager.GetEffectVolume(true);
    }
  }
}
