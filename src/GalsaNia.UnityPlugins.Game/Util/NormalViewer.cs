/*
 * Draws each vertex normal of this object's mesh as a short line while the object is selected,
 * also in edit mode. A skinned renderer's mesh is baked first so its current pose is shown;
 * otherwise the MeshFilter's shared mesh is used. A missing or unreadable mesh only logs a
 * warning.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Util
{
    [ExecuteInEditMode]
    public class NormalViewer : MonoBehaviour
    {
        public float normalSize = 0.05f;

        public void OnDrawGizmosSelected()
        {
            Mesh mesh = null;

            SkinnedMeshRenderer skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
            if (skinnedMeshRenderer != null)
            {
                mesh = new Mesh();
                skinnedMeshRenderer.BakeMesh(mesh);
            }

            MeshFilter meshFilter = GetComponent<MeshFilter>();
            if (mesh == null && meshFilter != null)
                mesh = meshFilter.sharedMesh;

            if (mesh == null)
            {
                Debug.LogWarning("No Mesh found");
                return;
            }

            if(!mesh.isReadable)
            {
                Debug.LogWarning("Mesh is not readable");
                return;
            }

            int vertexCount = mesh.vertices.Length;
            Matrix4x4 matrix = gameObject.transform.localToWorldMatrix;

            for (int i = 0; i < vertexCount; i++)
            {
                Vector3 vertex = mesh.vertices[i];
                Vector3 normal = mesh.normals[i];

                Vector3 start = matrix.MultiplyPoint(vertex);
                // MultiplyVector drops translation, and the result is not renormalised, so object
                // scale changes the drawn length.
                Vector3 dir = matrix.MultiplyVector(normal);

                Gizmos.DrawLine(start, start + dir * normalSize);
            }
        }
    }
}
