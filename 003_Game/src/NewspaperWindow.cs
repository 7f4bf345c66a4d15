// Newspaper intro of a new game (main menu, New Game): shows its layout until a click, then gives its place in
// the parent to HOSelectModeWindow (easy or normal, then level 1).
using Engine;
using Engine.UISystem;

namespace Game
{
	public class NewspaperWindow : Control
	{
		protected override void OnAttach()
		{
			base.OnAttach();

			MouseCover = true;

			Control window = ControlDeclarationManager.Instance.CreateControl("Gui\\MyGUI\\Newspaper.gui");
			Controls.Add(window);

			this.MouseDown += Click;
		}

		private void Click(Control sender, EMouseButtons button)
		{
			SetShouldDetach();
			Parent.Controls.Add(new HOSelectModeWindow());
		}
	}
}
