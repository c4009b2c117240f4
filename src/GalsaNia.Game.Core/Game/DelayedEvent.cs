/*
 * Holds a receiver id, an event string and its event data, all as plain strings.
 */
namespace GalsaNia.Game.Core.Game
{
    public struct DelayedEvent
    {
        public string ReceiverId { get; set; }
        public string Eventstring { get; set; }
        public string Eventdata { get; set; }
    }
}
