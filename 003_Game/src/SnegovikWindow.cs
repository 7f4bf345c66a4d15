/*
 * DoorWindow puzzle whose completion check first brings "Oskolok8" down to "Oskolok1" to front in
 * that order. This leaves "Oskolok1" frontmost before the base test runs.
 */
namespace Game
{
	using Engine.Renderer;
	using Engine.UISystem;
	using Engine.Utils;
	using Engine.MapSystem;
	using Engine.MathEx;

	public class SnegovikWindow : DoorWindow
	{
		public SnegovikWindow()
		{
			resourceName = "Gui\\MyGUI\\SnegovikPuzzle.gui";
		}

		public SnegovikWindow(string a_resource)
		{
			// The given resource name is appended to resourcePath.
			resourceName = resourcePath + a_resource;
		}

		protected override bool TestForComplite()
		{
			for (int i = 8; i > 0; i--)
			{
				string nm = "Oskolok" + i.ToString();
				Control ctrl = base.Controls[Name + "\\" + nm];
				if (ctrl != null) 
				{
					window.Controls.BringToFront(ctrl);
				}
			}
			return base.TestForComplite();
		}
	}
}
