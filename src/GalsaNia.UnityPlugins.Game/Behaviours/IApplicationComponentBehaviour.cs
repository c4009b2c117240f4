/*
 * Generic contract for a behaviour that receives a component of type T through SetComponent; T is
 * unconstrained.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation;
using GalsaNia.UnityPlugins.Game.Behaviours.Character;
using GalsaNia.UnityPlugins.Game.SceneObjects;


using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    public interface IApplicationComponentBehaviour<T>
    {
        void SetComponent(T component);
    }
}
