/*
 * Method-only attribute that carries a name, a description and optional per-parameter doc strings.
 * The values are fixed by the constructor, since the setters are private, and ParamDocs stays null
 * when no array is given.
 */
using System;

namespace GalsaNia.Game.Core.Scripting
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ScriptFunctionAttribute : Attribute
    {
        public string Name { get; private set; }
        public string Description { get; private set; }
        public string[] ParamDocs { get; private set; }

        public ScriptFunctionAttribute(string name, string description, string[] paramDocs = null)
        {
            Name = name;
            Description = description;
            ParamDocs = paramDocs;
        }
    }
}
