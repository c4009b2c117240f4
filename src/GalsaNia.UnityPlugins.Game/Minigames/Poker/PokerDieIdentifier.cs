/*
 * Shows one poker die's face on a child TextMesh and lets a mouse release over it toggle
 * selection, marked by bold italic text. Setting a new value clears the selection.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Minigames.Poker
{
    class PokerDieIdentifier : MonoBehaviour
    {
        public int index = 0;

        private bool _selected;

        public bool Selected
        {
            get { return _selected; }
            private set { _selected = value; }
        }

        public void SetValue(int value)
        {
            Selected = false;
            TextMesh textMesh = GetComponentInChildren<TextMesh>();
            // A value of 6 is shown as a star rather than a digit.
            if (value == 6)
                textMesh.text = "*";
            else
                textMesh.text = value.ToString();

            textMesh.fontStyle = FontStyle.Normal;
        }

        private void OnMouseUp()
        {
            Selected = !Selected;
            TextMesh textMesh = GetComponentInChildren<TextMesh>();
            textMesh.fontStyle = Selected ? FontStyle.BoldAndItalic : FontStyle.Normal;
        }
    }
}
