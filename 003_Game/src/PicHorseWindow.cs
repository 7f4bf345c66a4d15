/*
 * Runs an ordered-click puzzle: pieces Part1 to Part8 must be clicked in number order. A correct
 * click hides the piece, reveals its zPart image and advances currentPiece; a wrong one shows the
 * reset button. Reset restores all pieces and the counter, and the puzzle completes once the
 * counter passes 8.
 */
using Engine.UISystem;
using System;
using Engine;
using Engine.MathEx;
using Engine.Renderer;

namespace Game
{
	/// <summary>
	/// Pic Horse
	/// </summary>
	public class PicHorseWindow : Game.PuzzleTemplate
	{
		/// <summary>
		/// Number of the piece expected next, from 1 up to 9 after the last piece.
		/// </summary>
		private int currentPiece = 1;

		public PicHorseWindow()
		{
			resourceName = "Gui\\MyGUI\\PicHorsePuzzle.gui";
		}

		protected override void OnAttach()
		{
			base.OnAttach();

			ResetPieces();


			foreach(var puzzlePart in Controls["PicHorsePuzzle"].Controls)
			{
				if(puzzlePart.Name.StartsWith("Part"))
				{
					puzzlePart.MouseDown += delegate(Control sender, EMouseButtons button)
					{
						TestForAvatarDialog();

						Vec2 mousePoint = EngineApp.Instance.MousePosition;
						if(sender.GetScreenRectangle().IsContainsPoint(mousePoint))
							if(PixelCollisionDetect(sender))
								if(button == EMouseButtons.Left)
									if(sender.Enable)
									{
										string numStr = sender.Name;
										numStr = numStr.Replace("Part", "");
										// The number is parsed from the name, e.g. "Part3" gives
										// 3; a non-numeric suffix would throw here.
										int pieceNumber = int.Parse(numStr);

										if(pieceNumber == currentPiece)
										{
											HideControl(sender);
											sender.Enable = false;
											string revealedName = "PicHorsePuzzle\\z" + sender.Name;
											ShowControl(Controls[revealedName]);
											currentPiece++;
											TestForComplite();
										}
										else
										{
											// E.g. with currentPiece 3, clicking Part5 only shows
											// the reset button and leaves every piece as it was.
											ShowControl(Name + "\\ResetButton");
										}
									}
					};
				}
			}
		}

		protected override void Reset()
		{
			base.Reset();
			ResetPieces();
			HideControl(Name + "\\ResetButton");
		}

		protected void ResetPieces()
		{
			for(int i = 1; i <= 8; i++)
			{
				// Manual ends a fade still running from a click just before, so it can't undo these.
				Controls["PicHorsePuzzle\\zPart" + i.ToString()].UserData = WindowStatus.Manual;
				Controls["PicHorsePuzzle\\Part" + i.ToString()].UserData = WindowStatus.Manual;
				Controls["PicHorsePuzzle\\zPart" + i.ToString()].Visible = false;
				Controls["PicHorsePuzzle\\Part" + i.ToString()].Visible = true;
				Controls["PicHorsePuzzle\\Part" + i.ToString()].Enable = true;
				SetAlpha(Controls["PicHorsePuzzle\\Part" + i.ToString()], 1);
			}
			currentPiece = 1;
		}

		protected bool TestForComplite()
		{
			// currentPiece reaches 9 only after Part8 has been taken in order.
			if(currentPiece> 8)
			{
				PuzzleComplete();
				return true;
			}
			return false;
		}
	}
}
