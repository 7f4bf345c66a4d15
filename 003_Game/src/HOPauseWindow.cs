// Pause screen of the hidden-object level (HUD "Pause" button, Space): the level is paused until
// a click, Space or Escape, as HOHelpWindow does.
using Engine;
using Engine.UISystem;

namespace Game
{
	public class HOPauseWindow : Control
	{
		protected override void OnAttach()
		{
			base.OnAttach();

			TopMost = true;
			MouseCover = true;

			Control window = ControlDeclarationManager.Instance.CreateControl("Gui\\MyGUI\\HOPause.gui");
			if (window != null)
			{
				Controls.Add(window);
			}

			HiddenObjectGameWindow hidGameWindow = GameEngineApp.Instance.GetGameWindow<HiddenObjectGameWindow>();
			if (hidGameWindow != null)
			{
				hidGameWindow.Pause = true;
			}

			this.MouseDown += Click;
		}

		private void Click(Control sender, EMouseButtons button)
		{
			HiddenObjectGameWindow hidGameWindow = GameEngineApp.Instance.GetGameWindow<HiddenObjectGameWindow>();
			if (hidGameWindow != null)
			{
				hidGameWindow.Pause = false;
			}

			SetShouldDetach();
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
