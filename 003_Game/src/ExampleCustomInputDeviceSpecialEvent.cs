using Engine;
using Engine.MathEx;

namespace Game
{
	/// <summary>
	/// Defines a <see cref="InputEvent"/> for the <see cref="ExampleCustomInputDevice"/>.
	/// </summary>
	public class ExampleCustomInputDeviceSpecialEvent : InputEvent
	{
		///////////////////////////////////////////

		/// <summary>
		/// Creates an instance of event of the <see cref="ExampleCustomInputDevice"/>.
		/// </summary>
		/// <param name="device">Device that sent this event.</param>
		public ExampleCustomInputDeviceSpecialEvent( InputDevice device )
			: base( device )
		{
		}

		///////////////////////////////////////////
	}
}
