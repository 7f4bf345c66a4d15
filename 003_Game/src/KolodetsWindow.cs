/*
 * Colour-order puzzle on the Side panel. Every Red piece must be clicked first, then every Yellow,
 * then every Green; Blue and Fiolet pieces always fail. Each correct click hides and disables the
 * piece, and TestForComplite moves to the next stage and swaps the task text once no piece of that
 * colour stays enabled. A wrong click hides the info panel and shows the reset button, which
 * closes this window and posts wnd:KolodetsPuzzle to the map.
 */
using System;
using Engine.Renderer;
using Engine.UISystem;
using Engine;
using Engine.MathEx;
using GameEntities;
using GameCommon;

namespace Game
{
	public class KolodetsWindow : PuzzleTemplate
	{
		/// <summary>
		/// 0 means Red, 1 Yellow, 2 Green, and 99 finished. A click on any colour that does not
		/// match the current stage goes to GameOver.
		/// </summary>
		private Int32 gameState = 0;

		public KolodetsWindow()
		{
			resourceName = "Gui\\MyGUI\\KolodetsPuzzle.gui";
		}

		protected override void OnAttach()
		{
			base.OnAttach();

			foreach (Control c in Controls[Name].Controls["Side"].Controls)
			{
				if (c.Name.StartsWith("Red"))
				{
					c.MouseDown += delegate( Control sender, EMouseButtons button )
					{
						if ( MouseLeftClickTest( sender, button ) )
						{
							if ( gameState == 0 )
							{
								HideControl( sender );
								// Disabling is what TestForComplite counts, so a piece that is
								// hidden but still enabled would hold the stage back.
								sender.Enable = false;
								TestForComplite();
							}
							else
							{
								GameOver();
							}
						}
					};
				}
				if (c.Name.StartsWith("Yellow"))
				{
					c.MouseDown += delegate( Control sender, EMouseButtons button )
					{
						if ( MouseLeftClickTest( sender, button ) )
						{
							if ( gameState == 1 )
							{
								HideControl( sender );
								sender.Enable = false;
								TestForComplite();
							}
							else
							{
								GameOver();
							}
						}
					};
				}
				if (c.Name.StartsWith("Green"))
				{
					c.MouseDown += delegate( Control sender, EMouseButtons button )
					{
						if ( MouseLeftClickTest( sender, button ) )
						{
							if ( gameState == 2 )
							{
								HideControl( sender );
								sender.Enable = false;
								TestForComplite();
							}
							else
							{
								GameOver();
							}
						}
					};
				}
				if (c.Name.StartsWith("Blue"))
				{
					c.MouseDown += delegate( Control sender, EMouseButtons button )
					{
						if ( MouseLeftClickTest( sender, button ) )
						{
							GameOver();
						}
					};
				}
				if (c.Name.StartsWith("Fiolet"))
				{
					c.MouseDown += delegate( Control sender, EMouseButtons button )
					{
						if ( MouseLeftClickTest( sender, button ) )
						{
							GameOver();
						}
					};
				}
			}

			((Button)Controls[Name].Controls["ResetButton\\ResetButton"]).Click += delegate(Button sender)
			{
				SetShouldDetach();
				GameMap.Instance.AddScreenMessage( "wnd:KolodetsPuzzle" );
			};
		}

		void GameOver()
		{
			// The guard makes repeated failures, and clicks after the puzzle is solved, do
			// nothing.
			if ( gameState != 99 )
			{
				gameState = 99;

				HideControl( Name + "\\Info" );
				ShowControl( Name + "\\ResetButton" );
			}
		}

		/// <summary>
		/// Checks only the current stage's colour, so it advances at most one stage per call; the
		/// result is false on every path.
		/// </summary>
		protected Boolean TestForComplite()
		{
			Boolean allCleared = true;
			if ( gameState == 0 )
			{
				foreach ( Control c in Controls[Name].Controls["Side"].Controls )
				{
					if ( c.Name.StartsWith( "Red" ) )
					{
						if ( c.Enable )
						{
							allCleared = false;
						}
					}
				}
				if ( allCleared )
				{
					gameState = 1;
					HideControl( Name + "\\Info\\Task0" );
					ShowControl( Name + "\\Info\\Task1" );
				}
				return false;
			}
			if ( gameState == 1 )
			{
				foreach ( Control c in Controls[Name].Controls["Side"].Controls )
				{
					if ( c.Name.StartsWith( "Yellow" ) )
					{
						if ( c.Enable )
						{
							allCleared = false;
						}
					}
				}
				if ( allCleared )
				{
					gameState = 2;
					HideControl( Name + "\\Info\\Task1" );
					ShowControl( Name + "\\Info\\Task2" );
				}
				return false;
			}
			if ( gameState == 2 )
			{
				foreach ( Control c in Controls[Name].Controls["Side"].Controls )
				{
					if ( c.Name.StartsWith( "Green" ) )
					{
						if ( c.Enable )
						{
							allCleared = false;
						}
					}
				}
				if ( allCleared )
				{
					// Solving also ends at 99, the same value as failing, and reports completion
					// as 1.0.
					gameState = 99;
					PuzzleComplete( 1.0f );
					HideControl( Name + "\\Info\\Task2" );
				}
				return false;
			}
			return false;
		}

		protected override void OnTick(float delta)
		{
			base.OnTick(delta);
		}
	}
}
