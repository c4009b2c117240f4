namespace GalsaNia.UnityPlugins.Game.GUI.Interaction
{
    /// <summary>
    /// A gui element the user can pick and click.
    /// </summary>
    public interface IInteractable : IPickable, ISelectable
    {
    }
}
