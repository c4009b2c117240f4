using System;

using UnityEngine;
using System.IO;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
    /// <summary>
    /// Abstract class for a debug mode. A debug mode is a single visualization mode of the debug interface.
    /// </summary>
    public abstract class DebugMode
    {
        /// <summary>
        /// Mapped to text colours in CreateFontStyle. Normal maps to white.
        /// </summary>
        protected enum FontColor
        {
            Normal,
            Black,
            Yellow,
            Red,
            Green
        }

        private DebugView _view;

        /// <summary>
        /// Holds GUI.backgroundColor as it was before the first SetGuiBackgroundColor. It is null
        /// when there is nothing to restore.
        /// </summary>
        private Color? color = null;
        private Texture2D _bgTexture = null;
        private GUIStyle _bgStyle = null;

        /// <summary>
        /// Defines the visible name of the debug mode.
        /// </summary>
        public abstract String Name { get; }

        /// <summary>
        /// Defines the visible description of the debug mode.
        /// </summary>
        public abstract String Description { get; }

        /// <summary>
        /// Updates the debug mode, e.g. handle input.
        /// </summary>
        public abstract void Update();

        /// <summary>
        /// Print the content of the debug mode using Unitys GUI.
        /// </summary>
        public abstract void PrintContent();
        
        /// <summary>
        /// Gets the debug view this mode belongs to.
        /// </summary>
        protected DebugView View
        {
            get { return _view; }
        }

        /// <summary>
		/// Standard constructor.
        /// </summary>
        /// <param name="view">The view in which this DebugMode happens.</param>
        public DebugMode(DebugView view)
        {
            _view = view;
        }

		/// <summary>
		/// Sets the visible component. This function is called for each not-null component,
		/// whenever the debug screen opens (or whenever a new debug modus is opened while the screen is open).
		/// </summary>
		/// <param name="component">Component.</param>
		public virtual void SetComponent(AbstractApplicationComponent component)
        {

        }

        /// <summary>
        /// This debug mode will be called prior to a scene change, giving the mode a chance to free up resources.
        /// </summary>
        public virtual void OnSceneChange(GalsaNia.UnityPlugins.Game.SceneChange.SceneChangeRequest request)
        {
        }

        /// <summary>
        /// Called after a scene change completes. DebugView forwards SceneChangeComplete here.
        /// </summary>
        public virtual void OnSceneChanged(GalsaNia.UnityPlugins.Game.SceneChange.SceneChangeRequest request)
        {
        }

        /// <summary>
        /// Sets the GUI background color.
        /// </summary>
        /// <param name="c"></param>
        protected void SetGuiBackgroundColor(Color c)
        {
            // Only the first call saves the colour, so after repeated Set calls Restore still
            // returns to the original colour.
            if (!color.HasValue)
                color = UnityEngine.GUI.backgroundColor;
            UnityEngine.GUI.backgroundColor = c;
        }

        /// <summary>
        /// Restores the GUI background color.
        /// </summary>
        protected void RestoreGuiBackgroundColor()
        {
            // Cleared after restoring, so the next Set saves a fresh colour and a second Restore
            // has no effect.
            if (color.HasValue)
            {
                UnityEngine.GUI.backgroundColor = color.Value;
                color = null;
            }
        }

        /// <summary>
        /// The texture and style are created on first use and reused on every later call.
        /// </summary>
        protected GUIStyle GetBackgroundStyle()
        {
            if (_bgTexture == null)
            {
                // Create semi transparent background
                _bgTexture = new Texture2D(1, 1);
                // Mid grey at half opacity.
                _bgTexture.SetPixel(0, 0, new Color(0.5f, 0.5f, 0.5f, 0.5f));
                _bgTexture.Apply();
            }

            if (_bgStyle == null)
            {
                _bgStyle = new GUIStyle();
                _bgStyle.normal.background = _bgTexture;
            }
            return _bgStyle;
        }

        /// <summary>
        /// Creates a new font style.
        /// </summary>
        /// <param name="fontSize">Size of the font.</param>
        /// <param name="style">The font style to use.</param>
        /// <param name="color"></param>
        /// <returns></returns>
        protected GUIStyle CreateFontStyle(int fontSize, FontStyle style = FontStyle.Normal, FontColor color = FontColor.Normal, TextAnchor alignment = TextAnchor.MiddleLeft)
        {
            GUIStyle myStyle = new GUIStyle();
            myStyle.fontSize = fontSize;
            myStyle.fontStyle = style;
            myStyle.alignment = alignment;
            switch(color)
            {
                case FontColor.Black:
                    myStyle.normal.textColor = Color.black;
                    break;
                case FontColor.Yellow:
                    myStyle.normal.textColor = Color.yellow;
                    break;
                case FontColor.Red:
                    myStyle.normal.textColor = Color.red;
                    break;
                case FontColor.Green:
                    myStyle.normal.textColor = Color.green;
                    break;
                // FontColor.Normal and any unlisted value give white.
                default:
                    myStyle.normal.textColor = Color.white;
                    break;
            }
            return myStyle;
        }        

        /// <summary>
        /// Gets the a unique filename for the log using the platform-specific log folder.
        /// </summary>        
		/// <param name="postfix">String to append after the current time. Shall not contain any special characters (/, \, :)</param>
        /// <param name="extension">Extension of the file.</param>
		/// <returns>A time-stamped filename in the platform-specific log folder.</returns>
        protected string GetUniqueLogFile(string postfix, string extension = "log")
        {
            string root = "";

            // On consoles the root is derived from dataPath and is not created here. Only the
            // desktop folder is created when missing.
            if (Application.platform == RuntimePlatform.XBOX360)
            {
                root = Application.dataPath;
            }

            else if (Application.platform == RuntimePlatform.PS3)
            {
                root = Application.dataPath;
                // Two levels above dataPath.
                root = Path.Combine(root, "..");
                root = Path.Combine(root, "..");
            }

            else
            {
                root = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                root = Path.Combine(root, "The Raven");
                if (!Directory.Exists(root))
                    Directory.CreateDirectory(root);
            }

            DateTime now = DateTime.Now;
            // Padding is a minimum of two digits, so the year keeps all its digits. 09:05:03
            // becomes "09-05-03", and the trailing space separates the stamp from the postfix.
            string s = now.Year.ToString("00") + "-" + now.Month.ToString("00") + "-" + now.Day.ToString("00") + "-" + now.Hour.ToString("00") + "-" + now.Minute.ToString("00") + "-" + now.Second.ToString("00") + " ";
            
            // The name is unique only to the second: the same postfix and extension within one
            // second give the same path.
            s += postfix + "." + extension;

            return Path.Combine(root, s);
        }
    }
}
