/*
 * Colors each visible glyph quad of a CCText with a vertical gradient from bottomColor to
 * topColor. The gradient is scaled to the text's minBounds and maxBounds heights, and the colors
 * are written back to the text's mesh.
 */
using UnityEngine;

namespace DrateVik.TextBox {
	public sealed class CCTextVerticalColorer : CCTextModifier {
		
		public Color topColor = Color.white;
		public Color bottomColor = Color.red;
		
		public override void Modify (CCText text) {
			float min = text.minBounds.y;
			// Used to map a y value to 0..1: with min 0 and max 10, a y of 5 gives 0.5.
			float toFactor = 1f / (text.maxBounds.y - min);
			
			Vector3[] vertices = text.vertices;
			Color[] colors = text.colors;
			for (int unicharIndex = 0, vertIndex = 0, chars = text.Length;
				unicharIndex < chars;
				unicharIndex++
			) {
				char currentChar = text[unicharIndex];
				// Spaces and control characters have no quad in the vertex arrays, so vertIndex
				// advances only for visible characters.
				if (currentChar <= ' ') {
					continue;
				}

				// Vertices 0 and 1 of a quad take the color at vertex 0's height; vertices 2 and 3
				// take the color at vertex 2's height.
				Color bottom = Color.Lerp(bottomColor, topColor, (vertices[vertIndex].y - min) * toFactor);
				Color top = Color.Lerp(bottomColor, topColor, (vertices[vertIndex + 2].y - min) * toFactor);
				colors[vertIndex] = bottom;
				colors[vertIndex + 1] = bottom;
				colors[vertIndex + 2] = top;
				colors[vertIndex + 3] = top;
				vertIndex += 4;
			}
			
			text.mesh.colors = colors;
		}
	}
}
