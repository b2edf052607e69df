namespace MekmTranslator
{
    /// <summary>
    /// Values match the Win32 message numbers they are named after.
    /// </summary>
    public enum WindowsMessageDefinition
    {
        Wm_Keydown = 0x0100,
        Wm_Syskeydown = 0x0104,
    }

    public enum PeekMessageRemove
    {
        PmRemove = 0x0001,
    }
}
