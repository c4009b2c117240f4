namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// A time action whose length is known only while it runs.
    /// </summary>
    public abstract class DynamicTimeAction : TimeAction
    {
    }
}
