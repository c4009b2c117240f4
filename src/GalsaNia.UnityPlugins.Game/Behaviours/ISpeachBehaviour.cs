/*
 * Behaviours are handed an ISpeachProvider, which reports audio level and talking state.
 */
using UnityEngine;

using GalsaNia.UnityPlugins.Game.Behaviours.Character;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    public interface ISpeachBehaviour
    {
        void SetSpeechProvider(ISpeachProvider provider);
    }
}
