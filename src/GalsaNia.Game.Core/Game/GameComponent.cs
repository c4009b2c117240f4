/*
 * Base for game parts that hold the GameContext given at construction. After Destroy, Context
 * returns null.
 */
namespace GalsaNia.Game.Core.Game
{
    public class GameComponent
    {
        private GameContext _context;

        public GameComponent(GameContext context) {
            _context = context;
        }

        public GameContext Context {
            get { return _context; }
        }

        public virtual void Destroy() {
            _context = null;
        }
    }
}
