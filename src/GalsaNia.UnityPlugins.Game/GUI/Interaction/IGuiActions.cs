using GalsaNia.Game.Core.Util.EventArguments;


using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Interaction
{
    /// <summary>
    /// Implemented by elements that can be picked; a tool tip can be set for the action.
    /// </summary>
    public interface IPickable
    {
        /// <summary>
        /// Is marke pickable?
        /// </summary>
        /// <returns>True if marke is pickable.</returns>
        bool IsPickable();

        /// <summary>
        /// Tool tip for action.
        /// </summary>
        string ToolTip { get; set; }
    }

    /// <summary>
    /// Kept separate from IPickable so clickability is checked on its own. IInteractable combines
    /// both.
    /// </summary>
    public interface ISelectable
    {
        /// <summary>
        /// Check if widget is clickable.
        /// </summary>
        /// <returns>True if widget is Clickable.</returns>
        bool IsClickable();
    }
}
