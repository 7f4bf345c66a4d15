// Dynamite puzzle (console DinamitPuzzle <layout under Gui\MyGUI\>): a left click on each
// "Dinamit..." control of the layout takes that stick (it fades out); the puzzle is solved when
// every stick is taken.
using Engine;
using Engine.UISystem;

namespace Game
{
	public class DinamitWindow : PuzzleTemplate
	{
		int sticksLeft = 0;

		public DinamitWindow(string a_resource)
		{
			resourceName = resourcePath + a_resource;
		}

		protected override void OnAttach()
		{
			base.OnAttach();

			if (window == null)
				return;

			foreach (Control control in Controls[Name].Controls)
			{
				if (control.Name.StartsWith("Dinamit"))
				{
					sticksLeft++;
					control.MouseDown += Stick_MouseDown;
				}
			}
		}

		void Stick_MouseDown(Control sender, EMouseButtons button)
		{
			if (button != EMouseButtons.Left || !sender.Enable)
				return;
			if (!sender.GetScreenRectangle().IsContainsPoint(EngineApp.Instance.MousePosition))
				return;

			sender.Enable = false;
			HideControl(sender);
			sticksLeft--;

			if (sticksLeft == 0)
			{
				PuzzleComplete();
			}
		}
	}
}
