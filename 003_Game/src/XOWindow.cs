/*
 * Runs a noughts-and-crosses puzzle against a random opponent on a 3x3 grid of buttons. The grid
 * lives in the child control that has this control's own name. Each player click marks an X. The
 * click handler then checks for an X line and for a full board, and otherwise places an O at
 * random and checks for an O line. A win completes the puzzle after a 2-second delay. A draw or
 * loss instead fades the window off after the same delay, using m_status and enabled from
 * PuzzleTemplate.
 */
using System;
using System.Drawing.Design;
using Engine;
using Engine.Renderer;
using Engine.UISystem;
using Engine.MapSystem;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.FileSystem;
using GameEntities;

namespace Game
{
	public class XOWindow : PuzzleTemplate
	{
		public enum XOStatus
		{
			None,
			X,
			O
		}

		/// <summary>
		/// Board state indexed [i, j] from the button name "button_XO_i_j"; cells start as None.
		/// </summary>
		XOStatus[,] pole = new XOStatus[3, 3];

		public XOWindow()
		{
			resourceName = @"Gui\MyGUI\KrestikiPuzzle.gui";
		}

		protected override void OnAttach()
		{
			base.OnAttach();

			foreach (Control c in Controls[Name].Controls)
			{
			    // Only buttons whose names start with "button_XO" become grid cells.
			    if (c.Name.StartsWith("button_XO"))
			    {
			    	Button btn = c as Button;
					if (btn != null)
					{
						btn.Click += new Button.ClickDelegate(ClickButton);

					}
			    }
			}
		}

		private void ClickButton(Object sender)
		{
			Button btn = sender as Button;
			if (btn != null)
			{
				// Active marks the player's cell, so DisableAllButtons leaves it on screen.
				btn.Active = true;
				btn.Enable = false;
				string name = btn.Name;
				name = name.Replace("button_XO_", "");
				string[] parts = name.Split('_');
				// "button_XO_2_0" becomes "2_0", so i = 2 and j = 0.
				int i = int.Parse(parts[0]);
				int j = int.Parse(parts[1]);
				pole[i, j] = XOStatus.X;
				if (TestForVictory(XOStatus.X))
				{
					DisableAllButtons();
					HOFunctorMgr.Instance.AddFunctor(2.0f, delegate(Object arg)
						{
							PuzzleComplete(); 
							return 0.0f;
						}, this);
				}
				else if (TestNichia())
				{
					// A full board with no X line is a draw, handled the same way as a loss.
					DisableAllButtons();
					//hide control Window
					HOFunctorMgr.Instance.AddFunctor(2.0f, delegate(Object arg)
						{
							m_status = WindowStatus.WindowFadeOff;
							enabled = false;
							return 0.0f;
						}, this);
				}
				else
				{
					// Runs only when TestNichia found an empty cell, so the random search below
					// always ends.
					ChuckhaTurn();
					if (TestForVictory(XOStatus.O))
					{
						DisableAllButtons();
						//hide control Window
						HOFunctorMgr.Instance.AddFunctor(2.0f, delegate(Object arg)
							{
								m_status = WindowStatus.WindowFadeOff;
								enabled = false;
								return 0.0f;
							}, this
								);

					}
				}
			}
		}

		/// <summary>
		/// True only when no cell is None; it does not check for lines.
		/// </summary>
		bool TestNichia()
		{
			bool boardFull = true;
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					if (pole[i, j] == XOStatus.None)
						boardFull = false;
				}
			}
			return boardFull;
		}

		private void DisableAllButtons()
		{
			foreach (Control c in Controls[Name].Controls)
			{
				Button btn = c as Button;
				if (btn == null)
					continue;
				// The player's cells are Active and the opponent's are disabled, so both stay
				// visible. Every other enabled button in the panel is hidden and disabled.
				if (btn.Active)
					continue;
				if (!btn.Enable)
					continue;
				btn.Visible = false;
				btn.Enable = false;
			}
		}

		private void ChuckhaTurn()
		{
			var rnd = World.Instance.Random;
			int i, j;
			do
			{
				// Draws cells at random until one is empty; the chosen button is disabled but
				// stays visible.
				i = rnd.Next() % 3;
				j = rnd.Next() % 3;
			} while (pole[i, j] != XOStatus.None);
			pole[i, j] = XOStatus.O;
			Controls[Name].Controls["button_XO_" + i + "_" + j].Enable = false;
		}

		bool TestForVictory(XOStatus a_status)
		{
			// Checks three lines with j fixed, then three with i fixed, then both diagonals. Only
			// the first matching line is shown.
			if (pole[0, 0] == a_status && pole[1, 0] == a_status && pole[2, 0] == a_status)
			{
				//Turn on "Line_Top" line
				Controls[Name].Controls["Line_Top"].Visible = true;
				return true;
			}
			else if (pole[0, 1] == a_status && pole[1, 1] == a_status && pole[2, 1] == a_status)
			{
				//Turn on "Line_Center" line
				Controls[Name].Controls["Line_Center"].Visible = true;
				return true;
			}
			else if (pole[0, 2] == a_status && pole[1, 2] == a_status && pole[2, 2] == a_status)
			{
				//Turn on "Line_Bottom" line
				Controls[Name].Controls["Line_Bottom"].Visible = true;
				return true;
			}
			else if (pole[0, 0] == a_status && pole[0, 1] == a_status && pole[0, 2] == a_status)
			{
				//Turn on "Line_Left" line
				Controls[Name].Controls["Line_Left"].Visible = true;
				return true;
			}
			else if (pole[1, 0] == a_status && pole[1, 1] == a_status && pole[1, 2] == a_status)
			{
				//Turn on "Line_Middle" line
				Controls[Name].Controls["Line_Middle"].Visible = true;
				return true;
			}
			else if (pole[2, 0] == a_status && pole[2, 1] == a_status && pole[2, 2] == a_status)
			{
				//Turn on "Line_Right" line
				Controls[Name].Controls["Line_Right"].Visible = true;
				return true;
			}
			else if (pole[0, 0] == a_status && pole[1, 1] == a_status && pole[2, 2] == a_status)
			{
				//Turn on "Line_ULBR" line
				Controls[Name].Controls["Line_ULBR"].Visible = true;
				return true;
			}
			else if (pole[2, 0] == a_status && pole[1, 1] == a_status && pole[0, 2] == a_status)
			{
				//Turn on "Line_URBL" line
				Controls[Name].Controls["Line_URBL"].Visible = true;
				return true;
			}
			return false;
		}

		protected bool TestForComplite()
		{
			// Detaches and tells the map the dialog closed with the name plus "Complete".
			SetShouldDetach();
			GameMap.Instance.OnDialogClosed(Name + @"Complete");
			return false;
		}

		/// <summary>
		/// Called every frame if the control is shown.
		/// </summary>
		/// <param name="delta">Time in seconds since last call.</param>
		protected override void OnTick(float delta)
		{
			base.OnTick(delta);
		}
	}
}
