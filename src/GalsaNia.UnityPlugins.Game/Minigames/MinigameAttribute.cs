using System;

namespace GalsaNia.UnityPlugins.Game.Minigames
{
    /// <summary>
    /// Marks a minigame class with the id of the minigame asset it plays.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class MinigameAttribute : Attribute
    {
        /// <summary>
        /// A class may carry several ids. The attribute is not inherited, so subclasses declare
        /// their own.
        /// </summary>
        public string MinigameId { get; private set; }

        public MinigameAttribute(string minigameId)
        {
            MinigameId = minigameId;
        }
    }
}
