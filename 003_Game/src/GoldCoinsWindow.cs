// Gold coins puzzle (console GoldCoinsPuzzle): a left click on each "Coin..." control of the
// layout picks that coin up (it fades out); the puzzle is solved when every coin is picked up.
using Engine;
using Engine.UISystem;

namespace Game
{
	public class GoldCoinsWindow : PuzzleTemplate
	{
		/// <summary>Name prefix of the pieces to pick up.</summary>
		protected string pieceName = "Coin";

		int coinsLeft = 0;

		public GoldCoinsWindow()
		{
			resourceName = "Gui\\MyGUI\\GoldCoinsPuzzle.gui";
		}

		protected override void OnAttach()
		{
			base.OnAttach();

			if (window == null)
				return;

			foreach (Control control in Controls[Name].Controls)
			{
				if (control.Name.StartsWith(pieceName))
				{
					coinsLeft++;
					control.MouseDown += Coin_MouseDown;
				}
			}
		}

		void Coin_MouseDown(Control sender, EMouseButtons button)
		{
			if (button != EMouseButtons.Left || !sender.Enable)
				return;
			if (!sender.GetScreenRectangle().IsContainsPoint(EngineApp.Instance.MousePosition))
				return;

			sender.Enable = false;
			HideControl(sender);
			coinsLeft--;

			if (coinsLeft == 0)
			{
				PuzzleComplete();
			}
		}
	}
}
