/*
 * Runs a sliding fifteen-puzzle. On attach it records every "Piece" control's layout position as
 * the solved state. It then scrambles the board with 120 passes of instant swaps between the empty
 * cell ("PieceHelper") and its neighbours. A left click on a neighbour of the empty cell starts a
 * move. The empty cell jumps at once, while the clicked piece slides over in OnTick; a non-null
 * controlledItem blocks further moves until the slide ends. When the slide ends, piece positions
 * are compared with the recorded ones to detect completion.
 */
namespace Game
{
	using System;
	using System.Collections.Generic;
	using Engine;
	using Engine.Renderer;
	using Engine.UISystem;
	using Engine.Utils;
	using Engine.MathEx;
	using TextBox = Engine.UISystem.EditBox;

	public class FifteenWindow :PuzzleTemplate
	{
		Vec2 srcPos;
		Vec2 destPos;
		Control helperItem = null;
		Control controlledItem = null;
		float coef = 0f;
		float reach = 75f;
		struct PIECE_POS
		{
			public string name;
			public Control.ScaleValue pos;
		}
		/// <summary>
		/// Solved layout, keyed by control name and captured before the scramble changes any
		/// position.
		/// </summary>
		List<PIECE_POS> memPos = new List<PIECE_POS>();

		public FifteenWindow()
		{
			resourceName = "Gui\\MyGUI\\FifteenPuzzle.gui";
		}

		public FifteenWindow(string a_resource)
		{
			resourceName = resourcePath + a_resource;
		}

		protected override void OnAttach() 
		{
			base.OnAttach();

			helperItem = window.Controls["PieceHelper"];
			// Only orthogonal neighbours of the empty cell are within reach. For a 75 px cell, reach
			// is 77: a neighbour at 75 px qualifies, a diagonal one at about 106 px does not.
			reach = helperItem.Size.Value.X + 2;

			foreach (Control ctrl in base.Controls["FifteenPuzzle"].Controls)
			{
				if (ctrl.Name.StartsWith("Piece"))
				{
					ctrl.MouseDown += delegate (Control sender, EMouseButtons button)
					{
						Vec2 mousePosition = EngineApp.Instance.MousePosition;
						if (this.GetScreenRectangle().IsContainsPoint(mousePosition))
						{
							switch (button)
							{
							case EMouseButtons.Left:
								SwapSafe(helperItem, sender);
								GameEngineApp.Instance.ControlManager.PlaySound("HO/Sounds/main_rock_logic.ogg");
								break;

							}
						}

					};
					PIECE_POS pp = new PIECE_POS();
					pp.name = ctrl.Name;
					pp.pos = ctrl.Position;
					memPos.Add(pp);
				}
			}

			// Each swap is a legal slide of one neighbour into the empty cell, so the scrambled
			// board can still be solved. Pieces that are out of reach are simply left in place.
			for (int i = 0; i < 120; i++)
			{
				foreach (Control ctrl in base.Controls["FifteenPuzzle"].Controls)
				{
					if (ctrl.Name.StartsWith("Piece"))
					{
						if (ctrl == helperItem)
							continue;
						Swap(helperItem, ctrl);
					}
				}
			}
		}

		/// <summary>
		/// Starts an animated move. The empty cell takes the clicked piece's position at once, and
		/// the piece itself is later slid by OnTick from srcPos to destPos.
		/// </summary>
		protected void SwapSafe(Control a_control1, Control a_control2)
		{
			if (controlledItem != null)
				return;
			Control.ScaleValue value1 = a_control1.Position;
			Control.ScaleValue value2 = a_control2.Position;
			Vec2 v1 = value1.Value;
			Vec2 v2 = value2.Value;
			if ((v2 - v1).Length() < reach)
			{
				srcPos = a_control2.Position.Value;
				// destPos must be read before the next-but-one line moves the empty cell, or the
				// target would be the piece's own position.
				destPos = a_control1.Position.Value;
				coef = 0f;
				controlledItem = a_control2;
				a_control1.Position = a_control2.Position;
			}
		}

		/// <summary>
		/// Instant swap used only for the scramble. It also refuses to run while a slide is in
		/// progress.
		/// </summary>
		protected void Swap(Control a_control1, Control a_control2)
		{
			if (controlledItem != null)
				return;
			Control.ScaleValue value1 = a_control1.Position;
			Control.ScaleValue value2 = a_control2.Position;
			Vec2 v1 = value1.Value;
			Vec2 v2 = value2.Value;
			if ((v2 - v1).Length() < reach)
			{
				a_control1.Position = a_control2.Position;
				a_control2.Position = value1;
			}
		}

		protected bool TestForComplite()
		{
			bool complete = true;
			foreach (var pp in memPos)
			{
				// Pieces are looked up by path under the puzzle container. A name that resolves to
				// null is skipped and does not block completion.
				string nm = "FifteenPuzzle\\" + pp.name;
				Control ctrl = base.Controls[nm];
				if (ctrl != null)
				{
					Vec2 v = ctrl.Position.Value;
					Control.ScaleValue sc = pp.pos;
					// Exact equality works because a slide ends exactly on destPos, which is a
					// position that was read from another control.
					if (v == sc.Value)
					{
					}else
					{
						complete = false;
					}
				}
			}
			if (complete)
			{
				PuzzleComplete();
			}
			return complete;
		}

		protected override void OnTick(float delta)
		{
			base.OnTick(delta);
			if (controlledItem != null)
			{
				// Four units per second, so a slide lasts about 0.25 s. With delta 0.1, coef goes
				// 0.4, 0.8, then 1.2, which is clamped to 1.
				coef += delta * 4.0f;
				if (coef > 1.0f)
				{
					coef = 1.0f;
				}
				Vec2 pos = Vec2.Lerp(srcPos, destPos, coef);
				Control.ScaleValue sc = controlledItem.Position;
				sc.Value = pos;
				controlledItem.Position = sc;
				// The exact compare is reliable because coef was clamped to 1.0 above.
				if (coef == 1.0f)
				{
					controlledItem = null;
					TestForComplite();
				}
			}
		}
	}
}
