/*
 * Bit flags at bits 16 and 17. IF_OFF sets both (0x00030000), and ItemIgnore is the same bit as
 * IF_NO_MOUSEOVER.
 */
namespace GalsaNia.Game.Core.Assets
{
    public class InteractionFlags
    {
        public const int IF_NO_INTERACTION = 0x00010000;
        public const int IF_NO_MOUSEOVER = 0x00020000;
        public const int IF_OFF = IF_NO_INTERACTION | IF_NO_MOUSEOVER;
        public const int ItemIgnore = IF_NO_MOUSEOVER;
    }
}
