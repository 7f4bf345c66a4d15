/*
 * Shows a modal exit confirmation: it loads the HOConfirmExit declaration as a child, covers the
 * screen with black at 75% alpha and captures mouse input. OK fades the screen out and exits the
 * application; Cancel or Escape only detach the overlay.
 */
using Engine;
using Engine.Renderer;
using Engine.MathEx;
using Engine.MapSystem;
using Engine.FileSystem;
using Engine.EntitySystem;
using Engine.UISystem;

namespace Game
{
	public class HOConfirmExitWindow : Control
	{
        Control window;

        protected override void OnAttach()
        {
            base.OnAttach();
            window = ControlDeclarationManager.Instance.CreateControl("Gui\\MyGUI\\HOConfirmExit.gui");
            Controls.Add(window);
            BackColor = new ColorValue(0, 0, 0, 0.75f);
            MouseCover = true;

            ((Button)window.Controls["OK"]).Click += new Button.ClickDelegate(OK_Click);
            ((Button)window.Controls["Cancel"]).Click += new Button.ClickDelegate(Cancel_Click);
        }



		private void OK_Click(Button sender)
		{
            GameEngineApp.Instance.SetFadeOutScreenAndExit();
		}

		private void Cancel_Click(Button sender)
		{
            SetShouldDetach();
		}
        protected override bool OnKeyDown(KeyEvent e)
        {
            // Children see the key first, and Escape is handled only if they leave it unhandled.
            if (base.OnKeyDown(e))
                return true;

            if (e.Key == EKeys.Escape)
            {
                SetShouldDetach();
                return true;
            }

            return false;
        }

	}
}
