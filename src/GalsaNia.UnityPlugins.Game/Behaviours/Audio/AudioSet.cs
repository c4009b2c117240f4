/*
 * Plays clips from a weighted list on the attached AudioSource one after another, with optional
 * random pauses and random volumes. Awake turns off looping and auto-play and records the source's
 * volume as the base volume. SetComponent stores the SoundManager and then starts or stops the
 * PlayLoop coroutine according to `running`. Each pass of PlayLoop picks a clip that differs from
 * the previous one, sets the volume to the base volume times the manager's effect volume, and
 * polls every fixed step until the clip is nearly over.
 */
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Audio
{
  [AddComponentMenu("GalsaNia/Audio/Sound Set")]
  [RequireComponent(typeof (AudioSource))]
  public class AudioSet : MonoBehaviour, IApplicationComponentBehaviour<SoundManager>
  {
    [System.Serializable]
    public class AudioSetItem // to create a new property drawer( to set a default chance)
    {
      public AudioClip clip;
      public float chance = 1.0f;
    }
    private SoundManager _manager;

    public bool running = true; // true = loop/random // false = stop
    private float _baseVolume;
    public List<AudioSetItem> items = new List<AudioSetItem>();
    public MinMaxEnabled randomVolume;
    public MinMaxEnabled replayBreak;

    public void Awake()
    {
      audio.loop = false; //we dont need any replays. 
      audio.playOnAwake = false;
      _baseVolume = audio.volume;
    }

    public void SetComponent(SoundManager component)
    {
      _manager = component;
      SetEnabeld(running);
    }

    /// <summary>
    /// Enabling an empty list only logs a warning and leaves `running` unchanged; disabling stops
    /// the source and the coroutine by its string name.
    /// </summary>
    public void SetEnabeld(bool enabled)
    {
      if (enabled)
      {
        if (items.Count == 0)
        {
          Debug.LogWarning("The SoundSet '" + gameObject.name + "' is empty!");
          return;
        }
        StartCoroutine("PlayLoop");
        running = true;
      }
      else
      {
        audio.Stop();
        StopCoroutine("PlayLoop");
        running = false;
      }
    }

    private System.Collections.IEnumerator PlayLoop()
    {
      // The loop ends once this component is disabled; while the AudioSource is disabled it only
      // waits one frame per pass.
      while (this.enabled)
      {
        if (!audio.enabled)
        {
          yield return null;
        }
        else
        {
          // wait a Random-Time before next loop
          if (replayBreak.enabeld)
          {
            yield return new WaitForSeconds(replayBreak.GetRandomRange());
          }

          _lastClip = PickClip();

          if (randomVolume.enabeld)
            _baseVolume = randomVolume.GetRandomRange();
          audio.clip = _lastClip;
          UpdateVolume();
          audio.Play();

          // The wait ends two fixed steps before the clip ends, so with fixedDeltaTime 0.02 the
          // next pass starts 0.04 s early; calling UpdateVolume each step makes manager volume
          // changes apply mid-clip.
          while (audio.isPlaying && (audio.time + Time.fixedDeltaTime * 2.0f) < _lastClip.length){
            yield return new WaitForFixedUpdate();
            UpdateVolume();
          }

        }
      }
    }

    private void UpdateVolume()
    {
      // When a LateralFade component is present, the volume is not touched here.
      if (GetComponent<LateralFade>() == null)
        audio.volume = _baseVolume * _manager.GetEffectVolume(true);
    }

    private AudioClip _lastClip;

    /// <summary>
    /// Weighted pick that skips every item whose clip equals the last one; e.g. A(1), B(2), C(1)
    /// with B last gives a sum of 2, so r below 1 picks A, otherwise C. A single item is returned
    /// even if it played last.
    /// </summary>
    private AudioClip PickClip()
    {
      if (items.Count == 1)
        return items[0].clip;

      // dont pick the last clip again
      float sumChances = 0.0f;
      foreach (AudioSetItem item in items)
      {
        if (item.clip == _lastClip) continue;
        sumChances += item.chance;
      }
      var randomChance = UnityEngine.Random.Range(0.0f, sumChances);

      var accumulatedChance = 0.0f;
      foreach (AudioSetItem item in items)
      {
        if (item.clip == _lastClip) continue;
        if (accumulatedChance + item.chance > randomChance)
        {
          return item.clip;
        }

        accumulatedChance += item.chance;
      }

      return null; //if something gonna wrong (: should not happen
    }
  }
}
