/*
 * Tints the quads of a CCText mesh so that characters between a begin and an end marker take the
 * chosen color, while all others keep the text's own color.
 */
using UnityEngine;

namespace DrateVik.TextBox
{
	public sealed class CCTextMarkedColorer : CCTextModifier
	{
		public string beginSymbol = "[";
		public string endSymbol = "]";

		public Color color;

		/// <summary>
		/// implementation of <see cref="CCTextModifier.Modify"/>
		/// </summary>
		public override void Modify (CCText text)
		{
			char begin = beginSymbol[0];
			char end = endSymbol[0];
			Color defaultColor = text.Color;
			
			Color[] c = text.colors;
			int li = 0;
			int len = text.Length;
			for (int i = 0; i < len; i++) {
				char cur = text[i];
				// Spaces and control characters are given no quad in the color array, so the
				// vertex index li does not advance for them.
				if (cur <= ' ')
					continue;
				else if (cur == begin) {
					// Each quad has four vertices; the begin marker still gets the outer color and
					// the end marker resets before painting, so "a[b]c" colors only b.
					c[li] = defaultColor;
					li++;
					c[li] = defaultColor;
					li++;
					c[li] = defaultColor;
					li++;
					c[li] = defaultColor;
					li++;
					
					defaultColor = color;
					
				} else if (cur == end) {
					defaultColor = text.Color;
					c[li] = defaultColor;
					li++;
					c[li] = defaultColor;
					li++;
					c[li] = defaultColor;
					li++;
					c[li] = defaultColor;
					li++;
				} else {
					c[li] = defaultColor;
					li++;
					c[li] = defaultColor;
					li++;
					c[li] = defaultColor;
					li++;
					c[li] = defaultColor;
					li++;
				}
			}
			text.mesh.colors = c;
		}
	}
}
