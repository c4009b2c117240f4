/*
 * Recolors a text mesh per glyph: printable characters between the first characters of
 * rangeBeginSymbol and rangeEndSymbol get color, others the text's Color, then the colors are
 * assigned back to the mesh.
 */
using UnityEngine;

namespace DrateVik.TextBox {

	public sealed class CCTextRangeColorer : CCTextModifier {
		public Color color;
		public string rangeBeginSymbol = "A";
		public string rangeEndSymbol = "Z";

		public override void Modify (CCText text) {
			char rangeBegin = rangeBeginSymbol[0];
			char rangeEnd = rangeEndSymbol[0];
			Color defaultColor = text.Color;
			Color[] colors = text.colors;
			for (int c = 0, i = 0, n = text.Length; c < n; c++) {
				char ch = text[c];	
				// Characters at or below space own no four vertex slots, so i skips them: "A b"
				// colors slots 0-3 and gives slots 4-7 the default.
				if (ch <= ' ') {
					continue;
				}
				if (ch >= rangeBeginSymbol[0] && ch <= rangeEndSymbol[0]) {
					colors[i] = color;
					colors[i + 1] = color;
					colors[i + 2] = color;
					colors[i + 3] = color;
				}
				else {
					colors[i] = defaultColor;
					colors[i + 1] = defaultColor;
					colors[i + 2] = defaultColor;
					colors[i + 3] = defaultColor;
				}
				i += 4;
			}
			text.mesh.colors = colors;
		}
	}
}
