namespace Game
{
	/// <summary>
	/// Display state of a window. InvertoryItem moves from FadeOn to Shown, and from FadeOff it
	/// detaches. The crane panel slides with the same states; its fade states move it vertically.
	/// </summary>
	public enum WindowStatus
	{
		Manual,

		WindowHidden,
		WindowFadeOn,
		WindowShown,
		WindowFadeOff,
	}
}
