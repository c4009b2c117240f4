/*
 * Describes one mesh found during benchmarking and sorts meshes by vertex count, largest first.
 */
namespace GalsaNia.UnityPlugins.Game.DebugView.Benchmark
{
    public class MeshMetadata: System.IComparable<MeshMetadata>
    {
        public int Vertices { get; set; }
        public string MeshName { get; set; }
        public string ObjectName { get; set; }
        public int Submeshes { get; set; }

        public int CompareTo(MeshMetadata other)
        {
            // For example, this with 500 and other with 200 gives -300, so this sorts first.
            return other.Vertices - Vertices;
        }

        public bool IsReadable { get; set; }

        public RendererMetadata RendererMetadata { get; set; }
    }
}
