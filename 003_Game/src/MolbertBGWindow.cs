/*
 * Backdrop window for the Molbert and Kartina puzzles. On attach it copies m_origPos into
 * m_extraPos and calls MoveWindow(0). Closing it, by the Close button or by Escape, fades out and
 * disables both sibling puzzle windows on the same parent and then the window itself.
 */
namespace Game
{
	using Engine;
	using Engine.Renderer;
	using Engine.UISystem;
	using Engine.Utils;
	using TextBox = Engine.UISystem.EditBox;

	public class MolbertBGWindow :PuzzleTemplate
	{
		public MolbertBGWindow()
		{
			resourceName = "Gui\\MyGUI\\MolbertBG.gui";
		}

		public MolbertBGWindow(string a_name)
		{
			resourceName = a_name;
		}

		protected override void OnAttach()
		{
			base.OnAttach();
			m_extraPos = m_origPos;
			MoveWindow(0);
			Button exitButton  = (Button)window.Controls["Close"];
			if (exitButton != null)
			{
				exitButton.Click += new Button.ClickDelegate(ClickClose);
			}
		}

		protected override void ClickClose(object sender)
		{
			// A sibling that is missing, or that is not a PuzzleTemplate, yields null and is
			// skipped.
			PuzzleTemplate molbert = base.Parent.Controls["MolbertPuzzle"] as PuzzleTemplate;
			if (molbert != null)
			{
				molbert.Status = WindowStatus.WindowFadeOff;
				molbert.enabled = false;
			}
			PuzzleTemplate kartina = base.Parent.Controls["KartinaPuzzle"] as PuzzleTemplate;
			if (kartina != null)
			{
				kartina.Status = WindowStatus.WindowFadeOff;
				kartina.enabled = false;
			}
			m_status = WindowStatus.WindowFadeOff;
			enabled = false;
		}

		protected override bool OnKeyDown(KeyEvent e)
		{
			// Escape is consumed here before the base handler runs, so the base never sees it.
			if (e.Key == EKeys.Escape)
			{
				ClickClose(null);
				return true;
			}else
			if (base.OnKeyDown(e))
			{
				return true;
			}
			return false;
		}
	}
}
