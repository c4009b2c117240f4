/*
 * Provides debug hotkeys and a bug-report snapshot tool. Update must be polled every frame with
 * the application, and the application's debug level decides which keys work. A snapshot runs as a
 * coroutine through RunAsync. It writes logs, versions, a screenshot and possibly the autosave
 * into a new timestamped folder. At the Development level the coroutine pauses the game and waits
 * for a summary typed into a text field drawn by OnGUI, so OnGUI has to be called every GUI pass
 * while it waits. The coroutine and OnGUI share _inputPending and _pendingContent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.DebugView;
using GalsaNia.UnityPlugins.Game.Notification;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.Savegame;
using GalsaNia.UnityPlugins.Game.Sequence;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Util
{
    public static class DebugKeys
    {
        private static bool _inputPending = false;
        private static string _pendingContent;

        public static void Update(AbstractGameApplication application)
        {
            // With debugging off, the only key handled is left Ctrl + left Alt + S, which creates
            // a snapshot.
            if (application.GetDebugLevel() == DebugLevel.None)
            {
                if (Input.GetKeyDown(KeyCode.S) && Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftAlt))
                    CreateSnapshot(application);
            }
            else
            {
                // capture screenshot as png file
                if (Input.GetKeyDown(KeyCode.F1))
                    CaptureScreenshot(1);
                if (Input.GetKeyDown(KeyCode.F2))
                    CaptureScreenshot(2);
                if (Input.GetKeyDown(KeyCode.F3))
                    CaptureScreenshot(3);
                if (Input.GetKeyDown(KeyCode.F4))
                    CaptureScreenshot(4);

                // quick save
                if (Input.GetKeyUp(KeyCode.F5) || Input.GetKeyDown(KeyCode.JoystickButton8))
            	   application.SavegameManager.Save("QUICKSAVE");
            	
            	// Loads the newest savegame by CreationDateTime; nothing happens when there are
            	// none.
            	if (Input.GetKeyUp(KeyCode.F7))
            	{
            		var savegames = application.SavegameManager.GetSavegames();
            		
            		var latests = savegames.OrderByDescending(item => item.CreationDateTime).ToArray();
            		
            		if (latests.Length > 0)
            			application.SavegameManager.Load(latests[0]);
            	}

                if (Input.GetKeyUp(KeyCode.F6))
                {
                    application.Minigames.StartMinigame("minigames_poker");
                }

                if (Input.GetKeyUp(KeyCode.F8))
                    application.Notifications.AddNotification(NotificationFactory.CreateInfo("INFO", NotificationFactory.BaseNotificatonData.Priority.Info));

                // F9 returns to the start state. A running game (Ingame or IngameMenu) is stopped
                // through StopGame, while any other state is switched directly.
                if (Input.GetKeyUp(KeyCode.F9))
            	{
            		if (application.ApplicationState == ApplicationState.Ingame ||
            		    application.ApplicationState == ApplicationState.IngameMenu)
						application.StopGame(true, ApplicationState.Start);    		
            		else
						application.SetApplicationState(ApplicationState.Start);
            	}

                // create snapshot
                if (Input.GetKeyUp(KeyCode.F11))
                    CreateSnapshot(application);

                // The keys below exist only at the Development level.
                if (application.GetDebugLevel() == DebugLevel.Development)
                {
                    // refresh/regenerate scenes
                    if (Input.GetKeyUp(KeyCode.F10))
                        application.SceneManager.RefreshSceneObjects();

                    // pause/unpause
                    if (Input.GetKeyUp(KeyCode.Pause))
                    {
                        if (application.Paused)
                            application.UnPause(PauseOperations.Pause);
                        else
                            application.Pause(PauseOperations.Pause);
                    }

                    // SET FRAMERATE
                    if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                    {
                        // While either Ctrl key is held, keypad 1 to 3 set the target frame rate
                        // instead of the game speed.
                        if (Input.GetKeyUp(KeyCode.Keypad1))
                            Application.targetFrameRate = 60;
                        if (Input.GetKeyUp(KeyCode.Keypad2))
                            Application.targetFrameRate = 20;
                        if (Input.GetKeyUp(KeyCode.Keypad3))
                        {
                            Debug.Log("TARGET FRAMERATE SET TO: 5");
                            Application.targetFrameRate = 5;         // unity only supports VSYNC off + targetFramerate at the moment
                            QualitySettings.vSyncCount = 0;
                        }
                    }
                    else
                    {
                        // NORMAL
                        if (Input.GetKeyUp(KeyCode.Keypad1))
                            application.GameSpeed = 1f;
                        // SLOW
                        if (Input.GetKeyUp(KeyCode.Keypad2))
                            application.GameSpeed = 0.5f;
                        // Keypad 3 is the slowest setting at 0.2. The fast keys 4 to 9 double the
                        // speed from 2 up to 64.
                        if (Input.GetKeyUp(KeyCode.Keypad3))
                            application.GameSpeed = 0.2f;
                        // FAST
                        if (Input.GetKeyUp(KeyCode.Keypad4))
                            application.GameSpeed = 2f;
                        if (Input.GetKeyUp(KeyCode.Keypad5))
                            application.GameSpeed = 4f;
                        if (Input.GetKeyUp(KeyCode.Keypad6))
                            application.GameSpeed = 8f;
                        if (Input.GetKeyUp(KeyCode.Keypad7))
                            application.GameSpeed = 16f;
                        if (Input.GetKeyUp(KeyCode.Keypad8))
                            application.GameSpeed = 32f;
                        if (Input.GetKeyUp(KeyCode.Keypad9))
                            application.GameSpeed = 64f;
                    }

                    // FAST FORWARD
                    if (Input.GetKeyUp(KeyCode.JoystickButton6))
                        application.GameSpeed = (application.GameSpeed == 8f) ? 1f : 8f;

                    // if game speed is about four times or more then skip all running sequences:
                    if (application.GameSpeed > 3.9f)
                    {
                        // This runs every frame while the speed exceeds 3.9. Speeds of 4 and up
                        // keep skipping active sequences: that covers keypad 5 to 9, or 8 from
                        // joystick button 6, which toggles between 8 and 1 and jumps to 8 from any
                        // other speed. Speed 2 does not skip.
                        if (application.GameContext != null && application.GameContext.SequencePlayer.IsActive)
                            application.GameContext.SequencePlayer.Skip();
                    }
                }
            }
        }

        /// <summary>
        /// Timestamp for file and folder names. The pattern has no colons and sorts in time order
        /// as plain text.
        /// </summary>
        public static string GetDateTime()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HHmmss");
        }

        /// <summary>
        /// superSize is passed to Unity as the resolution multiplier, so F1 to F4 save at 1 to 4
        /// times the screen size.
        /// </summary>
        private static void CaptureScreenshot(int superSize)
        {
            // get fallback path and filenames
            string path = PathUtil.CombinePath(PathUtil.GetUserPath(), "screenshots");

            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

			
            Application.CaptureScreenshot(Path.Combine(path, GetDateTime() + ".png"), superSize);
        }

        /// <summary>
        /// Starts the snapshot coroutine through the application and returns at once.
        /// </summary>
        private static void CreateSnapshot(AbstractGameApplication application)
        {
           application.RunAsync(CreateSnapshotAsync(application));
        }

		private static IEnumerator CreateSnapshotAsync(AbstractGameApplication application)
		{
			// get fallback path and filenames
            string path = PathUtil.CombinePath(PathUtil.GetUserPath(), "snapshots", GetDateTime());

            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
				
			// The autosave is copied only when its item is less than ten minutes old and the file
			// exists, so an older autosave is left out.
			if (application.SavegameManager.AutosaveItem != null &&
				DateTime.Now - application.SavegameManager.AutosaveItem.CreationDateTime < TimeSpan.FromMinutes(10))
			{
				string savegame = PathUtil.CombinePath(PathUtil.GetSavegameFolder(), "autosave.ksg");
				if (File.Exists(savegame))
					File.Copy(savegame, Path.Combine(path, GetDateTime() + ".ksg"));
			}
			
			// Copies output_log.txt from the data folder when it is present.
			string datapath = PathUtil.CombinePath(Application.dataPath, "output_log.txt");
			if (File.Exists(datapath))
			{
				File.Copy(datapath, PathUtil.CombinePath(path, "output_log.txt"));
			}
			
			// log sequence infos (if there's an ongoing sequence)
			if (application.GameContext != null && application.GameContext.SequencePlayer.IsActive)
			{
				// sequence.log holds one info block per playing sequence. It is written only while
				// the sequence player is active.
				StreamWriter writer2 = File.CreateText(PathUtil.CombinePath(path, "sequence.log"));
				
				foreach (var sequence in application.GameContext.SequencePlayer.PlayingSequences)
				{
					writer2.Write(SequenceDebugMode.GetSequenceInfoString(sequence));
				}
				
				writer2.Close();
			}
			
			// version.log lists the game version, then this assembly's version, then one line per
			// episode as id, tab, version.
			StreamWriter writer = File.CreateText(PathUtil.CombinePath(path, "version.log"));
			writer.WriteLine("GAME:\t" + application.GetGameVersion());
			writer.WriteLine("PLAYER:\t" + Assembly.GetExecutingAssembly().GetName().Version);
			foreach (var item in application.ChapterLoader.Episodes)
			{
				writer.WriteLine(item.Id + ":\t" + item.Version);
			}
			writer.Close();
			
			// dump screenshot
            string pngPath = PathUtil.CombinePath(path, "screenshot.png");
            Application.CaptureScreenshot(pngPath);


			yield return null;
			
			// Only at the Development level, this pauses the game and yields each frame until
			// OnGUI sees Return. It then unpauses and writes snapshot.xml with the typed summary,
			// the chapter name and the loaded scene name.
			if (application.GetDebugLevel() == DebugLevel.Development)
			{
				// ask for additional info
#region Input Dialog
                _inputPending = true;
                application.Pause(PauseOperations.Pause);
                _pendingContent = "";

				while (_inputPending)
				{
				    yield return null;
				}
#endregion

                application.UnPause(PauseOperations.Pause);
                
                // craete xml document for snapshot info !
                XmlDocument doc = new XmlDocument();

                XmlElement rootNode = doc.CreateElement("snapshot");

                doc.AppendChild(rootNode);

                CreateTextNode("summary", _pendingContent, rootNode);

                CreateTextNode("chapter", application.GetCurrentChapterName(), rootNode);
                CreateTextNode("scene", Application.loadedLevelName, rootNode);

                doc.Save(PathUtil.CombinePath(path, "snapshot.xml"));
			}
			
            // The confirmation message needs a DebugView. Without one, the snapshot is still
            // written but not announced.
            if (application.DebugView != null)
                application.DebugView.ShowMessage("Created Snapshot at '" + path + "'", 3);
		}
		
		/// <summary>
		/// Draws the summary field only while the coroutine waits. The control name content lets
		/// FocusControl keep keyboard focus on the field each pass. Example: on a 1920 by 1080
		/// screen the field spans x 660 to 1360 at y 530 and is 20 high.
		/// </summary>
		public static void OnGUI(AbstractGameApplication application)
		{
			if (_inputPending)
			{
				UnityEngine.GUI.SetNextControlName("content");
				_pendingContent = UnityEngine.GUI.TextField(new Rect(Screen.width/2f - 300f, Screen.height/2f - 10f, 700f, 20f), _pendingContent);
				UnityEngine.GUI.FocusControl("content");
				
				// Return on any event of the pass ends the wait. The typed text stays in
				// _pendingContent for snapshot.xml.
				if (Event.current.keyCode == KeyCode.Return)
				{
					_inputPending = false;
				}
			}
		}
		
		/// <summary>
		/// Adds a child element called name under parent, with content as its text. InnerText
		/// escapes markup characters.
		/// </summary>
		private static void CreateTextNode(string name, string content, XmlElement parent)
		{
			XmlElement element = parent.OwnerDocument.CreateElement(name);
	        parent.AppendChild(element);
			element.InnerText = content;
		}
	
		/// <summary>
		/// Writes the current scene id, then a header and the full transform hierarchy for each
		/// SceneCharacter the scene manager returns. GameContext must not be null.
		/// </summary>
		private static void LogCharacterSkellies(StreamWriter writer, AbstractGameApplication application)
		{

			var scene = application.GameContext.CurrentScene;
			writer.WriteLine("Current Scene is " + scene.Id);
			var actors = application.SceneManager.GetAllObjects().OfType<SceneCharacter>();
			
			foreach (var actor in actors)
			{
				writer.WriteLine("*****" + actor.Identifier + " *****");
				LogBoneRecursive(actor.GameObject.transform, writer);
			}
		}
		
		
        /// <summary>
        /// Depth-first dump of every descendant transform. Each one gets a line with local
        /// position, euler rotation and scale, then its localToWorldMatrix rows indented by the
        /// header's length, then its children with two more spaces of prefix. Example: a child of a
        /// child of the root has a two-space prefix, so '  hand -&gt;' is 9 characters and its
        /// matrix rows are indented nine spaces.
        /// </summary>
        private static void LogBoneRecursive(Transform transform, StreamWriter writer, string prefix = "")
        {
			foreach (Transform child in transform)
            {
           	// log name	
            	var line = prefix + child.name + " ->";
		
                writer.WriteLine(line + " [P]"
                                  + child.localPosition + " "
                                  + "[R]" + child.localRotation.eulerAngles + " "
                                  + "[S]" + child.localScale);

            	var str = child.localToWorldMatrix.ToString();
				
				var lines = str.Split(new string[] { "\n" }, StringSplitOptions.None);
				
				var padLeft = "".PadLeft(line.Length);
				
				foreach (var line2 in lines)
				{
					writer.WriteLine(padLeft + line2);
				}
				
                LogBoneRecursive(child, writer, prefix + "  ");
            }
        }
    }
}
