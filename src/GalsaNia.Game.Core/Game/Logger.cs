using System;

using GalsaNia.Game.Core.Assets;

namespace GalsaNia.Game.Core.Game
{
    public class AssetMessageEventArgs : EventArgs
    {
        public Asset Asset { get; set; }
        public string Message { get; set; }

        public AssetMessageEventArgs(Asset a, string message)
        {
            Asset = a;
            Message = message;
        }
    }

    /// <summary>
    /// Singleton logger that notifies registered callbacks whenever an asset is used,
    /// i.e. when the logger receives an assetUsed log message.
    /// </summary>
    public class Logger
    {
        #region events

        public event AssetMessageEventHandler AssetUsed;
        #endregion

        private static Logger instance;
       
        /// <summary>
        /// Private so that all callers share the one instance from Instance.
        /// </summary>
        private Logger()
        {
        }

        /// <summary>
        /// Returns the singleton logger instance
        /// </summary>
        public static Logger Instance
        {
            get
            {
                // Created on first access, so every subscriber registers on the same object.
                if (instance == null)
                {
                    instance = new Logger();
                }
                return instance;
            }
        }

        public void Reset() 
        { 
        }

        /// <summary>
        /// This function logs when assets are used. This is used when the debug mode is on
        /// for testing.
        /// </summary>
        /// <param name="asset">the asset that is contained in the log message</param>
        /// <param name="message">message i.e. a stacktrace of the assetstate statechart</param>
        public void LogAssetUsed(Asset asset, string message)
        {
            // Handlers run synchronously on the calling thread, and any exception they throw
            // reaches the caller.
            RaiseAssetUsed(new AssetMessageEventArgs(asset, message));
        }

        /// <summary>
        /// Event raising when an asset is used
        /// </summary>
        private void RaiseAssetUsed(AssetMessageEventArgs assetMessageEventArgs)
        {
            // Raising an event with no subscribers would throw NullReferenceException, hence the
            // check.
            if (AssetUsed != null)
            {
                AssetUsed(this, assetMessageEventArgs);
            }
        }
    }
}
