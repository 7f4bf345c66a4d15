namespace Game
{
    /// <summary>
    /// Slide state of the crane panel; fade states move it vertically.
    /// </summary>
    public enum WindowStatus
    {
        WindowShown,
        WindowHidden,
        WindowFadeOff,
        WindowFadeOn,
    }
}
