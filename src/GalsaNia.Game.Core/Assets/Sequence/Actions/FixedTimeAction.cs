namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// A time action whose length is known before it starts.
    /// </summary>
    public abstract class FixedTimeAction : TimeAction
    {
    }
}
