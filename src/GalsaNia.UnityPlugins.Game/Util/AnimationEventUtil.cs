/*
 * Parses animation event strings of the form "type#arg0#arg1". The first segment selects the Type,
 * and any unknown type throws.
 */
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Util
{
    public class AnimationEventUtil
    {
        public const string EVENT_STAGING = "stage";
        public const string EVENT_VISIBILITY = "vis";
        public const string EVENT_ATTACHMENT = "attach";
        public const string EVENT_SFX = "sfx";

        public enum AnimationEventType
        {
            Staging,
            Attachment,
            Visibility,
            Sfx
        }

        public AnimationEventType Type { get; private set; }
        private string[] args;

        public AnimationEventUtil( string eventArgs )
        {
            // For "vis#true", args holds "vis" and "true".
            args = eventArgs.Split('#');
            switch (args[0])
            {
                case EVENT_STAGING:
                    Type = AnimationEventType.Staging;
                    break;
                case EVENT_VISIBILITY:
                    Type = AnimationEventType.Visibility;
                    break;
                case EVENT_ATTACHMENT:
                    Type = AnimationEventType.Attachment;
                    break;
                case EVENT_SFX:
                    Type = AnimationEventType.Sfx;
                    break;
                default:
                    throw new System.Exception("invalid animation event: " + eventArgs);
            }
        }

        /// <summary>
        /// The index is zero-based after the type segment, so GetArgument(0) on "vis#true" returns
        /// "true". An index past the end throws IndexOutOfRangeException.
        /// </summary>
        public string GetArgument(int index)
        {
            return args[index + 1];
        }

        public bool GetBoolArgument(int index)
        {
            // bool.Parse throws a FormatException for text other than true or false, in any case.
            return bool.Parse(args[index + 1]);
        }
    }
}
