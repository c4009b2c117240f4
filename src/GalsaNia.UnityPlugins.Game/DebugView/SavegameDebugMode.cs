using System;
using System.IO;
using UnityEngine;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.Savegame;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
	/// <summary>
	/// Saves General Debug-Informations.
	/// </summary>
	public class SavegameDebugMode : DebugMode
	{
		OptionsCollection _options;
		/// <summary>
		/// Creates a General Debug Mode.
		/// </summary>
		/// <param name="view">View for the mode to register at.</param>
		public SavegameDebugMode(DebugView view)
			: base (view)
		{
			_options = new OptionsCollection();
		}
		
		/// <summary>
		/// Provides the name for the UI (tabloid).
		/// </summary>
		public override string Name
		{
			get
			{
				return "Savegames";
			}
		}
		
		public override string Description
		{
			get
			{
				return "";
			}
		}
		
		/// <summary>
		/// Checks for updates.
		/// </summary>
		public override void Update()
		{
		}
		
		/// <summary>
		/// Prints the actual content of the debug mode (UI).
		/// </summary>
		public override void PrintContent()
		{
			// Without the application or its savegame manager the tab draws nothing.
			if(View.Application == null) return;
			if(View.Application.SavegameManager == null) return;
			
			// The label shows the current state, and a click flips it.
			if(GUILayout.Button("Action Autosave: " + (View.Application.ActionAutosave ? "on" : "off")))
				View.Application.ActionAutosave = !View.Application.ActionAutosave;
			
			GUILayout.Label("--");
			
			if(GUILayout.Button("new Save"))
				View.Application.SavegameManager.Save("Debug Save", null);
			
			GUILayout.Label("--");
			
			// The savegame list is fetched again on every GUI pass.
			foreach(AbstractSavegameItem item in View.Application.SavegameManager.GetSavegames())
			{
				if(GUILayout.Button(GetSavegameString(item)))
				{
					View.Application.SceneManager.SendLogicEnter = true;
					View.Application.SavegameManager.Load(item, null);
				}
			}
		}
		
		/// <summary>
		/// Builds a three-line label: name with file name, current scene, then play time and
		/// creation date.
		/// </summary>
		private string GetSavegameString(AbstractSavegameItem item)
		{
			string str = "";
			
			str += item.Name +" ";
			str += string.Format("({0}){1}", Path.GetFileNameWithoutExtension(item.Filename), Environment.NewLine);
			str += item.CurrentScene+Environment.NewLine;
			// Only the hours component is shown, so 1 day 2:05:03 of play displays as 02:05:03.
			str += item.TimePlayed.Hours.ToString("00")+":"+
					item.TimePlayed.Minutes.ToString("00") + ":" +
					item.TimePlayed.Seconds.ToString("00");
			str += " - ";
			str += item.CreationDateTime;
			
			return str;
		}
	}
}
