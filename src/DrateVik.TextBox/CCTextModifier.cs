/*
 * Base class for modifier assets that change a CCText. UpdateAllCCText calls UpdateText on every
 * loaded CCText whose Modifier is this asset.
 */
using UnityEngine;

namespace DrateVik.TextBox {
	public abstract class CCTextModifier : ScriptableObject {
		
		public abstract void Modify (CCText text);
		
		public void UpdateAllCCText () {
			Object[] texts = FindObjectsOfType(typeof(CCText));
			for (int i = 0; i < texts.Length; i++) {
				CCText text = (CCText)texts[i];
				if (text.Modifier == this) {
					text.UpdateText();
				}
			}
		}
	}
}
