/*
 * Holds the world position an element had when NewTreeBehaviour started.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
public class TreeElementBehaviour : MonoBehaviour {
	public Vector3 originalPosition;
}
}
