using System.Collections.Generic;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView.Benchmark
{
    /// <summary>
    /// Stores data that is relevant to the number, size and memory footprint of  
    /// materials of a <see cref="Renderer"/> and the <see cref="Texture"/>s they use.
    /// </summary>
    public class RendererMetadata
    {
        /// <summary>
        /// Indicates how must materials a <see cref="Renderer"/> uses.
        /// </summary>
        public enum RendererStatus
        {
            NO_RENDERER, NO_MATERIAL, MULTIPLE_MATERIALS, SINGLE_MATERIAL
        }

        private RendererStatus _status;
        /// <summary>
        /// Set from outside; this class does not derive it from ReferencedMaterials.
        /// </summary>
        public RendererStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }

        private List<MaterialMetadata> _referencedMaterials = new List<MaterialMetadata>();
        /// <summary>
        /// Returns the live list, so changes made by callers change this object.
        /// </summary>
        public List<MaterialMetadata> ReferencedMaterials
        {
            get { return _referencedMaterials; }
        }

        internal void AddMaterialReference(MaterialMetadata materialMetadata)
        {
            // Null references are dropped, so the list holds no nulls.
            if (materialMetadata == null)
                return;

            _referencedMaterials.Add(materialMetadata);
        }
    }
}
