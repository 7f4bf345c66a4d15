// Newspaper intro of a new game (main menu, New Game): shows its layout until a click, Space or
// Escape, then gives its place in the parent to HOSelectModeWindow (easy or normal, then level 1).
using Engine;
using Engine.UISystem;

namespace Game
{
	public class NewspaperWindow : Control
	{
		protected override void OnAttach()
		{
			base.OnAttach();

			TopMost = true;
			MouseCover = true;

			Control window = ControlDeclarationManager.Instance.CreateControl("Gui\\MyGUI\\Newspaper.gui");
			if (window != null)
			{
				Controls.Add(window);
			}

			this.MouseDown += Click;
		}

		private void Click(Control sender, EMouseButtons button)
		{
			// A second click or key in the same frame must not open a second mode picker.
			if (IsShouldDetach())
				return;

			SetShouldDetach();
			Parent.Controls.Add(new HOSelectModeWindow());
		}

		protected override bool OnKeyDown(KeyEvent e)
		{
			if (base.OnKeyDown(e))
				return true;

			if (e.Key == EKeys.Escape || e.Key == EKeys.Space)
			{
				Click(null, 0);
				return true;
			}

			return false;
		}
	}
}
