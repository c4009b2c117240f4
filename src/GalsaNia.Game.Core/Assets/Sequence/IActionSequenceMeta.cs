using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.Game.Core.Assets.Sequence
{
    /// <summary>
    /// CreateMeta makes a new meta object in memory, while LoadMeta and SaveMeta go through the
    /// given loader.
    /// </summary>
    public interface IActionSequenceMetaFactory
    {
        IActionSequenceMeta CreateMeta(string id);
        void DeleteMeta(AbstractAssetLoader loader, string id);
        IActionSequenceMeta LoadMeta(AbstractAssetLoader loader, string id);
        void SaveMeta(AbstractAssetLoader loader, IActionSequenceMeta meta);
    }

    /// <summary>
    /// Holds meta informations for an action sequence, e.g. in which states it adds animations
    /// </summary>
    public interface IActionSequenceMeta
    {
        void Load(AbstractAssetLoader loader);
        void Save(AbstractAssetLoader loader);

        /// <summary>
        /// Adds the action with the given id to meta information
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        ISeqActionMeta AddAction(string id);

        /// <summary>
        /// Gets information from an action with the given id.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        ISeqActionMeta GetAction(string id);

        /// <summary>
        /// Removes the action with the given id.
        /// </summary>
        /// <param name="id">The identifier.</param>
        void RemoveAction(string id);
    }

    /// <summary>
    /// Holds meta information of an action
    /// </summary>
    public interface ISeqActionMeta
    {
        /// <summary>
        /// Length and the event values are floats keyed by action; this interface gives no unit for
        /// them.
        /// </summary>
        float Length { get; set; }
        /// <summary>
        /// Event names are the keys; each name maps to one float value.
        /// </summary>
        Dictionary<string, float> Events { get; set; }
    }
}
