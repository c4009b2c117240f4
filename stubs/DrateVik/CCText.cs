// Stand-in for DrateVik.TextBox.CCText, the text-box package's text mesh behaviour (the package is not in the repo).
using System.Collections.Generic;
using UnityEngine;

namespace DrateVik.TextBox {
	public sealed class CCText : MonoBehaviour {

		public string text = "";
		public CCFont font;
		public Color color = Color.white;
		public CCTextModifier modifier;

		public Mesh mesh { get; private set; }
		public Vector3[] vertices { get; private set; }
		public Color[] colors { get; private set; }
		public Vector3 minBounds { get; private set; }
		public Vector3 maxBounds { get; private set; }

		public Color Color { get { return color; } }
		public CCTextModifier Modifier { get { return modifier; } }
		public int Length { get { return text.Length; } }
		public char this[int index] { get { return text[index]; } }

		private void Start () {
			UpdateText();
		}

		/// <summary>
		/// Lays out one quad per visible character (from the line top, y up, lines advance by the baseline) and applies the modifier.
		/// </summary>
		public void UpdateText () {
			List<Vector3> verts = new List<Vector3>();
			List<Vector2> uv = new List<Vector2>();
			List<int> triangles = new List<int>();
			Vector3 pen = Vector3.zero;
			Vector3 min = Vector3.zero, max = Vector3.zero;

			for (int i = 0; i < text.Length; i++) {
				char c = text[i];
				if (c == '\n') {
					pen.x = 0f;
					pen.y -= font.baseline;
					continue;
				}
				if (c <= ' ') {
					if (c == ' ') {
						pen.x += font.spaceAdvance;
					}
					continue;
				}

				// missing glyphs keep an empty quad, so modifiers find four vertices per visible character
				CCFont.Char ch = font[c] ?? new CCFont.Char();
				float left = pen.x + ch.xOffset, top = pen.y + ch.yOffset;
				int start = verts.Count;
				verts.Add(new Vector3(left, top));
				verts.Add(new Vector3(left + ch.width, top));
				verts.Add(new Vector3(left + ch.width, top - ch.height));
				verts.Add(new Vector3(left, top - ch.height));
				uv.Add(new Vector2(ch.uMin, ch.vMax));
				uv.Add(new Vector2(ch.uMax, ch.vMax));
				uv.Add(new Vector2(ch.uMax, ch.vMin));
				uv.Add(new Vector2(ch.uMin, ch.vMin));
				triangles.AddRange(new[] { start, start + 1, start + 2, start, start + 2, start + 3 });

				if (start == 0) {
					min = max = verts[0];
				}
				min = new Vector3(Mathf.Min(min.x, left), Mathf.Min(min.y, top - ch.height));
				max = new Vector3(Mathf.Max(max.x, left + ch.width), Mathf.Max(max.y, top));

				bool kerned = font.supportsKerning && i + 1 < text.Length;
				pen.x += kerned ? ch.AdvanceWithKerning(text[i + 1]) : ch.advance;
			}

			vertices = verts.ToArray();
			colors = new Color[vertices.Length];
			for (int i = 0; i < colors.Length; i++) {
				colors[i] = color;
			}
			minBounds = min;
			maxBounds = max;

			if (mesh == null) {
				mesh = new Mesh();
				MeshFilter filter = GetComponent<MeshFilter>();
				if (filter != null) {
					filter.sharedMesh = mesh;
				}
			}
			mesh.Clear();
			mesh.vertices = vertices;
			mesh.uv = uv.ToArray();
			mesh.colors = colors;
			mesh.triangles = triangles.ToArray();
			mesh.RecalculateBounds();

			if (modifier != null) {
				modifier.Modify(this);
			}
		}
	}
}
