/*
 * Reads facial expressions from binary bone-animation data and applies them additively to a
 * skeleton. Load parses every frame into an Expression keyed by bone name. Localize then treats
 * frame 0 as the reference pose, removes it, turns every other expression into per-bone offsets
 * from it, and binds each noticeably changed bone to the Transform of that name under the root
 * bone. Apply adds a weighted share of those offsets to the bones' current local pose, so results
 * stack on whatever pose the bones already have.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Text;
using Debug = UnityEngine.Debug;

namespace GalsaNia.UnityPlugins.Game.Util
{
	public class FacialExpressionSet
	{
		public class Frame
		{
			public Quaternion Rotation = new Quaternion();
			public Vector3 Position = new Vector3();

			// only used internally, can be null
			public Transform Target = null;
		}

		public class Expression
		{
			public Dictionary<string, Frame> _frames = new Dictionary<string, Frame>();

			public IEnumerable<string> Bones { get { return _frames.Keys; } }

			/// <summary>
			/// Reading a bone that has no frame creates an empty one, so lookups never return null
			/// but do add entries.
			/// </summary>
			public Frame this[string boneName]
			{
				get
				{
					if(!_frames.ContainsKey(boneName) || _frames[boneName] == null)
						_frames[boneName] = new Frame();
					return _frames[boneName];
				}
			}

			public void Apply(float weight)
			{
				// Zero weight changes nothing; with weight 0.5 each bone moves half its offset and
				// turns halfway along the slerp from identity.
				if(weight == 0)
					return;

				foreach(var frame in _frames.Values) {
					if(frame.Target == null)
						continue;

					var p = Vector3.Lerp(Vector3.zero, frame.Position, weight);
					var r = Quaternion.Slerp(Quaternion.identity, frame.Rotation, weight);

					frame.Target.localPosition += p;
					frame.Target.localRotation *= r;
				}
			}
		}

		private List<Expression> _expressions = new List<Expression>();
		private Expression _reference = null;
		private Dictionary<string, Transform> _boneCache = new Dictionary<string, Transform>();

		public Expression this[int index]
		{
			get
			{
				// Missing indexes are filled by inserting; the parsers request frames in order 0,
				// 1, 2 and so on, so each new index equals Count.
				if(_expressions.Count <= index || _expressions[index] == null)
					_expressions.Insert(index, new Expression());
				return _expressions[index];
			}
		}

		public void Load(byte[] binary, Transform rootBone)
		{
			using(var reader = new BinaryReader(new MemoryStream(binary), Encoding.ASCII)) {
				Parse(reader);
			}
			// Localize reads expression 0, so the data must contain at least one frame.
			Localize(rootBone);
		}

		void ParseXAFMatrix(BinaryReader reader, ref Matrix4x4 mtx)
		{
			mtx.m00 = reader.ReadSingle();
			mtx.m10 = -reader.ReadSingle();
			mtx.m20 = -reader.ReadSingle();

			mtx.m01 = -reader.ReadSingle();
			mtx.m11 = reader.ReadSingle();
			mtx.m21 = reader.ReadSingle();

			mtx.m02 = -reader.ReadSingle();
			mtx.m12 = reader.ReadSingle();
			mtx.m22 = reader.ReadSingle();

			// Twelve floats fill the rotation columns and then the translation; selected entries
			// are negated to mirror axes, and the translation is divided by 100.
			mtx.m03 = -reader.ReadSingle() / 100;
			mtx.m13 = reader.ReadSingle() / 100;
			mtx.m23 = reader.ReadSingle() / 100;
		}

		void ParseXAFScale(BinaryReader reader, ref Vector3 scale)
		{
			scale.x = reader.ReadSingle();
			scale.y = reader.ReadSingle();
			scale.z = reader.ReadSingle();
		}

		void ParseXAF(BinaryReader reader)
		{
			var sw = new System.Diagnostics.Stopwatch();
			sw.Start();
			var bone = "";
			var frames = 0;
			var bones = -1;
			var matrix = Matrix4x4.identity;
			var scale = Vector3.one;
			// Reading stops at the end of the stream, where PeekChar returns -1, or at a zero
			// byte.
			while(reader.PeekChar() > 0) {
				++bones;

				var nameLength = reader.ReadInt32();
				bone = new string(reader.ReadChars(nameLength));
				frames = reader.ReadInt32();

				for(var i = 0; i < frames; ++i) {
					var frame = this[i][bone];

					ParseXAFMatrix(reader, ref matrix);
					// Column 3 holds the translation; columns 2 and 1 serve as the forward and up
					// directions for the rotation.
					frame.Position = matrix.GetColumn(3);
					frame.Rotation = Quaternion.LookRotation(matrix.GetColumn(2), matrix.GetColumn(1));
				}
			}
			sw.Stop();
			Debug.Log(String.Format("Loaded {1} frames of {0} bones in {2} ms.", bones, frames, sw.ElapsedMilliseconds));
		}

		Vector3 ParseTranslation(BinaryReader reader)
		{
			const float f = 0.01f;
			float x = reader.ReadSingle() * f;
			float y = reader.ReadSingle() * f;
			float z = reader.ReadSingle() * f;
			// Values are scaled by 0.01, so a stored 150 becomes 1.5, and X is negated to mirror
			// that axis.
			return new Vector3(-x, y, z);
		}

		Quaternion ParseRotation(BinaryReader reader) {
			float x = reader.ReadSingle();
			float y = reader.ReadSingle();
			float z = reader.ReadSingle();
			// Angles are in degrees with Y and Z negated; the X rotation is applied first, then Y,
			// then Z.
			return Quaternion.Euler(0, 0, -z) * Quaternion.Euler(0, -y, 0) * Quaternion.Euler(x, 0, 0);
		}

		void Parse(BinaryReader reader)
		{
			var sw = new Stopwatch();
			sw.Start();
			var bone = "";
			var frames = 0;
			var bones = -1;
			while(reader.PeekChar() > 0) {
				++bones;
				// Each record is a 16-bit name length, that many ASCII characters, a 16-bit frame
				// count, then six floats per frame: translation first, then rotation angles.
				var nameLength = reader.ReadInt16();
				bone = new string(reader.ReadChars(nameLength));
				frames = reader.ReadInt16();

				for(var i = 0; i < frames; ++i) {
					var frame = this[i][bone];
					frame.Position = ParseTranslation(reader);
					frame.Rotation = ParseRotation(reader);
				}
			}
			sw.Stop();
			Debug.Log(String.Format("Loaded {1} frames of {0} bones in {2} ms.", bones, frames, sw.ElapsedMilliseconds));
		}

		void Localize(Transform rootBone)
		{
			BuildBoneCache(rootBone);

			_reference = _expressions[0];
			_expressions.Remove(_reference);

			foreach(var expression in _expressions) {
				foreach(var bone in expression.Bones) {
					var frame = expression[bone];
					if(!_reference.Bones.Contains(bone)) {
						Debug.LogWarning("Bone " + bone + " missing in reference!");
						continue;
					}
					var reference = _reference[bone];

					if(!_boneCache.ContainsKey(bone)) {
						Debug.LogWarning("Bone " + bone + " missing in skelleton!");
						continue;
					}

					// Offsets are relative to the reference: position by subtraction, rotation by
					// multiplying with the inverse of the reference rotation.
					frame.Position -= reference.Position;
					frame.Rotation = Quaternion.Inverse(reference.Rotation) * frame.Rotation;

					var hasPosition = frame.Position.magnitude > 0.001f;
					// Bones with no real change keep a null Target, so Apply skips them; a bone
					// also stays unbound when it is missing from the reference or from the
					// skeleton.
					var hasRotation = frame.Rotation.w != 1;
					if(hasPosition || hasRotation) {
						frame.Target = _boneCache[bone];
					}
				}
			}

			_boneCache.Clear();
		}

		void BuildBoneCache(Transform rootBone)
		{
			_boneCache.Clear();
			AddBoneCacheRecursive(rootBone);
		}

		void AddBoneCacheRecursive(Transform transform)
		{
			// Bones are keyed by name, so a later transform with a duplicate name replaces an
			// earlier one.
			_boneCache[transform.name] = transform;
			foreach(Transform subtrans in transform) {
				AddBoneCacheRecursive(subtrans);
			}
		}
	}
}
