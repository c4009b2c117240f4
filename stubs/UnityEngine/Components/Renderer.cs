// Stand-in for UnityEngine's renderer components (Renderer family, MeshFilter, Sprite, particles): bookkeeping only.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] _materials = new Material[0];
		bool _instanced;

		public bool enabled { get; set; } = true;
		public bool castShadows { get; set; } = true;
		public bool receiveShadows { get; set; } = true;

		public Material sharedMaterial
		{
			get { return _materials.Length > 0 ? _materials[0] : null; }
			set { if (_materials.Length == 0) _materials = new Material[1]; _materials[0] = value; _instanced = false; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])_materials.Clone(); }
			set { _materials = value != null ? (Material[])value.Clone() : new Material[0]; _instanced = false; }
		}

		public Material material
		{
			get { Instance(); return sharedMaterial; }
			set { sharedMaterial = value; _instanced = true; }
		}

		// Unity hands out a per-renderer copy of the shared materials on first access of material
		void Instance()
		{
			if (_instanced) return;
			_instanced = true;
			for (int i = 0; i < _materials.Length; i++)
				if (_materials[i] != null) _materials[i] = new Material(_materials[i]) { name = _materials[i].name + " (Instance)" };
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }

		/// <summary>
		/// Copies sharedMesh as it stands, with no skinning applied, while Unity's BakeMesh writes
		/// the mesh in its current skinned pose.
		/// </summary>
		public void BakeMesh(Mesh mesh)
		{
			mesh.Clear();
			if (sharedMesh != null) mesh.CopyFrom(sharedMesh);
		}
	}

	public class LineRenderer : Renderer
	{
		Vector3[] _positions = new Vector3[0];
		float _startWidth = 1f, _endWidth = 1f;

		public bool useWorldSpace { get; set; } = true;

		public void SetVertexCount(int count) { System.Array.Resize(ref _positions, count); }
		public void SetPosition(int index, Vector3 position) { _positions[index] = position; }
		public void SetWidth(float start, float end) { _startWidth = start; _endWidth = end; }
	}

	public sealed class Sprite : Object { }

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
	}

	public sealed class MeshFilter : Component
	{
		Mesh _mesh;
		bool _instanced;

		public Mesh sharedMesh { get { return _mesh; } set { _mesh = value; _instanced = false; } }

		public Mesh mesh
		{
			// With no mesh set, this stub returns null, whereas Unity creates an empty mesh and
			// assigns it.
			get
			{
				if (!_instanced && _mesh != null) { _mesh = _mesh.Copy(); _instanced = true; }
				return _mesh;
			}
			set { _mesh = value; _instanced = true; }
		}
	}

	public sealed class ParticleSystem : Component
	{
		bool _playing;

		public bool enableEmission { get; set; } = true;
		public bool isPlaying { get { return _playing; } }

		public void Play() { _playing = true; }
	}

	public class ParticleEmitter : Component
	{
		public bool enabled { get; set; } = true;
	}
}
