/*
 * Debug view page that lists the application's game version, the version of the assembly
 * containing this class, read once by reflection in the constructor, and the id and version of
 * every episode the chapter loader knows, with an empty label after each entry as a spacer.
 */
using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using System.Reflection;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
    // Displays Version Number
    public class VersionDebugMode : DebugMode
    {
        private string _playerVersion;
        
        public override string Name { get { return "Versions"; } }
        public override string Description { get { return ""; } }

        public VersionDebugMode( DebugView view ) : base(view) {
            _playerVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
        
        /// <summary>
        /// The content has no per-frame state, so there is nothing to update.
        /// </summary>
        public override void Update() {}

        public override void PrintContent()
        {
            GUILayout.Label("Game Version:");
            GUILayout.Label(View.Application.GetGameVersion());
            GUILayout.Label("");

            GUILayout.Label("Player Version:");
            GUILayout.Label(_playerVersion);
            GUILayout.Label("");

            foreach (EpisodeInfo lInfo in View.Application.ChapterLoader.Episodes) {
                GUILayout.Label(lInfo.Id + ":");
                GUILayout.Label(lInfo.Version);
                GUILayout.Label("");
            }
        }
    }
}
