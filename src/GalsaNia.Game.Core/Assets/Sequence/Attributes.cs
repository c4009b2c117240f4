/*
 * Declares two class-level attributes that tag action classes with a type string and a category
 * string; both values are fixed when the attribute is constructed.
 */
using System;

namespace GalsaNia.Game.Core.Assets.Sequence
{
    [AttributeUsage(System.AttributeTargets.Class)]
    public class ActionTypeAttribute : Attribute {
        public string Type { get;  private set; }

        public ActionTypeAttribute(string type) {
            Type = type;
        }
    }
    [AttributeUsage(System.AttributeTargets.Class)]
    public class ActionCategoryAttribute : Attribute
    {
        public string Category { get; private set; }

        public ActionCategoryAttribute(string category)
        {
            Category = category;
        }
    }
}
