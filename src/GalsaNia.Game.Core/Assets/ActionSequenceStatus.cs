/*
 * Declares two enums: whether an action sequence has been edited, and which event or timing fires
 * a sequence trigger.
 */
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.Game.Core.Assets
{
    public enum ActionSequenceStatus
    {
        Unedited,
        Edited
    }
}

namespace GalsaNia.Game.Core.Assets.Sequence
{
    public enum TriggerType
    {
        None,
        OnStart,
        OnDone,
        OnSuccess,
        OnFailed,
        Delayed,
        Event
    }   
}
