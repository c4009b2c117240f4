/*
 * Arranges a group's child containers in a row or a column and resizes the group to enclose them.
 */
using System;
using UnityEngine;

#pragma warning disable 1591

namespace GalsaNia.UnityPlugins.Game.GUI
{
    public class Group : Container
    {
        public enum Layout
        {
            Horizontal, Vertical, Custom
        }

        public Group(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Horizontal places children left to right at the running sum of widths and takes the
        /// tallest height: widths 10 and 20 with heights 5 and 8 give X positions 0 and 10 and a 30
        /// by 8 group. Vertical does the same along Y and takes the widest width, and each child's
        /// other axis is left as it is.
        /// </summary>
        public void ApplyLayout(Layout layout)
        {
            int totalWidth = 0;
            int totalHeight = 0;

            if (layout == GUI.Group.Layout.Horizontal)
            {
                int currentXOffset = 0;

                foreach (Container child in Children)
                {
                    child.X = currentXOffset;
                    currentXOffset += child.Width;
                    totalWidth += child.Width;
                    totalHeight = Math.Max(totalHeight, child.Height);
                }
            }

            else if (layout == GUI.Group.Layout.Vertical)
            {
                int currentHeightOffset = 0;
                foreach (Container child in Children)
                {
                    child.Y = currentHeightOffset;
                    currentHeightOffset += child.Height;
                    totalHeight += child.Height;
                    totalWidth = Math.Max(totalWidth, child.Width);
                }
            }

            Width = totalWidth;
            Height = totalHeight;
        }
    }
}
