using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
	/// <summary>
	/// Records are kept in strictly increasing time order, and older entries are dropped once they
	/// fall outside the retention period.
	/// </summary>
	internal class ValueHistory
	{
		public float		_retentionPeriod = 1.0f;
		private Queue<ValueData> _recordings = new Queue<ValueData>();

		/// <summary>
		/// Initializes a new instance of the <see cref="ValueHistory"/> class.
		/// </summary>
		/// <param name="retentionPeriod">The retention period in seconds to keep the history</param>
		public ValueHistory(float retentionPeriod)
		{
			_retentionPeriod = retentionPeriod;
		}

		/// <summary>
		/// Gets the last mean value.
		/// </summary>
		/// <param name="t">The value at time t</param>
		/// <returns>the last mean value</returns>
		public float GetValue(float t)
		{
			return GetMean(t, t);
		}

		/// <summary>
		/// Gets the mean.
		/// </summary>
		/// <param name="t1">The start of the interval</param>
		/// <param name="t2">The end of interval</param>
		/// <returns>the mean value between t1 and t2</returns>
		public float GetMean(float t1, float t2)
		{
			ValueData lastHistoryRecord = null;
			float mean = 0;

			// Consecutive records form linear segments. Each segment is weighted by the share of
			// [t1, t2] it covers. Fewer than two records, or no overlapping segment, gives 0.
			foreach (ValueData historyRecord in _recordings)
			{
				if (lastHistoryRecord != null)
				{
					// Segments that lie wholly outside the interval add nothing.
					if (historyRecord.Time < t1 || lastHistoryRecord.Time > t2)
					{
						lastHistoryRecord = historyRecord;
						continue;
					}


					// get the interpolated value at the desired points
					float historyRecord1_t = Math.Max(lastHistoryRecord.Time, t1);
					float historyRecord2_t = Math.Min(historyRecord.Time, t2);

					float a = lastHistoryRecord.Value;
					float b = historyRecord.Value - a;

					// On a linear segment, the value at the midpoint times the length equals the
					// exact integral. Records (0,0) and (1,2) over [0,1] give midpoint 0.5, value
					// 1 and mean 1.
					float x = (historyRecord2_t + historyRecord1_t) * 0.5f;
					// The divisor is never zero, because Record rejects non-increasing times.
					float xa = (x - lastHistoryRecord.Time) / (historyRecord.Time - lastHistoryRecord.Time);

					float interpolatedValue = a + xa * b;

					if (t2 > t1)
					{
						//N.B.: the average value is an average of a integrated value, not a sum
						float c = (historyRecord2_t - historyRecord1_t) / (t2 - t1);
						mean += c * interpolatedValue;
					}
					else
					{
						// no interval, return value
						return interpolatedValue;
					}
				}

				lastHistoryRecord = historyRecord;
			}

			return mean;
		}

		/// <summary>
		/// Gets the current value.
		/// </summary>
		/// <value>The current value.</value>
		public float Current
		{
			// Last() throws on an empty history.
			get { return GetValue(_recordings.Last().Time); }
		}

		/// <summary>
		/// Gets the average value.
		/// </summary>
		/// <value>The average value.</value>
		public float Average
		{
			// First() and Last() throw on an empty history, unlike Max and Min, which return 0.
			get { return GetMean(_recordings.First().Time, _recordings.Last().Time); }
		}

		/// <summary>
		/// Gets the maximum value.
		/// </summary>
		/// <value>The maximum value.</value>
		public float Max
		{
			get { return _recordings.Any()
				? _recordings.OrderByDescending(vd => vd.Value).First().Value
				: 0;
			}
		}

		/// <summary>
		/// Gets the minimum value.
		/// </summary>
		/// <value>The minimum value.</value>
		public float Min
		{
			get { return _recordings.Any()
				? _recordings.OrderBy(vd => vd.Value).First().Value
				: 0;
			}
		}

		/// <summary>
		/// Clears all records.
		/// </summary>
		public void Clear()
		{
			_recordings.Clear();
		}

		/// <summary>
		/// Records the specified value.
		/// </summary>
		/// <param name="value">The value.</param>
		public void Record(float value)
		{
			ValueData valueData = new ValueData(value, Time.timeSinceLevelLoad);

			// Time.timeSinceLevelLoad is the same for the whole frame, so a second Record in one
			// frame is dropped with an error.
			if (_recordings.Any() && (valueData.Time <= _recordings.Last().Time))
			{
				ValueData last = _recordings.Last();
				string last_time = last.Time.ToString("0.00000");
				string new_time = valueData.Time.ToString("0.00000");

				Debug.LogError("Dropping ValueData. " + last_time + " <= " + new_time);
			}
			else
			{
				_recordings.Enqueue(valueData);
				DropObsoleteEntries(Time.timeSinceLevelLoad);
			}
		}

		/// <summary>
		/// Drops the obsolete entries.
		/// </summary>
		/// <param name="time">The time.</param>
		private void DropObsoleteEntries(float time)
		{
			// With a retention of 1 and a time of 5.3, entries older than 4.3 are dequeued.
			while (_recordings.Count > 0 && _recordings.Peek().Time < time - _retentionPeriod)
				_recordings.Dequeue();
		}

		/// <summary>
		/// ValueData
		/// </summary>
		private class ValueData
		{
			public float Time;
			public float Value;

			/// <summary>
			/// Initializes a new instance of the <see cref="ValueData"/> class.
			/// </summary>
			/// <param name="value">The value.</param>
			/// <param name="time">The time.</param>
			public ValueData(float value, float time)
			{
				Time = time;
				Value = value;
			}
		}

	}
}
