/*
 * Defines the interaction modes and converts them to and from lowercase names. FromString needs
 * the exact lowercase text, so "Examine" or null gives NONE. ToString lowercases the enum name, so
 * ToString(USED_BY) gives "used_by", which FromString maps back to USED_BY.
 */
using System;

namespace GalsaNia.Game.Core.Assets
{
    public enum InteractionMode
    {
        NONE,
        EXAMINE,
        TAKE,
        USE,
        USED_BY,
        TALK,
        LEAVE,
        MOVE_TO
    }

    public class InteractionModeFatory
    {

        public static InteractionMode FromString(string sim)
        {
            InteractionMode im = InteractionMode.NONE;
            if (sim == "examine")
            {
                im = InteractionMode.EXAMINE;
            }
            else if (sim == "take")
            {
                im = InteractionMode.TAKE;
            }
            else if (sim == "use")
            {
                im = InteractionMode.USE;
            }
            else if (sim == "used_by")
            {
                im = InteractionMode.USED_BY;
            }
            else if (sim == "talk")
            {
                im = InteractionMode.TALK;
            }
            else if (sim == "leave")
            {
                im = InteractionMode.LEAVE;
            }
            else if (sim == "move_to")
            {
                im = InteractionMode.MOVE_TO;
            }
            return im;
        }

        public static InteractionMode[] InteractionModes
        {
            get
            {
                // Slot 0 is never assigned and keeps the array default of 0, which is NONE, the
                // first member. The result therefore lists all eight modes in declaration order. A
                // new array is built on every read, so a caller that changes it affects no one
                // else.
                InteractionMode[] iar = new InteractionMode[8];

                iar[1] = InteractionMode.EXAMINE;
                iar[2] = InteractionMode.TAKE;
                iar[3] = InteractionMode.USE;
                iar[4] = InteractionMode.USED_BY;
                iar[5] = InteractionMode.TALK;
                iar[6] = InteractionMode.LEAVE;
                iar[7] = InteractionMode.MOVE_TO;
         
                return iar;
            }
        }

        public static string ToString(InteractionMode im)
        {
            return im.ToString().ToLower();
        }
    }
}
