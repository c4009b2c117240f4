/*
 * Animates a falling stream as a line. Each molecule moves from the transform along the flattened
 * forward, its height following -steepness·(t−offset.x)² + offset.y clamped at cutoff, and its
 * position becomes one LineRenderer vertex. A molecule older than lifeTime respawns at the
 * transform and takes vertex 0 while the others shift up one.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	[RequireComponent(typeof(LineRenderer))]
	public class WaterStream : MonoBehaviour
	{
		public int numberMolecules = 0;
		public float lifeTime = 0;
		public float steepness = 0;
		public float thickness = 0;
		public float cutoff = 0;

		private class Molecule
		{
			public Vector3 startPosition;
			public Vector3 position;
			public Vector3 offset;
			public Vector3 direction;
			public float size;
			public float t;
			public int index;
		}

		private List<Molecule> _molecules = null;

		private void Start()
		{
			LineRenderer line = GetComponent<LineRenderer>();
			line.SetVertexCount(numberMolecules);
			line.SetWidth(thickness, thickness);

			_molecules = new List<Molecule>();
			for (int i = 0; i < numberMolecules; ++i)
			{
				Molecule m = new Molecule();
				// Ages are spread evenly over the lifetime; e.g. 5 molecules and lifeTime 2 give
				// 0, 0.5, 1, 1.5, 2.
				m.t = (i / (numberMolecules - 1.0f)) * lifeTime;
				m.direction = transform.forward;
				m.direction.y = 0;
				m.direction.Normalize();
				m.size = 0;
				m.index = i;

				_molecules.Add(m);
			}
		}

		private void Update()
		{
			LineRenderer line = GetComponent<LineRenderer>();

			for (int i = _molecules.Count - 1; i >= 0; --i)
			{
				Molecule molecule = _molecules[i];
				float t = (molecule.t - molecule.offset.x);
				molecule.position = molecule.startPosition + new Vector3(0, -1 * (t * t * steepness) + molecule.offset.y, 0) + molecule.direction * molecule.t;
				molecule.size = (molecule.position.y < cutoff) ? (0) : (molecule.size);
				molecule.position.y = (molecule.position.y < cutoff) ? (cutoff) : (molecule.position.y);
				// Indices beyond the vertex count are not written.
				if (molecule.index < _molecules.Count)
					line.SetPosition(molecule.index, molecule.position);
				molecule.t += Time.deltaTime;

				if (molecule.t > lifeTime)
				{
					molecule.direction = transform.forward;
					molecule.direction.y = 0;
					molecule.direction.Normalize();
					float a = Vector3.Dot(molecule.direction, transform.forward);
					float b = Vector3.Dot(Vector3.up, transform.forward);

					// Places the apex so the slope at t = 0, 2·steepness·t1, equals b/a, the
					// forward's rise over run; t2 falls back to 0.1 when the forward is nearly
					// vertical.
					float t2 = Mathf.Approximately(a, 0) ? (0.1f) : (b / a);
					float t1 = (t2 / 2 / steepness);
					float h = t1 * t1;

					// Subtracting lifeTime keeps the overshoot, so respawn timing does not drift.
					molecule.t -= lifeTime;
					molecule.offset = new Vector3(t1, h, 0);
					molecule.size = (b < 0) ? (b) : (0);
					molecule.position = molecule.startPosition = transform.position;
					molecule.index = -1;
					for (int j = 0; j < _molecules.Count; ++j)
					{
						_molecules[j].index++;
					}
				}
			}
		}

		private void OnDrawGizmos()
		{
			if (_molecules != null)
			{
				foreach (Molecule molecule in _molecules)
				{
					Gizmos.color = Color.cyan;
					Gizmos.DrawSphere(molecule.position, molecule.size * thickness);
				}
				Gizmos.DrawCube(new Vector3(transform.position.x, cutoff, transform.position.z), new Vector3(1f, 0f, 1f));
			}
		}
	}
}
