/*
 * Settings asset for the drunken punch minigame: target size, normal and on-target cursor
 * textures, and a list of targets with four textures each and a name that defaults to Default.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Minigames.DrunkenPunch
{
	public class DrunkenPunchSettings : ScriptableObject
	{
		[System.Serializable]
		public class Target
		{
			public Texture					Texture;
			public Texture					Base;
			public Texture					FX;
			public Texture					Typo;

			public string					Name							= "Default";
		}
		
		public float						TargetWidth;
		public float						TargetHeight;
		public Texture						Cursor;
		public Texture						CursorOnTarget;

		public List <Target>				Targets							= new List <Target>();
	}
}
