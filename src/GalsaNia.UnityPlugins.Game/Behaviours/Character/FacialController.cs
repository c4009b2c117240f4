/*
 * Drives a character's face by keeping one 0-to-1 weight per expression index and applying every
 * weight to a loaded expression set after animation each frame. Awake builds the set and the
 * weights only when ExpressionSource is assigned; until then the null blink timer makes Update and
 * LateUpdate return early. Update advances the random blink and glance timers. LateUpdate turns
 * the speech provider's audio level into four phase-shifted mouth waves, then applies all weights.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.Util;
using Random = UnityEngine.Random;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
    [AddComponentMenu("GalsaNia/Character/Face")]
    public class FacialController: MonoBehaviour, ISpeachBehaviour
    {
        /// <summary>
        /// Keys into _weights and indices into the expression set; the look variations take
        /// LookVariationCount consecutive indices starting at Look_Variation_Start.
        /// </summary>
        private const int
            Phoneme_M = 0,
            Phoneme_A = 1,
            Phoneme_E = 2,
            Phoneme_O = 3,
            Eyes_Shut = 4,
            Look_Variation_Start = 5;

        FacialExpressionSet _expressions = new FacialExpressionSet();
        Dictionary<int, ContinuousFloat> _weights = new Dictionary<int, ContinuousFloat>();

        public float SpeakSpeed = 10;
        public float SpeakStyle = 3;
        public float SpeakStrength = 1.5f;

        public float BlinkFrequency = 0.15f;
        public float BlinkSpeed = 12;

		public int LookVariationCount = 3;

        public TextAsset ExpressionSource = null;

        #region ISpeachBehaviour Members

        ISpeachProvider _speaker;
        RandomExpression _blinkExpression;
        RandomExpression _lookExpression;
        /// <summary>
        /// Starts at -1 so the first step of 1 or 2 lands on variation 0 or 1.
        /// </summary>
        int _currentLookVariation = -1;

        public virtual void SetSpeechProvider(ISpeachProvider provider)
        {
            _speaker = provider;
        }

        float _sampleSum = 0;
        float _sampleCount = 0;

        float _speechMaxRms = 0;
        float _speechAvgRms = 0;

        /// <summary>
        /// Scales an audio level against a running record of audible samples: levels above 0.01 are
        /// divided by the larger of the peak and three times the mean. For example, samples 0.2
        /// then 0.4 give mean 0.3 and peak 0.4, so the result is 0.4 / 0.9 ≈ 0.44.
        /// </summary>
        public float Normalize(float currentTalkLevel)
        {
            if (currentTalkLevel > 0.01)
            {
                _sampleSum += currentTalkLevel;
                _sampleCount++;

                _speechAvgRms = _sampleSum / _sampleCount;
                _speechMaxRms = Math.Max(currentTalkLevel, _speechMaxRms);

                return currentTalkLevel / Mathf.Max(_speechMaxRms, 3.0f * _speechAvgRms);
            }
            else
            {
                // On silence the history collapses to one sample at the current mean and the peak
                // drops to that mean, so the next utterance is measured against the average rather
                // than an old peak.
                _sampleCount = 1;
                _sampleSum = _speechAvgRms;
                _speechMaxRms = _speechAvgRms;
                return 0;
            }
        }

        #endregion

        #region MonoBehaviour Messages

        public int DEBUG_Expression = -1;
        public void Awake()
        {
            if (ExpressionSource != null)
            {
                _expressions.Load(ExpressionSource.bytes, transform);

                _weights[Phoneme_M] = new ContinuousFloat(0, 8, 0.0f, 1);
                _weights[Phoneme_A] = new ContinuousFloat(0, 7, 0.0f, 1);
                _weights[Phoneme_E] = new ContinuousFloat(0, 6, 0.0f, 1);
                _weights[Phoneme_O] = new ContinuousFloat(0, 5, 0.0f, 1);

                _blinkExpression = new RandomExpression();
                _blinkExpression.Frequency = BlinkFrequency;
                _blinkExpression.ChangePerSecond = BlinkSpeed;
                _weights[Eyes_Shut] = _blinkExpression;

                _lookExpression = new RandomExpression();
                _lookExpression.Frequency = 0.2f;
                RandomizeLookExpression();
            }
        }

        float SampleWave(float normalizedTalkLevel, float phaseShift)
        {
            var time = Time.time;
            // The sine is clamped to its positive half and raised to SpeakStyle, so higher values
            // give shorter, sharper openings; with SpeakStrength 1.5 the result can exceed 1 and
            // is capped by the weight's 0-to-1 clamp.
            return normalizedTalkLevel * SpeakStrength * Mathf.Pow(Mathf.Clamp01(Mathf.Sin(time * SpeakSpeed + phaseShift)), SpeakStyle);
        }

        public void Update()
        {
            if (Mathf.Approximately(Time.timeScale, 0))
                return;

            if (_blinkExpression == null)
                return;

            float _deltaTime = Time.deltaTime;

			_blinkExpression.Update (_deltaTime);

			if (LookVariationCount > 0)
			{
				float lastLookVariation = _lookExpression.Value;
				_lookExpression.Update (_deltaTime);

				// A new glance is chosen only when the current one has just returned to zero.
				if (lastLookVariation > 0 && _lookExpression.Value == 0)
					RandomizeLookExpression ();
			}
        }

		void RandomizeLookExpression()
		{
			if (!(LookVariationCount > 0))
				return;

			for (int i = 0; i < LookVariationCount; ++i)
				_weights.Remove (Look_Variation_Start + i);

			// Integer Random.Range excludes its upper bound, so this steps forward by 1 or 2 and
			// wraps; with three variations, 2 moves to 0 or 1.
			_currentLookVariation += Random.Range(1, 3);
			_currentLookVariation %= LookVariationCount;
			
			_lookExpression.ChangePerSecond = Random.Range (1.5f, 2.5f);
			_lookExpression.Duration = Random.Range (0.8f, 1.6f);

			_weights[Look_Variation_Start + _currentLookVariation] = _lookExpression;
		}

        public void LateUpdate()
        {
            if (Mathf.Approximately(Time.timeScale, 0))
                return;

            if (_blinkExpression == null)
                return;

			if (DEBUG_Expression >= 0)
			{
				// A non-negative DEBUG_Expression shows only that expression at full weight and
				// skips the normal weights.
				_expressions[DEBUG_Expression].Apply (1);
				return;
			}

            if (_speaker != null)
            {
                var deltaTime = Time.deltaTime;
                var mouthAmp = Normalize(_speaker.GetCurrentAudioLevel());

                // The four shapes are a quarter period apart, so while speaking the mouth cycles
                // through M, A, E and O.
                _weights[Phoneme_M].Change(SampleWave(mouthAmp, 0), deltaTime);
                _weights[Phoneme_A].Change(SampleWave(mouthAmp, Mathf.PI * 0.5f), deltaTime);
                _weights[Phoneme_E].Change(SampleWave(mouthAmp, Mathf.PI * 1.0f), deltaTime);
                _weights[Phoneme_O].Change(SampleWave(mouthAmp, Mathf.PI * 1.5f), deltaTime);

            }


            foreach (var value in _weights)
            {
                _expressions[value.Key].Apply(value.Value.Value);
            }
        }
        #endregion
    }
}
