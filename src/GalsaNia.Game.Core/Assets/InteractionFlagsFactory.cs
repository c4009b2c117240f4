/*
 * Maps a flag name to its InteractionFlags value, ignoring case because the name is upper-cased
 * first. Any unknown name returns 0, which has no bits set. A null string throws at ToUpper.
 */
using System;

namespace GalsaNia.Game.Core.Assets
{
    public class InteractionFlagsFactory
    {
        public static int FromString(string s)
        {
            s = s.ToUpper();
            if (s == "IF_NO_INTERACTION")
            {
                return InteractionFlags.IF_NO_INTERACTION;
            }

            if (s == "IF_NO_MOUSEOVER")
            {
                return InteractionFlags.IF_NO_MOUSEOVER;
            }

            if (s == "IF_OFF")
            {
                return InteractionFlags.IF_OFF;
            }

            return 0;
        }
    }
}
