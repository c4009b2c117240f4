/*
 * Blends child animation nodes by a single TweenValue. Each child is registered with a key value,
 * and AddWeight first aligns all children to the latest playback time, then splits the parent
 * weight between the two children whose keys bracket TweenValue. Other calls are forwarded to
 * every child.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.SceneObjects.Animation
{
	public class AnimationMultiTweener : IAnimationTreeNode
	{
		public class TweenEntry
		{
			public IAnimationTreeNode Node;
			public float Value;
		}

		public float TweenValue = 0;

		protected List<TweenEntry> _tweenEntries = new List<TweenEntry>();


		public AnimationMultiTweener (UnityEngine.Animation anim) 
			: base (anim)
		{

		}

		public TweenEntry Add(IAnimationTreeNode node, float value)
		{
			TweenEntry entry = new TweenEntry();
			entry.Node = node;
			entry.Value = value;
			_tweenEntries.Add(entry);
			return entry;
		}

		public override void ClearWeight ()
		{
			foreach (TweenEntry entry in _tweenEntries)
				entry.Node.ClearWeight();
		}
	
		/// <summary>
		/// For example, with keys 0 and 1 and a TweenValue of 0.25, t is 0.25, so the key-0 node
		/// gets 0.75 of the weight and the key-1 node 0.25. An exact key match gives that node all
		/// of it, while a value outside the keys, or an empty list, logs an error and adds no
		/// weight.
		/// </summary>
		public override void AddWeight (float parentWeight)
		{
			SyncTime();
			TweenEntry a = null;
			TweenEntry b = null;
			foreach (TweenEntry entry in _tweenEntries)
			{
				if(entry.Value <= TweenValue && (a == null || entry.Value > a.Value))
					a = entry;
				if(entry.Value >= TweenValue && (b == null || entry.Value < b.Value))
					b = entry;
			}
			if(a == null || b == null)
			{
				Debug.LogError("Multitweener misses sufficient Animation for TweenValue " + TweenValue);
				return;
			}

			if (a.Value == b.Value)
			{
				b.Node.AddWeight(parentWeight);
			} 
			else
			{
				float t = (TweenValue - a.Value) / (b.Value - a.Value);
				a.Node.AddWeight((1 - t) * parentWeight);
				b.Node.AddWeight(t * parentWeight);
			}
		}

		/// <summary>
		/// Moves every child to the largest current time so the bracketing nodes stay in step.
		/// </summary>
		private void SyncTime()
		{
			float maxTime = 0;
			foreach (TweenEntry entry in _tweenEntries)
				maxTime = Math.Max(entry.Node.GetCurrentTime(), maxTime);
			foreach(TweenEntry entry in _tweenEntries)
				entry.Node.SetCurrentTime(maxTime);
		}

		/// <summary>
		/// The first child's time stands for all of them, since SyncTime keeps them equal.
		/// </summary>
		public override float GetCurrentTime()
		{
			if(_tweenEntries.Count > 0)
				return _tweenEntries[0].Node.GetCurrentTime();
			else
				return 0;
		}

		public override void SetCurrentTime(float time)
		{
			foreach(TweenEntry entry in _tweenEntries)
				entry.Node.SetCurrentTime(time);
		}

		public override void SetEnabled(bool enabled)
		{
			foreach(TweenEntry entry in _tweenEntries)
				entry.Node.SetEnabled(enabled);
		}

		public override bool IsPlaying()
		{
			foreach(TweenEntry entry in _tweenEntries)
				if(entry.Node.IsPlaying())
					return true;
			return false;
		}
	}
}
