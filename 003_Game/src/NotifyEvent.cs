/*
 * Lists three notification kinds: resize, opened and closed.
 */
namespace Game
{
	public enum NotifyEvent
	{
		OnResize,
		OnOpened,
		OnClosed,
	}
}
