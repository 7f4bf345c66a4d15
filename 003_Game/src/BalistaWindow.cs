/*
 * Runs a six-piece assembly puzzle in which the loose controls Part1 to Part6 must be left-clicked
 * in numeric order. A correct click hides and disables the loose piece and reveals its assembled
 * counterpart zPartN. A wrong click shows an error and starts over through Reset. currentPiece is
 * the state shared by the click handlers, Reset and the completion test.
 */
namespace Game
{
	public class BalistaWindow : PuzzleTemplate
	{
		int currentPiece = 1;

		public BalistaWindow()
		{
			resourceName = @"Gui\MyGUI\BalistaPuzzle.gui";
		}

		protected override void OnAttach()
		{
			base.OnAttach();
			Reset();
			
			foreach (Engine.UISystem.Control control in Controls["BalistaPuzzle"].Controls)
			{
				if (control.Name.StartsWith("Part"))
					control.MouseDown += delegate(Engine.UISystem.Control sender, Engine.EMouseButtons button)
					{
						Engine.MathEx.Vec2 mousecoord = Engine.EngineApp.Instance.MousePosition;

						// The handler acts only when the cursor is inside the control and
						// PixelCollisionDetect accepts it, and it ignores disabled pieces that are
						// already placed.
						if (sender.GetScreenRectangle().IsContainsPoint(mousecoord))
							if (PixelCollisionDetect(sender))
								if (button == Engine.EMouseButtons.Left && sender.Enable == true)
								{
									HideControl("BalistaPuzzle\\Error");
									string piecename = sender.Name;
									// Names must be Part followed by an integer, so Part4 gives 4;
									// any other suffix makes int.Parse throw.
									piecename = piecename.Replace("Part", "");
									int pieceNumber = int.Parse(piecename);
									if (pieceNumber == currentPiece)
									{
										HideControl(sender);
										sender.Enable = false;
										string assembledName = @"BalistaPuzzle\z" + sender.Name;
										ShowControl(Controls[assembledName]);
										currentPiece += 1;
										TestForComplite();
									}
									else
									{
										ShowControl("BalistaPuzzle\\Error");
										Reset();
									}
								}
					};
			}
		}

		protected override void Reset()
		{
			base.Reset();
			for (int i = 1; i <= 6; i++)
			{
				// Manual ends a fade still running from a click just before, so it can't undo these.
				Controls[@"BalistaPuzzle\zPart" + i.ToString()].UserData = WindowStatus.Manual;
				Controls[@"BalistaPuzzle\Part" + i.ToString()].UserData = WindowStatus.Manual;
				Controls[@"BalistaPuzzle\zPart" + i.ToString()].Visible = false;
				Controls[@"BalistaPuzzle\Part" + i.ToString()].Visible = true;
				Controls[@"BalistaPuzzle\Part" + i.ToString()].Enable = true;
				SetAlpha(Controls[@"BalistaPuzzle\Part" + i.ToString()], 1.0f);
			}

			currentPiece = 1;
			
		}

		protected bool TestForComplite()
		{
			// Six correct clicks advance currentPiece from 1 to 7, which triggers completion.
			if (currentPiece > 6)
			{
				PuzzleComplete(1.5f);
				return true;
			}
			return false;
		}
	}
}
