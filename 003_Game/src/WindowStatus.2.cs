namespace Game
{
	/// <summary>
	/// Display state of a window. InvertoryItem moves from FadeOn to Shown, and from FadeOff it
	/// detaches.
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
