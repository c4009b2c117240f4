/*
 * Poses a character's facial bones each frame from recorded keyframes read out of a binary
 * TextAsset. AsyncAwake parses a reference pose and numbered expression poses, spreading the work
 * across frames. It then turns each expression into an offset from the reference before setting
 * _initialized. Update fills ExpressionWeights: emotion weights eased toward a target, talk
 * weights from the Speaker's normalized audio level shaped by four phase-shifted sine waves, a
 * blink weight and a hair-fix weight. LateUpdate restores reference poses for the chosen bones and
 * then adds every positively weighted expression onto the bones. Speaker must be assigned once
 * initialization finishes.
 */
using UnityEngine;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using GalsaNia.UnityPlugins.Game.Behaviours.Character;
using System;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	[AddComponentMenu( "GalsaNia/Character/Facial Expression" )]
	[Obsolete( "DEPRECATED - DONT USE IN BOUT2" )]
	public class FacialExpressionController : MonoBehaviour
	{
		/// <summary>
		/// One bone's local pose in a keyframe; a null Target makes every apply and localize loop
		/// skip it.
		/// </summary>
		public class Frame
		{
			public Quaternion	Rotation	= new Quaternion();
			public Vector3		Position	= new Vector3();
			public Vector3		Scale		= new Vector3();
			public Transform	Target		= null;
		}
		/// <summary>
		/// KeyframeShift is the index of the first of four talk slots in ExpressionWeights; the
		/// slot just before it gets the emotion's remaining weight.
		/// </summary>
		[Serializable]
		public class Emotion
		{
			public string	Name;
			public int		KeyframeShift;
			public float	Weight;
			public float	CurrentWeight;
		}
		public class BonePoses:Dictionary<string,Frame>{}
		
		/// <summary>
		/// Each bone keyframe is 15 floats: a 3x3 rotation, a translation and a scale. At 4 bytes
		/// each that is the 60 bytes skipped for blacklisted bones.
		/// </summary>
		const int	BLOCK_SIZE			= 15;

		public TextAsset							ExpressionSource	= null;
		public List<Emotion>						Emotions			= new List<Emotion>();
		public Emotion								_currentEmotion		= null;
		public List<string>							_boneBlackList		= new List<string>();
		/// <summary>
		/// Index i lines up with ExpressionWeights[i]; GetFrame grows both lists together.
		/// </summary>
		private List<BonePoses>						_expressions		= new List<BonePoses>();
		/// <summary>
		/// Reference pose, stored as keyframe index -1 by GetFrame.
		/// </summary>
		private BonePoses							_reference			= new BonePoses();
		public List<string>							_boneForceRefList	= new List<string>();
		public List<float>							ExpressionWeights	= new List<float>();
		
		public XmlDocument							_doc;

		public	bool	DoSetExpression				= true;
		public	bool	DoForceReference			= false;
		public	bool	DoTalk						= true;
		public	bool	DoBlink						= true;
		public	bool	DoEyeMotion					= true;
		public	bool	DoHairFix					= true;
		public	bool	DoHeadMotion				= true;
		public	bool	PauseUpdates				= false;
		private bool	_initialized				= false;
		public float	MoodSpeed					= 5;
		public float	SpeakSpeed					= 3;
		public float	BlinkSpeed					= 1;
		public float	BlinkFrequency				= 0.05f;
		public float	SpeakStyle					= 3;
		public float	DEBUG_SpeachMaxRms			= 0;
		public float	DEBUG_SpeachAvgRms			= 0;
		
		private float	_eyeBlink					= 0;
		private int		_NumBoneModifications 		= 0;
		private float	_talkLevel					= 0;
		public string	CurrentEmotion				= "";
		
		/// <summary>
		/// Running sum and count of audio levels above the 0.05 threshold, used by Normalize.
		/// </summary>
		private float	_sampleSum					= 0;
		private float	_sampleCount				= 0;
		
		public bool IsTalking
		{
			get
			{
				return _talkLevel > 0;
			}
		}
		
		public ISpeachProvider Speaker;
		public void SetEmotion(string emotion)
		{
			CurrentEmotion = emotion;
		}
		
		/// <summary>
		/// Levels above 0.05 update the running average and maximum, and the result is level /
		/// max(max, 3*avg). Example from the initial state: 0.2 gives sum 0.2, count 1, avg 0.2,
		/// max 0.2, so it returns 0.2/0.6 ≈ 0.33. A quiet level restarts the history from the
		/// current average and is returned unchanged.
		/// </summary>
		public float Normalize(float currentTalkLevel)
		{	
			if(currentTalkLevel > 0.05f)
			{
				_sampleSum			+= currentTalkLevel;
				_sampleCount++;
				
				DEBUG_SpeachAvgRms 	= _sampleSum/_sampleCount;
				DEBUG_SpeachMaxRms 	= Math.Max(currentTalkLevel,DEBUG_SpeachMaxRms);
			
				return currentTalkLevel/Mathf.Max(DEBUG_SpeachMaxRms, 3*DEBUG_SpeachAvgRms);
			}
			else
			{
				_sampleCount		= 1;
				_sampleSum			= DEBUG_SpeachAvgRms;
				DEBUG_SpeachMaxRms 	= DEBUG_SpeachAvgRms;
				return currentTalkLevel;
			}
		}
		public void Update ()
		{
			// Nothing runs before AsyncAwake completes. ExpressionWeights stays empty when no
			// asset was loaded.
			if ( !_initialized ) return;
			if ( PauseUpdates ) return;
			if ( ExpressionWeights.Count == 0 ) return;
			
			var currentTime		= Time.time;
			var deltaTime		= Time.deltaTime;
			
			_talkLevel	= Normalize( Speaker.GetCurrentAudioLevel() );
			
			// The four waves are a quarter period apart and clamped to [0,1], so at any moment at
			// most two are nonzero. Raising them to SpeakStyle sharpens their peaks.
			float u1	= Mathf.Clamp01( Mathf.Pow(Mathf.Clamp01((float)Mathf.Sin(currentTime*4*SpeakSpeed))			, SpeakStyle) );
			float u2	= Mathf.Clamp01( Mathf.Pow(Mathf.Clamp01((float)Mathf.Sin(currentTime*4*SpeakSpeed + Mathf.PI/2))	, SpeakStyle) );
			float u3	= Mathf.Clamp01( Mathf.Pow(Mathf.Clamp01((float)Mathf.Sin(currentTime*4*SpeakSpeed + Mathf.PI))	, SpeakStyle) );
			float u4	= Mathf.Clamp01( Mathf.Pow(Mathf.Clamp01((float)Mathf.Sin(currentTime*4*SpeakSpeed + Mathf.PI*3/2)), SpeakStyle) );
			
			Emotion currentEmotion;
			// With no emotions configured, one named Default with weight 1 and KeyframeShift 0 is
			// added.
			if(Emotions.Count == 0)
			{
				currentEmotion				= new Emotion();
				currentEmotion.Name			= "Default";
				currentEmotion.Weight		= 1;
				Emotions.Add(currentEmotion);
			}
			// A CurrentEmotion that matches no Name falls back to the first emotion.
			Emotion activeEmotion			= Emotions.Find( emo => emo.Name == CurrentEmotion );
			if(activeEmotion==null) activeEmotion = Emotions[0];
				
			foreach(Emotion emotion in Emotions)
			{
				currentEmotion				= emotion;
				
				float expected				= currentEmotion == activeEmotion ? currentEmotion.Weight : 0;
				float current				= currentEmotion.CurrentWeight;
				if(expected != current)
				{
					// Moves CurrentWeight toward its target by at most deltaTime*MoodSpeed per
					// frame. With MoodSpeed 5 and deltaTime 0.02, that is 0.1 per frame, so 0 to 1
					// takes 10 frames.
					float diff				= Mathf.Clamp(expected-current,-deltaTime*MoodSpeed,deltaTime*MoodSpeed);
					current					= Mathf.Clamp( current + diff,0,currentEmotion.Weight);
					currentEmotion.CurrentWeight	= current;
				}
				
				// Every frame, this clears the slots from KeyframeShift-1 up to the fixed index 4,
				// so ExpressionWeights needs at least five entries.
				for(int i=currentEmotion.KeyframeShift-1;i<=4; ++i)
				{
					if (i >= 0) ExpressionWeights[i] = 0;
				}
			}
			if(DoTalk)
			{
				foreach(Emotion emotion in Emotions)
				{
					currentEmotion			= emotion;
					var	block				= currentEmotion.KeyframeShift;
					// The four talk slots share the talk level scaled by the emotion's weight. The
					// rest slot gets what remains: with weight 1, talk 0.5 and u1+u2+u3+u4 = 1, it
					// gets 0.5.
					if(currentEmotion.CurrentWeight > 0)
					{
						float level			= _talkLevel*currentEmotion.CurrentWeight;
						ExpressionWeights[block]	= level*u1;
						ExpressionWeights[1+block]	= level*u2;
						ExpressionWeights[2+block]	= level*u3;
						ExpressionWeights[3+block]	= level*u4;
						if (block > 0) ExpressionWeights[block-1]	= currentEmotion.CurrentWeight - level*(u1+u2+u3+u4);
					}
				}
			}
			if(DoBlink)
			{
				// The timer grows at BlinkSpeed and resets to a random value in [-BlinkSpeed, 0]
				// once it passes BlinkSpeed/BlinkFrequency (20 with the defaults). The weight
				// rises from 0 at 0.05 to 1 at 0.25, then falls to 0 at about 0.58. With the
				// defaults, that gives a blink of about half a second roughly every 20 seconds.
				_eyeBlink			+= Time.deltaTime * BlinkSpeed;
				if (_eyeBlink * BlinkFrequency > BlinkSpeed) _eyeBlink = -UnityEngine.Random.value * BlinkSpeed;
				float OpenEyes		= Mathf.Min(1,Mathf.Max(1-(_eyeBlink-0.25f)*3,0));
				float ShutEyes		= Mathf.Min(1,Mathf.Max((_eyeBlink-0.05f)*5,0));
				
				float eyeWeight		= OpenEyes*ShutEyes; // Combined Blink value
				// Slot 6 is blink and slot 7 is hair fix; both are written only when the list is
				// long enough.
				if (ExpressionWeights.Count > 6) ExpressionWeights[6] = eyeWeight; // blink
			}
			if(DoHairFix && ExpressionWeights.Count > 7)
			{
				ExpressionWeights[7] = 1;
			}
			else if (!DoHairFix && ExpressionWeights.Count > 7)
			{
				ExpressionWeights[7] = 0;
			}
		}
		public void LateUpdate ()
		{
			if ( !_initialized ) return;
			if(DoSetExpression)
			{
				// Restoring the reference first keeps additive offsets from stacking across frames
				// for the restored bones. Other bones receive the offsets on top of whatever local
				// pose they currently hold.
				PrepareBones();
				
				_NumBoneModifications	= 0;
				// Only indices present in both lists are applied, and only for weights above zero.
				for(int e=Math.Min(_expressions.Count,ExpressionWeights.Count),i=0; i<e; i++)
				{
					if ( ExpressionWeights[i] > 0 ) AddExpression( _expressions[i], ExpressionWeights[i] );
				}
			}
		}
		void PrepareBones()
		{
			if(DoForceReference)
			{
				SetReference();
			}
			else
			{
				foreach(var boneName in _boneForceRefList)
				{
					SetReference( boneName );
				}
			}
		}
		void SetReference(string boneName)
		{
			if (_reference.ContainsKey(boneName))
			{
				Frame frame = _reference[boneName];
				if ( frame.Target == null ) return;
				frame.Target.localPosition = frame.Position;
				frame.Target.localRotation = frame.Rotation;
				frame.Target.localScale = frame.Scale;
			}
		}
		void SetReference()
		{
			foreach(KeyValuePair<string,Frame> entry in _reference)
			{
				if(entry.Value.Target == null) continue;
				entry.Value.Target.localPosition = entry.Value.Position;
				entry.Value.Target.localRotation = entry.Value.Rotation;
				entry.Value.Target.localScale = entry.Value.Scale;
			}
		}
		void AddExpression(BonePoses poses,float weight)
		{
			foreach(KeyValuePair<string,Frame> entry in poses)
			{
				if(entry.Value.Target == null) continue;
				// Position and rotation are stored as offsets, scaled by weight, then added to and
				// multiplied onto the current pose. Scale is absolute: it is lerped from the
				// current scale toward the stored one, so weight 0.5 moves halfway.
				Vector3	pos			= Vector3.Lerp(Vector3.zero, entry.Value.Position, weight);
				Quaternion	rot			= Quaternion.Slerp(Quaternion.identity, entry.Value.Rotation, weight);
				Vector3	scale		= Vector3.Lerp(entry.Value.Target.localScale, entry.Value.Scale, weight);
				
				entry.Value.Target.localPosition	+= pos;
				entry.Value.Target.localRotation	*= rot;
				entry.Value.Target.localScale		= scale;
				
				_NumBoneModifications++;
			}
		}
		
		/// <summary>
		/// This is a coroutine. The caller passes a running Stopwatch and a per-frame budget in
		/// milliseconds, and the loops yield WaitForEndOfFrame and restart the timer when the
		/// budget is exceeded. Without an asset it still sets _initialized.
		/// </summary>
		public IEnumerator AsyncAwake(Stopwatch frameTimer, int frameLoadDuration, bool forceGC)
		{
			if( ExpressionSource != null )
			{
				using (var reader	= new BinaryReader(new MemoryStream(ExpressionSource.bytes)))
				{
					// Parsing must finish first, because localizing reads the reference frames
					// that parsing creates.
					foreach (var val in Parse(reader,frameTimer,frameLoadDuration)) yield return val;
					foreach (var val in LocalizeExpressons(frameTimer,frameLoadDuration)) yield return val;
				}
				
				if(forceGC)
				{
				    System.GC.Collect();
				    System.GC.WaitForPendingFinalizers();
				}
			}
			_initialized = true;
		}
		/// <summary>
		/// Converts each expression frame into an offset from the reference: positions are
		/// subtracted and rotations become inverse(reference)*frame. Frames that move less than
		/// 0.001 and whose rotation w is exactly 1 lose their Target, so AddExpression skips them.
		/// </summary>
		IEnumerable LocalizeExpressons(Stopwatch frameTimer, int frameLoadDuration)
		{
			foreach(var pose in _expressions)
			{
				foreach(var keyvalue in pose)
				{
				    if (frameTimer.ElapsedMilliseconds > frameLoadDuration)
				    {
				        yield return new WaitForEndOfFrame();
				        frameTimer.Reset();
				        frameTimer.Start();
				    }

					if(keyvalue.Value.Target == null) continue;
					// The lookup succeeds for parsed bones, because each bone's first frame
					// creates its reference entry.
					var frameRef	= _reference[keyvalue.Key];
					var frame		= keyvalue.Value;
					
					frame.Position	-= frameRef.Position;
					frame.Rotation	= Quaternion.Inverse(frameRef.Rotation)*frame.Rotation;
					
					bool moved		= frame.Position.magnitude > 0.001f;
					bool rotated	= frame.Rotation.w != 1;
					
					if(!moved && !rotated)
					{
						LogFrame(frame.Position,frame.Rotation);
						frame.Target	= null;
					}
				}
			}
		}
		
		/// <summary>
		/// Index -1 returns or creates the reference frame. Other indices grow _expressions and
		/// ExpressionWeights until the index exists.
		/// </summary>
		Frame GetFrame(int i, string boneName)
		{
			if(i==-1)
			{
				if(!_reference.ContainsKey(boneName))
					_reference[boneName]	= new Frame();
				return _reference[boneName];
			}
			else
			{
				while(_expressions.Count < i+1)
				{
					_expressions.Add(new BonePoses());
					ExpressionWeights.Add(0);
				}
				
				if(!_expressions[i].ContainsKey(boneName))
					_expressions[i][boneName] = new Frame();
				
				return _expressions[i][boneName];
			}
		}
		
		/// <summary>
		/// Layout: an int32 record count, then for each record a length-prefixed bone name, an
		/// int32 frame count and 15 floats per frame. The first frame is the reference, and later
		/// frames are expressions 0, 1, and so on.
		/// </summary>
		IEnumerable Parse(BinaryReader reader, Stopwatch frameTimer, int frameLoadDuration)
		{
			UnityEngine.Debug.Log("Parsing Facial Expressions from *.baf...");
			string boneName = "";
			int bonesPerExpression	= 0;
			int numExpressions		= reader.ReadInt32();
			for(int e=0; e<numExpressions; e++)
			{
                if (frameTimer.ElapsedMilliseconds > frameLoadDuration)
                {
                    yield return new WaitForEndOfFrame();
                    frameTimer.Reset();
                    frameTimer.Start();
                }

				boneName			= new string(reader.ReadChars(bonesPerExpression=reader.ReadInt32()));
				bonesPerExpression	= reader.ReadInt32();
				if ( !_boneBlackList.Contains( boneName ) )
				{
					for(int b=0; b<bonesPerExpression; b++)
					{
						Frame frame		= GetFrame(b-1, boneName);
						Matrix4x4 mat 	= Matrix4x4.identity;
						Vector3 scale	= Vector3.one;
						int index		= 0;
						
						float[] valarr 	= new float[BLOCK_SIZE];
						for(int i=0;i<valarr.Length;i++)
						{
							valarr[i] = reader.ReadSingle();
						}
						// Negating these elements conjugates the matrix with a mirror on X,
						// converting between coordinate systems of opposite handedness.
						// Translation is also divided by 100.
						mat.m00 		= valarr[index++];
						mat.m10 		= -valarr[index++];
						mat.m20 		= -valarr[index++];
						
						mat.m01 		= -valarr[index++];
						mat.m11 		= valarr[index++];
						mat.m21 		= valarr[index++];
						
						mat.m02 		= -valarr[index++];
						mat.m12 		= valarr[index++];
						mat.m22 		= valarr[index++];
						
						mat.m03			= -valarr[index++]/100;
						mat.m13			= valarr[index++]/100;
						mat.m23			= valarr[index++]/100;
						
						scale.x 		= valarr[index++];
						scale.y 		= valarr[index++];
						scale.z 		= valarr[index++];
						
						frame.Position	= mat.GetColumn(3);
						// Rotation comes from the forward column (2) and up column (1) only.
						frame.Rotation	= Quaternion.LookRotation(mat.GetColumn(2), mat.GetColumn(1));
						frame.Scale		= scale;
						
						// Null when no child has that name; such frames are skipped when
						// localizing and applying.
						frame.Target 	= FindBoneRecursive( transform, boneName );
					}
				}
				else
				{
					// skip the binary frame
					reader.BaseStream.Position = reader.BaseStream.Position + 60 * bonesPerExpression;
				}
			}
		}
		
		/// <summary>
		/// Reads the same pose data from XML nodes. keyframeShift starts at -1, so each bone's
		/// first sample becomes its reference frame, and the scale comes from the ScaleXYZ sample
		/// with the same "t" value.
		/// </summary>
		void Parse(XmlNode root)
		{
			UnityEngine.Debug.Log("Parsing Facial Expressions..."+root.Name);
			foreach (XmlNode node in root.SelectNodes("Node"))
			{
				string boneName	= node.Attributes["name"].Value;
				if ( _boneBlackList.Contains( boneName ) ) continue;
				Transform bone	= FindBoneRecursive(transform,boneName);
				int keyframeShift	= -1;
				foreach (XmlNode samplenode in node.SelectNodes("Controller[@classOf=\"Position/Rotation/Scale\"]/Samples/MVal"))
				{
					Frame frame				= GetFrame(keyframeShift++,boneName);
					
					Matrix4x4 mat 	= Matrix4x4.identity;
					string[] valarr = ((string)samplenode.Attributes["v"].Value).Split(' ');
					int index		= 0;
					
					mat.m00 		= float.Parse(valarr[index++]);
					mat.m10 		= -float.Parse(valarr[index++]);
					mat.m20 		= -float.Parse(valarr[index++]);
					
					mat.m01 		= -float.Parse(valarr[index++]);
					mat.m11 		= float.Parse(valarr[index++]);
					mat.m21 		= float.Parse(valarr[index++]);
					
					mat.m02 		= -float.Parse(valarr[index++]);
					mat.m12 		= float.Parse(valarr[index++]);
					mat.m22 		= float.Parse(valarr[index++]);
					
					mat.m03			= -float.Parse(valarr[index++])/100;
					mat.m13			= float.Parse(valarr[index++])/100;
					mat.m23			= float.Parse(valarr[index++])/100;
					
					frame.Position	= mat.GetColumn(3);
					frame.Rotation	= Quaternion.LookRotation(mat.GetColumn(2), mat.GetColumn(1));
					frame.Scale		= GetBoneScale(((string)samplenode.Attributes["t"].Value),node);
					frame.Target	= bone;
				}
			}
		}
		
		/// <summary>
		/// Returns Vector3.zero when no scale sample has a matching "t".
		/// </summary>
		Vector3 GetBoneScale(string t, XmlNode boneNode)
		{
			Vector3 scale			= Vector3.zero;
			foreach (XmlElement element in boneNode.SelectNodes("Controller[@classOf=\"ScaleXYZ\"]/Samples/SVal"))
			{
				if( element.Attributes["t"].Value == t )
				{
					string[] valarr = ((string)element.Attributes["v"].Value).Split(' ');
					scale.x			= float.Parse(valarr[0]);
					scale.y			= float.Parse(valarr[1]);
					scale.z			= float.Parse(valarr[2]);
					break;
				}
			}
			return scale;
		}
		
		/// <summary>
		/// Depth-first search that returns the first descendant with that name; the starting
		/// transform itself is not compared.
		/// </summary>
		Transform FindBoneRecursive(Transform transform, string boneName)
		{
			foreach(Transform child in transform)
			{
				if(child.name == boneName) return child;
				Transform returnVal = FindBoneRecursive(child,boneName);
				if(returnVal != null) return returnVal;
			}
			return null;
		}
		
		private void LogFrame( Vector3 pos, Quaternion rot )
		{
		}
	}
}
