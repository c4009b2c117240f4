/*
 * A bordered GUI label that takes part in interaction. It always reports itself as pickable and
 * clickable, stores an optional tooltip string, and ignores pick and select notifications.
 */
using System;
using GalsaNia.UnityPlugins.Game.GUI.Interaction;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI
{
    class InteractableBorderdLabel : BorderedLabel, IInteractable
    {
        private String _toolTip = null;

        public InteractableBorderdLabel(string name) : base(name) { }

        public string ToolTip
        {
            get { return _toolTip;  }
            set { _toolTip = value; }
        }

        #region IPickable Interface

        public void OnPick(bool picked) { }

        #endregion

        #region ISelectable Interface

        public void OnSelect(bool selected) { }

        #endregion

        #region IInteractable Interface

        public bool IsPickable()
        {
            return true;
        }

        public bool IsClickable()
        {
            return true;
        }

        #endregion
    }
}
