using System;

namespace GalsaNia.UnityPlugins.Game
{
    /// <summary>
    /// Types of debug levels, particularly with respect to the QA menu.
    /// </summary>
    public enum DebugLevel
    {
        None = 0,
        QA = 10,
        Development = 100
    }

    /// <summary>
    /// Current state of the application.
    /// </summary>
    public enum ApplicationState
    {
        /// <summary>
        /// None is 0, the default for an unset field.
        /// </summary>
        None,
        Ingame,
		MainMenu,
        IngameMenu,
        Loading,
        Notebook,
        Splash,
        Credits,
        Info,
        Start
    }

    /// <summary>
    /// Callback invoked when an application action has completed.
    /// </summary>
    public delegate void ApplicationActionCompleteCallback(ApplicationActionResult result);

    /// <summary>
    /// Parameters to <see cref="ApplicationActionCompleteCallback"/>.
    /// </summary>
    public enum ApplicationActionResult
    {
        Success,
        /// <summary>
        /// The operation was canceled (regularly), for example due to the dismissal of a notification.
        /// This value does not indicate a failure.
        /// </summary>
        Canceled,
        /// <summary>
        /// The operation failed.
        /// </summary>
        Failed,
    }

    /// <summary>
    /// User operations which can suspend control.
    /// </summary>
    [Flags]
    public enum BlockOperations
    {
        /// <summary>
        /// Each member is a distinct bit, so several operations can be blocked at once and combined
        /// with |.
        /// </summary>
        None = 0,
        SceneChange = 1,
        BlockingSequence = 2,
        ActiveSequence = 4,
        DialogSystem = 8,
        Gui = 16,
        Inventory = 32,
        Minigame = 64,
        Notification = 128,
        /// <summary>
        /// Everything except SceneChange and Minigame.
        /// </summary>
        FullUiBlock = BlockingSequence | ActiveSequence | DialogSystem | Gui | Inventory | Notification
    }

    /// <summary>
    /// User operations which can cause a pause.
    /// </summary>
    [Flags]
    public enum PauseOperations
    {
        /// <summary>
        /// Bit flags, so several pause causes can be combined with |.
        /// </summary>
        None = 0,
        Pause = 1,
        Constrained = 2,
        Suspended = 4,
        Notification = 8
    }
}
