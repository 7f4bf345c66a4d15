/*
 * Shows a modal help overlay built from HOHelp.gui on top of everything, and pauses the
 * hidden-object game window while it is open. Any mouse press on the overlay, Escape, Space or the
 * exit button restores the earlier pause state and detaches it. Detaching also removes a sibling
 * "HOHelpBG" control from the parent.
 */
using Engine;
using Engine.FileSystem;
using Engine.UISystem;
using Engine.MathEx;
using Engine.EntitySystem;

namespace Game
{
	public class HOHelpWindow : Control
	{
		bool oldPause;

		public HOHelpWindow()
		{

		}

		protected override void OnAttach()
		{
			base.OnAttach();

			TopMost = true;
			MouseCover = true;

			Control window = ControlDeclarationManager.Instance.CreateControl("Gui\\MyGUI\\HOHelp.gui");
			Controls.Add(window);

			Control skipBtn = window.Controls["HUD\\Panel\\SkipButton"];
			if (skipBtn != null)
			{
				skipBtn.Visible = true;
			}

			HiddenObjectGameWindow hidGameWindow = GameEngineApp.Instance.GetGameWindow<HiddenObjectGameWindow>();
			if (hidGameWindow != null)
			{
				// The previous pause state is kept so that closing the help restores it rather
				// than always unpausing. If no game window exists, it stays false.
				oldPause = hidGameWindow.Pause;
				hidGameWindow.Pause = true;
			}

			this.MouseDown += Click;

			((Button)window.Controls["ExitButton"]).Click += ExitToMainMenu_Click;
		}


		void ExitToMainMenu_Click(Button sender)
		{
			Click(null, 0);
		}

		protected override void OnDetach()
		{
			// The background is a separate sibling under the same parent, so it is detached here
			// along with the overlay.
			Control bg = this.Parent.Controls["HOHelpBG"];

			if (bg != null)
			{
				bg.SetShouldDetach();
			}
			
			base.OnDetach();
        }

		private void Click(Control sender, EMouseButtons button)
		{
			HiddenObjectGameWindow hidGameWindow = GameEngineApp.Instance.GetGameWindow<HiddenObjectGameWindow>();
			if (hidGameWindow != null)
			{
				hidGameWindow.Pause = oldPause;
			}

			SetShouldDetach();
		}

		protected override bool OnKeyDown(KeyEvent e)
		{
			if (base.OnKeyDown(e))
				return true;

			if (e.Key == EKeys.Escape)
			{
				Click(null, 0);
				return true;
			}

			if (e.Key == EKeys.Space)
			{
				Click(null, 0);
				return true;
			}

			return false;
		}
	}
}
