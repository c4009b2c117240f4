namespace GalsaNia.UnityPlugins.Game.InputProvider
{
    /// <summary>
    /// Actions the input providers map their devices to. Each action is one bit of the provider's action masks.
    /// </summary>
    public enum InputAction
    {
        /// <summary>
        /// Each value must stay a distinct single bit so that actions can be combined and tested in
        /// masks. The next free bit is 0x1000.
        /// </summary>
        MainAction = 0x1,
        SecondaryAction = 0x2,
        BackAction = 0x4,
        EscapeAction = 0x8,
        DragAction = 0x10,
        SelectAction = 0x20,
        PreviousAction = 0x40,
        NextAction = 0x80,
        HotspotAction = 0x100,
        InvetoryAction = 0x200,
        NotebookAction = 0x400,
        BugreportAction = 0x800
    }
}
