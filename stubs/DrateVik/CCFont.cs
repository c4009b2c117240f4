// Stand-in for DrateVik.TextBox.CCFont, the text-box package's bitmap font asset (the package is not in the repo).
using System;
using UnityEngine;

namespace DrateVik.TextBox {
	public sealed class CCFont : ScriptableObject {

		[Serializable]
		public sealed class Char {
			public int id;
			public float advance, width, height, xOffset, yOffset;
			public float uMin, uMax, vMin, vMax;
			public int[] kerningIds = new int[0];
			public float[] kerningAmounts = new float[0];

			public float AdvanceWithKerning (char next) {
				int i = Array.IndexOf(kerningIds, (int)next);
				return i < 0 ? advance : advance + kerningAmounts[i];
			}
		}

		// asciiChars[c - ' '] for ' ' to '~' (entries whose id differs are missing glyphs), otherChars the rest
		public Char[] asciiChars = new Char[0];
		public Char[] otherChars = new Char[0];
		public float baseline;
		public float spaceAdvance;
		public bool supportsKerning;

		public bool HasChar (char c) {
			return Find(c) != null;
		}

		public Char this[char c] {
			get { return Find(c); }
		}

		private Char Find (char c) {
			int i = c - ' ';
			if (i >= 0 && i < asciiChars.Length) {
				Char ch = asciiChars[i];
				if (ch != null && ch.id == c) {
					return ch;
				}
			}
			return Array.Find(otherChars, ch => ch != null && ch.id == c);
		}
	}
}
