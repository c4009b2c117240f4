/*
 * Spawns Count prefab instances evenly spaced along a closed outline and moves them like ground
 * insects that alternate between rests and short walks. The outline comes from "v" lines of a text
 * asset or else from a mesh's vertices, and its points are compared directly with world positions.
 * Awake builds edge vectors and lengths, then a weighted center, then spawns, in that order,
 * because the later steps read the earlier lists. Each Update either counts down a scarab's rest
 * or turns it toward its wanted direction and walks it forward; when its walk distance runs out,
 * Reorient picks new values and corrects them against the outline.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    [AddComponentMenu( "GalsaNia/FX/Scarabs" )]
    public class ScarabSwarmBehaviour : MonoBehaviour
    {
        // Behaviour Settings
        public Mesh      OutlineMesh = null;
        public TextAsset OutlineSource = null;
        public GameObject Prefab;

        public int Count = 15;

        public float Agility = 300f;
        public float MinSpeed = 0.5f;
        public float MaxSpeed = 1.5f;
        public float MinRest = -2.0f;
        public float MaxRest = 1.0f;
        public float ScatterDistance = 0.5f;
        public float ScatterAngle = 120f;
        public float TargetWeight = 1.0f;
        public float ScatterWeight = 3.0f;
        public float CurrentWeight = 2.0f;

        public List<GameObject> Attractors;

        // Private data
        private List<Vector3> _oVtx = new List<Vector3>();
		private List<Vector3> _oSeg = new List<Vector3>();
		private List<float> _oLen = new List<float>();
        private Vector3 _outlineCenter;
        private List<Scarab> _scarabs = new List<Scarab>();
        
        public void Awake()
        {
            // At least one outline vertex is required, since ProcessOutline reads element 0 of the
            // vertex list.
            if (OutlineSource != null)
                Parse(OutlineSource.text);
            else if (OutlineMesh != null)
                Parse(OutlineMesh);
            ProcessOutline();
            CalcOutlineCenter();
            Debug.Log("Scarab Awake!");
            Spawn(Count);
        }

		/// <summary>
		/// Copies the vertex array in stored order and without any transform; that order defines
		/// the outline edges.
		/// </summary>
		private void Parse(Mesh OutlineMesh)
		{
			Vector3[] vertices = OutlineMesh.vertices;
			foreach (Vector3 vtx in vertices)
				_oVtx.Add(vtx);
		}
		
        /// <summary>
        /// Walks the closed perimeter in equal steps of total length divided by numScarabs,
        /// starting at vertex 0, and spawns one scarab at the end of each step. A unit square
        /// (perimeter 4) with 8 scarabs gives steps of 0.5, spawning at every edge midpoint and
        /// corner, the last one back on vertex 0.
        /// </summary>
        private void Spawn(int numScarabs)
        {
            int seIndex = 0;
			int citizens = _oVtx.Count;
            Vector3 pos = _oVtx[seIndex];
			Vector3 nextPos;

		    for (int i = 0; i < numScarabs; i++)
            {
                float dist = _oLen.Sum() / numScarabs;    // average distance between scarabs
                while (dist > 0)     // distance left to walk along the outline
                {
                    nextPos = _oVtx[(seIndex+1)%citizens];
                    Vector3 vector = nextPos - pos;
                    // Takes the rest of the current edge or the remaining step, whichever is
                    // shorter; a partial move stays on this edge and leaves seIndex pointing at
                    // it.
                    float v = Math.Min(vector.magnitude, dist);
                    dist -= v;
                    if (dist > 0)     // continue along the next outline segment
                    {
                        pos = nextPos;
                        seIndex ++;
                    }
                    else
                    {
                        pos += vector.normalized*v;
                    }
                }
                _scarabs.Add(Spawn(pos));
            }
        }

        public void Update()
        {
            float dt = Time.deltaTime;
            foreach (var scarab in _scarabs)
            {
                // A Delay of zero or more means resting, with the animation frozen. Reorient can
                // draw negative delays (from -2 to 1 by default, so about two thirds of draws),
                // and those skip the rest entirely.
                if (scarab.Delay >= 0)
                {
                    scarab.SetAnimSpeed(0);
                    scarab.Delay -= dt;
                }
                else
                {
                    Transform trans = scarab.GO.transform;
                    // anispeed is the squared cosine between facing and Dir, zero beyond 90
                    // degrees, so a scarab turns in place before walking. velspeed is
                    // 100·Distance² + 0.3 capped at 1, which slows it only in the last 0.084
                    // units; at 0.05 left it is 0.55.
                    float anispeed = Mathf.Pow(Math.Max(0, Vector3.Dot(scarab.Dir, trans.forward)), 2);
                    float velspeed = Math.Min(1f, 10*scarab.Distance*10*scarab.Distance + 0.3f);
                    float speed = anispeed*velspeed;
                    scarab.SetAnimSpeed(speed);
                    
                    float forward = dt * scarab.Speed * speed;

                    // Turns at up to Agility degrees per second and moves along the current
                    // facing, not along Dir; only the distance actually moved is subtracted.
                    trans.rotation = Quaternion.RotateTowards(trans.rotation, Quaternion.LookRotation(scarab.Dir),
                        dt * Agility);
                    trans.position += trans.forward * forward;
                    scarab.Distance -= forward;
                    if (scarab.Distance < 0)
                    {
                        Reorient(scarab);
                    }
                }
            }
        }

        /// <summary>
        /// Blends attraction, the current Dir rotated randomly by up to ±ScatterAngle around Y, and
        /// the current Dir itself (weights 1, 3, 2 by default), flattened to the ground. One random
        /// value drives both distance and speed, so longer walks are faster: 0.5 gives distance 0.5
        /// and speed 1.0 with defaults. The position is corrected before the planned walk is tested
        /// against the outline.
        /// </summary>
        private void Reorient(Scarab scarab)
        {
            // Calc target dir
            float angle = UnityEngine.Random.Range(-ScatterAngle, ScatterAngle);
            Vector3 random = Quaternion.Euler(0, angle, 0)*scarab.Dir;
            Vector3 target = CalcAttraction(scarab);
            scarab.Dir = TargetWeight*target + ScatterWeight*random + CurrentWeight*scarab.Dir;
            scarab.Dir.y = 0;      // Scarabs stick to the ground
            scarab.Dir.Normalize();

            // Distance
            float value = UnityEngine.Random.value;
            scarab.Distance = ScatterDistance*(0.5f + value);

            // Speed
            scarab.Speed = MinSpeed + (MaxSpeed-MinSpeed) * value;

            // Rest before moving on
            value = UnityEngine.Random.value;
            scarab.Delay = MinRest + (MaxRest-MinRest) * value;

            // Push back inside if close to the outline
            EnforceBoundaries(scarab);

            // Check next step
            AvoidBoundaries( scarab );
        }

        /// <summary>
        /// Sums unit vectors toward each enabled attractor, scaled by the attractor's local X
        /// scale. Every attractor needs a SceneObjectIdentifier component.
        /// </summary>
        private Vector3 CalcAttraction(Scarab scarab)
        {
            Vector3 target = Vector3.zero;
            foreach (GameObject source in Attractors)
            {
                var identifier = source.GetComponent<SceneObjectIdentifier>();
                if (!identifier.IsEnabled)
                    continue;
                Vector3 vector = source.transform.position - scarab.Pos;
                float w = Math.Max(1f, vector.magnitude / (1f+vector.sqrMagnitude));
                target += w*vector.normalized*source.transform.localScale.x;
            }
            return target;
        }

        /// <summary>
        /// Projects the scarab onto each edge in turn. At the first edge whose projection falls
        /// inside the segment within 0.2 units, the search stops; if the scarab lies behind that
        /// edge's normal (seg.z, 0, -seg.x), it is moved onto the edge plus 0.1 along the normal.
        /// </summary>
        private void EnforceBoundaries(Scarab scarab)
        {
            Vector3 pos = scarab.Pos;
            int num = _oVtx.Count;
            for (var index = 0; index < num; index++)
            {
                Vector3 vtx = _oVtx[index];
                Vector3 seg = _oSeg[index];
                float fragment = (Vector3.Dot(seg, pos - vtx))/seg.sqrMagnitude;
                if (fragment < 0 || fragment > 1)
                    continue;

                Vector3 diff = vtx + fragment*seg - pos;
                if (diff.magnitude > 0.2f)
                    continue;

                Vector3 normal = new Vector3(seg.z, 0, -seg.x).normalized;
                float cross = Vector3.Dot(normal, diff);
                if (cross > 0)
                    scarab.GO.transform.position += diff + 0.1f * normal;
                break;
            }
        }

        /// <summary>
        /// Treats the planned walk, Dir times Distance, as a 2D segment in XZ and intersects it
        /// with each edge the scarab is heading against: b1 is the fraction along the walk (up to
        /// 1.2 allows a 20 percent margin) and b2 the fraction along the edge. On a hit, Dir is
        /// mirrored across the edge, tilted further along the normal and shortened to 0.25 units;
        /// the scan repeats, at most five passes, while the previous pass found a hit.
        /// </summary>
        private void AvoidBoundaries(Scarab scarab)
        {
            Vector3 pos = scarab.Pos;
            Vector3 proj = scarab.Dir * scarab.Distance;
            int maxIterations = 5;
            var proceed = true;
            while (maxIterations-- > 0 && proceed)
            {
                proceed = false;
                int num = _oVtx.Count;
                for (var index = 0; index < num; index++)
                {
                    Vector3 vtx = _oVtx[index];
                    Vector3 seg = _oSeg[index];
                    Vector3 normal = new Vector3(seg.z, 0, -seg.x).normalized;
                    float cross = Vector3.Dot(scarab.Dir, -normal);
                    if (cross < 0)
                        continue;

                    float denom = proj.x * seg.z - seg.x * proj.z;
                    float b1 = ((seg.x * (pos.z - vtx.z) - seg.z * (pos.x - vtx.x))) / denom;
                    if (b1 < 0 || b1 > 1.2)
                        continue;

                    float b2 = ((proj.x * (pos.z - vtx.z) - proj.z * (pos.x - vtx.x))) / denom;
                    if (b2 < 0 || b2 > 1)
                        continue;

                    // Example: normal (0,0,1) and Dir (0.71,0,-0.71) give cross 0.71, a mirrored
                    // Dir of (0.71,0,0.71), and after adding the normal about (0.38,0,0.92).
                    scarab.Dir += 2*cross * normal;
                    scarab.Dir = (scarab.Dir + normal).normalized;
                    scarab.Distance = 0.25f;
                    proceed = true;
                    break;
                }
            }
        }


        /// <summary>
        /// Edge i runs from vertex i to vertex i+1 plus a closing edge from the last vertex back to
        /// the first, so the edge and length lists match the vertex count and are indexed in
        /// parallel with it.
        /// </summary>
        private void ProcessOutline()
        {
            int num = _oVtx.Count;
            for (var index = 0; index < num - 1; index++)
            {
                Vector3 seg = _oVtx[index + 1] - _oVtx[index];
                _oSeg.Add(seg);
                _oLen.Add(seg.magnitude);
            }
            Vector3 segm = _oVtx[0] - _oVtx[num - 1];
            _oSeg.Add(segm);
            _oLen.Add(segm.magnitude);
        }

        /// <summary>
        /// Averages edge midpoints weighted by squared edge length, so long edges dominate; edges
        /// of length 1 and 3 weigh 1 and 9.
        /// </summary>
        private void CalcOutlineCenter()
        {
            _outlineCenter = Vector3.zero;
            int segments = _oVtx.Count;
            float totalWeight = 0.0f;
            for (var index = 0; index < segments; index++)
            {
                float weight = _oLen[index] * _oLen[index];
                _outlineCenter += weight * (_oVtx[index] + 0.5f*_oSeg[index]);
                totalWeight += weight;
            }
            _outlineCenter /= totalWeight;
        }

        /// <summary>
        /// Faces each new scarab toward the outline center; the Scarab constructor copies that
        /// facing into Dir.
        /// </summary>
        private Scarab Spawn(Vector3 pos)
        {
            var go = Instantiate(Prefab) as GameObject;
            Transform t = go.transform;
            t.parent = gameObject.transform;
            t.position = pos;
            t.rotation = Quaternion.LookRotation(_outlineCenter - pos);
            var scarab = new Scarab(go);
            return scarab;
        }

        /// <summary>
        /// Per-scarab walk state: Dir is the wanted heading, Distance what remains of the current
        /// walk, Speed its pace and Delay the rest countdown.
        /// </summary>
        private class Scarab
        {
            public GameObject GO;
            public Vector3 Dir;
            public float Distance;
            public float Speed = 1.0f;
            public float Delay;
            private AnimationState _anim;

            public Vector3 Pos { get { return GO.transform.position; } }

            public Scarab(GameObject go)
            {
                GO = go;
                // Requires an Animation component on the prefab or its children.
                _anim = GO.GetComponentInChildren<Animation>()["scarab_standard"];
                Dir = go.transform.forward;
                Distance = 0.0f;
            }

            internal void SetAnimSpeed(float animspeed)
            {
                if (_anim != null)
                    _anim.speed = animspeed;
            }
        }

        /// <summary>
        /// Reads only "v x y z" lines, negating X and scaling by 0.01, so "v 100 0 -50" becomes
        /// (-1, 0, -0.5). Values are parsed with the en-US culture, and tokens are split on single
        /// spaces.
        /// </summary>
        private void Parse(string text)
		{
			StringReader reader = new StringReader(text);
			CultureInfo en = new CultureInfo("en-us");

			string line = reader.ReadLine();
			while (line != null)
			{
				if (line.StartsWith("v "))      // parse vertices as of now
				{
					string[] lineTokens = line.Substring(2).Split(' ');
					Vector3 v = new Vector3
					(
						-float.Parse(lineTokens[0], en),
						float.Parse(lineTokens[1], en),
						float.Parse(lineTokens[2], en)
					);
					v *= 0.01f;
					_oVtx.Add(v);
				}
				line = reader.ReadLine();
			}
		}

        /// <summary>
        /// Draws the outline with colours shading from green toward red along the vertex order,
        /// plus the closing edge, and marks enabled attractors blue and disabled ones cyan.
        /// </summary>
        void OnDrawGizmos()
        {
            int numVertices = _oVtx.Count;
            if (numVertices < 2)
                return;
            for (int i = 0; i < numVertices-1; i++)
            {
                Gizmos.color = new Color(i/(float)numVertices,1.0f-i/(float)numVertices,0);
                Gizmos.DrawLine(_oVtx[i], _oVtx[i+1]);
            }
            Gizmos.DrawLine(_oVtx[0], _oVtx[numVertices-1]);

            foreach (var source in Attractors)
            {
                var identifier = source.GetComponent<SceneObjectIdentifier>();
                Gizmos.color = identifier.IsEnabled ? Color.blue : Color.cyan;
                Gizmos.DrawSphere(source.transform.position, 0.05f);
            }
        }
    }
}
