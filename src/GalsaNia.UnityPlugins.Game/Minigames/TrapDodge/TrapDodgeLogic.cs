/*
 * Advances the puzzle one turn per call to Act, which never changes the room it is given: it works
 * on a clone, or returns the given instance itself when the move is refused. The avatar's step may
 * push a boulder, then each golem steps while EvalState still reports Default. Leave turns each
 * vacated tile into what remains behind. Boulder and golem events are raised right after their
 * tile is written, so listeners see moves in play order.
 */
using System;

namespace GalsaNia.UnityPlugins.Game.Minigames.TrapDodge
{
    /// <summary>
    /// Rules of the trap dodge minigame. Each turn the avatar moves one field (pushing a boulder, which rolls
    /// until something stops it), then every golem steps one field toward the avatar.
    /// Pits swallow boulders and golems (and become filled pits) and kill the avatar; brittle floor breaks into
    /// a pit when left (and under a boulder); spikes are armed by stepping on them and rise when left.
    /// Reaching the exit or the treasure wins.
    /// </summary>
    public class TrapDodgeLogic
    {
        public enum State
        {
            Default,
            PlayerLost,
            PlayerWon
        }

        public enum Action
        {
            MoveNorth,
            MoveSouth,
            MoveWest,
            MoveEast
        }

        public class MoveEventArgs : EventArgs
        {
            public Position From { get; private set; }
            public Position To { get; private set; }
            /// <summary>The tile type at To after the move.</summary>
            public TileType Type { get; private set; }

            public MoveEventArgs(Position from, Position to, TileType type)
            {
                From = from;
                To = to;
                Type = type;
            }
        }

        public event EventHandler<MoveEventArgs> BoulderMoveEvent;
        public event EventHandler<MoveEventArgs> GolemMoveEvent;

        /// <summary>
        /// Judges only the tile at AvatarPosition, so stepping onto a pit, raised spikes or a
        /// golem, or a golem stepping onto the avatar, counts as lost.
        /// </summary>
        public State EvalState(RoomState room)
        {
            TileType tile = room[room.AvatarPosition];

            if (tile == TileType.Pit || tile == TileType.SpikesUp || IsGolem(tile))
                return State.PlayerLost;

            if (tile == TileType.Exit || tile == TileType.Treasure)
                return State.PlayerWon;

            return State.Default;
        }

        public RoomState Act(RoomState room, Action action)
        {
            int dx = action == Action.MoveEast ? 1 : action == Action.MoveWest ? -1 : 0;
            int dy = action == Action.MoveSouth ? 1 : action == Action.MoveNorth ? -1 : 0;

            Position from = room.AvatarPosition;
            Position to = new Position(from.X + dx, from.Y + dy);

            // Leaving the grid or walking into a block refuses the move, and the original room is
            // returned untouched.
            if (!room.Contains(to) || room[to] == TileType.Block)
                return room;

            RoomState next = room.Clone();

            // A blocked boulder refuses the whole move; PushBoulder checks before writing
            // anything, so only the discarded clone could differ.
            if (IsBoulder(next[to]) && !PushBoulder(next, to, dx, dy))
                return room;

            // The vacated tile is updated before the avatar moves, so brittle floor breaks into a
            // pit and armed spikes rise behind it.
            next[from] = Leave(next[from]);
            next.AvatarPosition = to;
            if (next[to] == TileType.SpikesDown)
                next[to] = TileType.SpikesArmed;

            foreach (Position golem in next.GolemPositions)
            {
                // Checked before every golem: once one golem reaches the avatar, or the avatar has
                // won or lost, the rest stay put.
                if (EvalState(next) == State.Default)
                    StepGolem(next, golem);
            }

            return next;
        }

        /// <summary>
        /// Returns false without touching the room when the field beyond is not open floor.
        /// Otherwise the boulder rolls until the next field is closed or off the grid, or it drops
        /// into a pit or brittle floor. Example, pushing east from (2,0) with (3,0) Default, (4,0)
        /// FilledPit and (5,0) a block: it stops at (4,0) as BoulderOnFilledPit, and one event
        /// reports (2,0) to (4,0).
        /// </summary>
        private bool PushBoulder(RoomState room, Position pos, int dx, int dy)
        {
            Position target = new Position(pos.X + dx, pos.Y + dy);
            if (!room.Contains(target) || !IsOpenFloor(room[target]))
                return false;

            room[pos] = room[pos] == TileType.BoulderOnFilledPit ? TileType.FilledPit : TileType.Default;

            Position origin = pos;
            TileType type = TileType.Boulder;
            while (room.Contains(target) && IsOpenFloor(room[target]))
            {
                pos = target;
                target = new Position(pos.X + dx, pos.Y + dy);
                // Brittle floor breaks under the boulder, so it ends the roll just as a pit does.
                if (room[pos] == TileType.Pit || room[pos] == TileType.Brittle)
                {
                    type = TileType.FilledPit;
                    break;
                }
                type = room[pos] == TileType.FilledPit ? TileType.BoulderOnFilledPit : TileType.Boulder;
            }

            room[pos] = type;
            Raise(BoulderMoveEvent, origin, pos, type);
            return true;
        }

        /// <summary>
        /// Steps along the axis with the larger distance to the avatar, horizontal on a tie, else
        /// along the other axis; with neither open the golem stays. Example: golem (0,0), avatar
        /// (3,2) tries (1,0), then (0,1).
        /// </summary>
        private void StepGolem(RoomState room, Position pos)
        {
            int dx = room.AvatarPosition.X - pos.X;
            int dy = room.AvatarPosition.Y - pos.Y;

            Position horizontal = dx != 0 ? new Position(pos.X + Math.Sign(dx), pos.Y) : null;
            Position vertical = dy != 0 ? new Position(pos.X, pos.Y + Math.Sign(dy)) : null;

            Position first = Math.Abs(dx) >= Math.Abs(dy) ? horizontal : vertical;
            Position second = first == horizontal ? vertical : horizontal;

            Position target = first != null && MayGolemEnter(room, first) ? first
                : second != null && MayGolemEnter(room, second) ? second : null;
            if (target == null)
                return;

            TileType type;
            // A pit swallows the golem and becomes FilledPit, so the event's Type tells listeners
            // the golem is gone.
            switch (room[target])
            {
                case TileType.Pit:
                    type = TileType.FilledPit;
                    break;
                case TileType.Brittle:
                    type = TileType.GolemOnBrittle;
                    break;
                case TileType.FilledPit:
                    type = TileType.GolemOnFilledPit;
                    break;
                default:
                    type = TileType.Golem;
                    break;
            }

            room[pos] = Leave(room[pos]);
            room[target] = type;
            Raise(GolemMoveEvent, pos, target, type);
        }

        private bool MayGolemEnter(RoomState room, Position pos)
        {
            // The avatar's field counts as enterable whatever its tile, such as armed spikes.
            return pos.Equals(room.AvatarPosition) || IsOpenFloor(room[pos]);
        }

        /// <summary>
        /// Tile left behind by whatever moves off a field; unlisted tiles, such as plain floor or a
        /// pit, stay as they are.
        /// </summary>
        private static TileType Leave(TileType tile)
        {
            switch (tile)
            {
                case TileType.Brittle:
                case TileType.GolemOnBrittle:
                    return TileType.Pit;
                case TileType.SpikesArmed:
                    return TileType.SpikesUp;
                case TileType.GolemOnFilledPit:
                    return TileType.FilledPit;
                case TileType.Golem:
                    return TileType.Default;
                default:
                    return tile;
            }
        }

        private static bool IsOpenFloor(TileType tile)
        {
            return tile == TileType.Default || tile == TileType.Pit || tile == TileType.FilledPit || tile == TileType.Brittle;
        }

        private static bool IsBoulder(TileType tile)
        {
            return tile == TileType.Boulder || tile == TileType.BoulderOnFilledPit;
        }

        private static bool IsGolem(TileType tile)
        {
            return tile == TileType.Golem || tile == TileType.GolemOnBrittle || tile == TileType.GolemOnFilledPit;
        }

        private void Raise(EventHandler<MoveEventArgs> handler, Position from, Position to, TileType type)
        {
            if (handler != null)
                handler(this, new MoveEventArgs(from, to, type));
        }
    }
}
