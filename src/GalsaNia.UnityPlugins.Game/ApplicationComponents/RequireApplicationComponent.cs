using System;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    /// <summary>
    /// Marks an application component as depending on another one: it is initialized after the required component.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireApplicationComponent : Attribute
    {
        /// <summary>
        /// AllowMultiple lets one component list several dependencies; Inherited passes them on to
        /// subclasses.
        /// </summary>
        public Type RequiredComponent { get; private set; }

        public RequireApplicationComponent(Type requiredComponent)
        {
            RequiredComponent = requiredComponent;
        }
    }
}
