/*
 * Sprite whose position follows a board field. Assigning Field stores it and copies the converted
 * board position into X and Y, so BoardContext must be set first.
 */
using GalsaNia.UnityPlugins.Game.GUI;

namespace GalsaNia.UnityPlugins.Game.Minigames.TrapDodge {
    public class GuiMob : GuiSprite {
        public ITrapDodgeBordContext BoardContext;

        public GuiMob(string name) : base(name) {
        }

        private Position _pos;

        public Position Field {
            get { return _pos; }
            set {
                _pos = value;
                var pos = BoardContext.FieldToBoardPosition(_pos.X, _pos.Y);
                X = pos.X;
                Y = pos.Y;
            }
        }
    }
}
