using System.Collections.Generic;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	/// <summary>
	/// Draws a noisy cubic Bezier between targetA and targetB, leaving each end along its local up
	/// axis.
	/// </summary>
	[RequireComponent(typeof(LineRenderer))]
	public class TargetLightning : MonoBehaviour
	{
		public float roughness = 100;
		public float speed = 1.0f;
		public float amplitude = 0.2f;
		public Transform targetA;
		public Transform targetB;
	 
		public const int NUMBER_OF_VERTICES = 20;
		
		void Start()
		{
			var lineRenderer = GetComponent<LineRenderer>();
			lineRenderer.SetVertexCount( NUMBER_OF_VERTICES );
			lineRenderer.SetWidth(0.1f,0.1f);
			lineRenderer.useWorldSpace = true;
			lineRenderer.castShadows = false;
			lineRenderer.receiveShadows = false;
		}
	 
		void Update()
		{
			Vector3 posA = targetA.position;
			Vector3 dirA = Vector3.Normalize( targetA.up );
			// The direction is stretched per axis by localScale, so a y scale of 2 doubles the
			// pull along y.
			dirA.x *= targetA.localScale.x;
			dirA.y *= targetA.localScale.y;
			dirA.z *= targetA.localScale.z;
			Vector3 posB = targetB.position;
			Vector3 dirB = Vector3.Normalize(targetB.up);
			dirB.x *= targetB.localScale.x;
			dirB.y *= targetB.localScale.y;
			dirB.z *= targetB.localScale.z;
	 
			/* Generate control points for the Bezier curve.
			 * A and B are your start and end points, and Dir A and Dir B are the directions
			 * from A and B in which the control points lie.
			 * Play around with the multiplier to get the effect of the curve changing in a smooth
			 * and predictable way.
			 */
			float multiplier = (posB - posA).magnitude / 2.0f;
			// Control points sit half the A-B distance out along each end direction.
			Vector3 controlA = posA + dirA * multiplier;
			Vector3 controlB = posB + dirB * multiplier;
	 
			LineRenderer lineRenderer = GetComponent<LineRenderer>();
			// percent runs from 0 at i = 0 to exactly 1 at i = 19.
			for (int i=0;i<NUMBER_OF_VERTICES;i++)
			{
				//get "percent" along iteration
				float percent = i/(float)(NUMBER_OF_VERTICES-1);
	 
				// Get the position of this point along the curve.
				float oneMinusT = 1.0f - percent;
				float t2 = percent * percent;
				float t3 = t2 * percent;
				float oneMinusT2 = oneMinusT * oneMinusT;
				float oneMinusT3 = oneMinusT2 * oneMinusT;
				// Bernstein form; percent 0 gives posA and percent 1 gives posB.
				Vector3 vertex = oneMinusT3 * posA + (3.0f * oneMinusT2 * percent) * controlA
					+ (3.0f * oneMinusT*t2) * controlB + t3*posB;
	 
				//get the tangent to this point on the curve
				Vector3 tangent = (3.0f*oneMinusT2 *(controlA-posA)+6.0f*oneMinusT*percent*(controlB-controlA)+
					3f*t2*(posB-controlB));
				tangent = Vector3.Normalize(tangent);
	 
				//calculate two vectors that are perpendicular to this tangent
				//so that we can displace a vertex from the curve evenly in all four directions
				Vector3 perp2 = Vector3.Cross(Vector3.up, tangent);
				// When the tangent is parallel to Vector3.up both perpendiculars are zero and that
				// vertex gets no displacement.
				Vector3 perp1 = Vector3.Cross(tangent, perp2);
	 
				//scale our displacement by the displacement multiplier and add it to the vertex
				float dispScale = (1-Mathf.Cos(percent * Mathf.PI*2.0f))/2.0f * amplitude;
				// Perlin noise is sampled along one axis and scrolled by Time.time * speed. The
				// envelope above is 0 at both ends and equals amplitude at percent 0.5.
				float noise = Mathf.PerlinNoise( 0, percent * roughness + Time.time * speed );
				// Sin and cos of the noise rotate a displacement of length dispScale around the
				// tangent.
				float a = Mathf.Sin(noise) * dispScale;
				float b = Mathf.Cos(noise) * dispScale;
				vertex += perp2 * a + perp1 * b;
	 
				//update vertex
				lineRenderer.SetPosition(i, vertex);
			}
		}
	}
	 
	/// <summary>
	/// One arc between two mesh points, drawn in the parent's local space with the same curve as
	/// TargetLightning.
	/// </summary>
	[RequireComponent(typeof(LineRenderer))]
	public class RandomMeshLightningInstance : MonoBehaviour
	{
		
		public float roughness = 100;
		public float speed = 1.0f;
		public float amplitude = 0.2f;
		
		public const int NUMBER_OF_VERTICES = 20;
		 
		public Vector3 positionA;
		public Vector3 normalA;
		
		public Vector3 positionB;
		public Vector3 normalB;
		
		public float lifeTime;
		public float birthTime;
	 
		 
		void Start()
		{
			var lineRenderer = GetComponent<LineRenderer>();
			// Must match NUMBER_OF_VERTICES, because Update writes that many positions.
			lineRenderer.SetVertexCount(20);
			lineRenderer.SetWidth(0.1f,0.1f);
			// Positions and normals are mesh-local, and the object is parented with an identity
			// local pose.
			lineRenderer.useWorldSpace = false;
			lineRenderer.castShadows = false;
			lineRenderer.receiveShadows = false;
			// Fills the line positions right away instead of waiting for the first Update.
			Update();
		}
	 
		void Update()
		{
			Vector3 posA = positionA;
			Vector3 dirA = normalA;
			Vector3 posB = positionB;
			Vector3 dirB = normalB;
	 
			/* Generate control points for the Bezier curve.
			 * A and B are your start and end points, and Dir A and Dir B are the directions
			 * from A and B in which the control points lie.
			 * Play around with the multiplier to get the effect of the curve changing in a smooth
			 * and predictable way.
			 */
			float multiplier = (posB - posA).magnitude;
			// Here the control points reach the full A-B distance out, not half of it.
			Vector3 controlA = posA + dirA * multiplier;
			Vector3 controlB = posB + dirB * multiplier;
	 
			LineRenderer lineRenderer = GetComponent<LineRenderer>();
			for (int i=0;i<NUMBER_OF_VERTICES;i++)
			{
				//get "percent" along iteration
				float percent = i/(float)(NUMBER_OF_VERTICES-1);
	 
				// Get the position of this point along the curve.
				float oneMinusT = 1.0f - percent;
				float t2 = percent * percent;
				float t3 = t2 * percent;
				float oneMinusT2 = oneMinusT * oneMinusT;
				float oneMinusT3 = oneMinusT2 * oneMinusT;
				Vector3 vertex = oneMinusT3 * posA + (3.0f * oneMinusT2 * percent) * controlA
					+ (3.0f * oneMinusT*t2) * controlB + t3*posB;
	 
				//get the tangent to this point on the curve
				Vector3 tangent = (3.0f*oneMinusT2 *(controlA-posA)+6.0f*oneMinusT*percent*(controlB-controlA)+
					3f*t2*(posB-controlB));
				tangent = Vector3.Normalize(tangent);
	 
				//calculate two vectors that are perpendicular to this tangent
				//so that we can displace a vertex from the curve evenly in all four directions
				Vector3 perp2 = Vector3.Cross(Vector3.up, tangent);
				Vector3 perp1 = Vector3.Cross(tangent, perp2);
	 
				//scale our displacement by the displacement multiplier and add it to the vertex
				float dispScale = (1-Mathf.Cos(percent * Mathf.PI*2.0f))/2.0f * amplitude;
				float noise = Mathf.PerlinNoise( 0, percent * roughness + Time.time * speed );
				float a = Mathf.Sin(noise) * dispScale;
				float b = Mathf.Cos(noise) * dispScale;
				vertex += perp2 * a + perp1 * b;
	 
				//update vertex
				lineRenderer.SetPosition(i, vertex);
			}
		}

		void OnDrawGizmosSelected()
		{
			Gizmos.DrawWireSphere(positionA, 0.05f);
			Gizmos.DrawWireSphere(positionB, 0.05f);
		}
		 
	}
	 
	/// <summary>
	/// Spawns short-lived arcs between a random vertex of submesh 0 and another vertex of a
	/// triangle it belongs to.
	/// </summary>
	[RequireComponent(typeof(SkinnedMeshRenderer))]
	public class RandomMeshLightning : MonoBehaviour
	{
		public float spawnRate = 2.0f;
		private float toBeSpawned = 0.0f;
		public float lightningLifeTime = 1.0f;
		
		public float roughness = 100;
		public float speed = 1.0f;
		public float amplitude = 0.2f;
		
		public List<RandomMeshLightningInstance> lightningInstances;
	 
		private Mesh mesh = null;
		private int[] indices = null;
		private Vector3[] vertices = null;
		private Vector3[] normals = null; 
	 
		public Material lightningMaterial;
		
		void Start()
		{
			lightningInstances = new List<RandomMeshLightningInstance>();
		}
	 
		void Update()
		{
			// Fractional accumulator. With spawnRate 2 at 60 fps it gains about 0.033 per frame,
			// so one arc spawns every 30 frames and the remainder carries over.
			toBeSpawned += Time.deltaTime * spawnRate;
			
			int toSpawn = (int)toBeSpawned;
			if (toSpawn > 0)
			{
				// Mesh data is only re-read on frames that spawn.
				mesh = this.GetComponent<SkinnedMeshRenderer>().sharedMesh;
				if (mesh != null)
				{
					// Only submesh 0 is searched for triangles.
					indices = mesh.GetIndices(0);
					vertices = mesh.vertices;
					normals = mesh.normals;
				}
				
				for (var i=0; i<toSpawn; i++)
				{
					PickTwoAdjacentVertices();
				}
			}
			
			toBeSpawned -= toSpawn;
	 
			//update lightning instance lifetimes, and remove instances when they go over their lifetimes
			//iterate backwards when doing deletions to avoid weirdness
			for (var i=lightningInstances.Count-1; i>=0; i--)
			{
				RandomMeshLightningInstance instance = lightningInstances[i];
				if (instance.birthTime + instance.lifeTime <= Time.time )
				{
					instance.gameObject.transform.parent = null;
					DestroyImmediate(instance.gameObject);
					lightningInstances.RemoveAt(i);
				}
				else
				{
					// Current settings are pushed to every live arc each frame, so changes reach
					// arcs that already exist.
					instance.roughness = roughness;
					instance.speed = speed;
					instance.amplitude = amplitude;
					instance.GetComponent<LineRenderer>().sharedMaterial = lightningMaterial;
				}
			}
		}
	 
		void PickTwoAdjacentVertices()
		{
			if( mesh == null) return;
			 
			//We'll pick a random vertex within the mesh and then find another triangle that is adjacent to it by checking the indices.
			int triangleStart = Random.Range(0,mesh.vertexCount); 
			List<int> found = new List<int>();
			 
			// Collects every index-buffer slot that refers to the chosen vertex.
			for (int i=0; i<indices.Length; i++) {if (indices[i] == triangleStart ) found.Add(i);}
			// A vertex used by no triangle of submesh 0 spawns nothing this time.
			if (found.Count == 0) return;
			 
			int targetTriangleStart = found[Random.Range(0,found.Count)];
			// Assumes three indices per triangle. For slot 7: 7 % 3 = 1, so it is the middle
			// corner and its partners are slots 6 and 8.
			int critPosInTri = targetTriangleStart % 3;
			bool leftOrRight = Random.Range(0,2) == 0;
			
			//leftOrRight picks which of the other two vertices of this triangle is taken
			int adjecentVertex = 0;
			switch(critPosInTri)
			{
				case 0:
					adjecentVertex = leftOrRight ? indices[targetTriangleStart+1] : indices[targetTriangleStart+2];
					break;
				case 1:
					adjecentVertex = leftOrRight ? indices[targetTriangleStart-1] : indices[targetTriangleStart+1];
					break;
				case 2:
					adjecentVertex = leftOrRight ? indices[targetTriangleStart-2] : indices[targetTriangleStart-1];
					break;
			}
			 
			GameObject newInstanceObj = new GameObject();
			newInstanceObj.transform.parent = this.transform;//attach with identity local pose, because we are taking mesh-local positions / normals / etc from the mesh.
			newInstanceObj.transform.localPosition = Vector3.zero;
			newInstanceObj.transform.localRotation = Quaternion.identity;
			newInstanceObj.transform.localScale = Vector3.one;
			newInstanceObj.name = "lightningInstance"; 
			RandomMeshLightningInstance instance = newInstanceObj.AddComponent<RandomMeshLightningInstance>();
			instance.positionA = vertices[triangleStart];
			
			instance.normalA = normals[triangleStart];
			
			instance.positionB = vertices[adjecentVertex];
			
			instance.normalB = normals[adjecentVertex];
			
			instance.lifeTime = lightningLifeTime;
			instance.birthTime = Time.time;
			
			lightningInstances.Add( instance );
		}
	}
}
