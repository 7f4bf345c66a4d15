// Aim panel of a cannon (screen message "CannonWindow:<entity name>", closed by "CloseCannonWindow"):
// the catapult panel (KatapultaWindow, ControlWindow.gui) on the HOKatapulta entity of that name.
namespace Game
{
	public class CannonWindow : KatapultaWindow
	{
		public CannonWindow(string entityName)
		{
			this.entityName = entityName;
		}
	}
}
