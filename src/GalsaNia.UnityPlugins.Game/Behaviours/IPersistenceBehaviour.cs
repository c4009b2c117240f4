/*
 * Contract for behaviours that accept a PersistenceState through SetPersistence.
 */
using GalsaNia.Game.Core.Game;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    public interface IPersistenceBehaviour
    {
        void SetPersistence(PersistenceState state);
    }
}
