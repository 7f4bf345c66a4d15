/*
 * Runs a find-the-items puzzle window. A left click on a child whose name starts with "Item" hides
 * and disables it and raises a shared counter, and each click refreshes the map note with how many
 * of twelve remain. Reaching twelve completes the puzzle and fades out the sibling "MolbertBG"
 * window, while Close, Escape and Skip fade out both windows and drop the notes. Help sparkles
 * stars over the first item still visible, and a cursor control follows the mouse across the
 * "paint" area.
 */
using System;

using Engine;
using Engine.UISystem;
using Engine.Renderer;
using Engine.MathEx;
using Engine.SoundSystem;
using Engine.FileSystem;
using Engine.EntitySystem;
using GameEntities;

namespace Game
{
	public class MolbertWindow : PuzzleTemplate
	{
		public static float SmallSize = 0.018f;
		public static float MiddleSize = 0.022f;
		public static float BigSize = 0.026f;

		public static ColorValue Blue = new ColorValue( 0.03f, 0.0f, 1.0f );
		public static ColorValue Brown = new ColorValue( 0.62f, 0.0f, 0.0f );
		public static ColorValue Black = new ColorValue( 0.0f, 0.0f, 0.0f );

		private Control cursor;

		public MolbertWindow()
		{
			resourceName = "Gui\\MyGUI\\MolbertPuzzle.gui";
			MouseCover = true;
		}

		/// <summary>
		/// Number of items found so far; twelve finds complete the puzzle.
		/// </summary>
		int items = 0;


		protected override void OnAttach()
		{
			base.OnAttach();

			m_extraPos = m_origPos;
			MoveWindow( 0 );

			foreach( Control item in Controls[ "MolbertPuzzle" ].Controls )
			{
				if( item.Name.StartsWith( "Item" ) )
				{
					// Only a left click while the pointer is inside this window hides the item and
					// counts it; disabling it stops a second click from counting it again.
					item.MouseDown += delegate(Control sender, EMouseButtons button)
					{
						Vec2 vecMouse = EngineApp.Instance.MousePosition;
						if( GetScreenRectangle().IsContainsPoint( vecMouse ) )
						{
							if( button == EMouseButtons.Left && sender.Enable )
							{
								HideControl( sender );
								sender.Enable = false;
								items++;
								TestForComplite();

							}

						}

					};
				
				}

			}


			Button closeButton = (Button)window.Controls[ "Close" ];
			if( closeButton != null )
				closeButton.Click += new Button.ClickDelegate( ClickClose );

			Button helpButton = (Button)window.Controls[ "Help" ];
			if( helpButton != null )
				helpButton.Click += new Button.ClickDelegate( ClickHelp );

			Control paint = window.Controls[ "paint" ];
			if( paint != null )
				paint.MouseMove += new Control.MouseMoveDelegate( paint_MouseMove );

			cursor = window.Controls[ "ECursor" ];

			UpdatePanel();
		}

		private void paint_MouseMove(Control sender)
		{
			if( cursor == null )
				return;

			Vec2 vecMouse = EngineApp.Instance.MousePosition;
			if( sender.GetScreenRectangle().IsContainsPoint( vecMouse ) )
			{
				cursor.Visible = true;

				ScaleValue pos = new ScaleValue();

				// The local point is scaled by the paint control's size and offset by its
				// position, then shifted by a fixed X amount and by half the cursor's size, which
				// puts the cursor's centre on the pointer.
				Vec2 vecPos = sender.ScreenToLocal( vecMouse );
				vecPos *= sender.Size.Value;
				vecPos += sender.Position.Value;

				pos.Type = ScaleType.Texture;

				vecPos.X -= 448.0f;

				Vec2 vecSize = cursor.Size.Value;
				vecSize *= 0.5f;

				vecPos -= vecSize;

				pos.Value = vecPos;

				cursor.Position = pos;

				// Example: a mouse at texture X 700 with a cursor 20 wide gives 700 - 448 - 10 =
				// 242, which is inside the band, so the cursor stays shown. A result below 146 or
				// above 544 hides it even inside the paint control.
				if( vecPos.X < 146.0f || vecPos.X > 544.0f )
				{
					cursor.Visible = false;
				}


			}
			else
			{
				cursor.Visible = false;
			}
		
		}

		private void UpdatePanel()
		{
			int remaining = 12 - items;

			// At zero the count note is struck out and both notes are removed; otherwise "d34"
			// holds only a line break. Example: after five finds remaining is 7, and the note
			// reads "7 x " followed by the translated word.
			if( remaining == 0 )
			{
				GameMap.Instance.StrikeoutNote( "d32" );
				GameMap.Instance.RemoveNote( "d32" );
				GameMap.Instance.RemoveNote( "d34" );

			}
			else
			{
				GameMap.Instance.AddNote( "d32", remaining.ToString() + " x " + LanguageManager.Instance.Translate( "PuzzleMessages", "differents" ), SmallSize, Black );
				GameMap.Instance.AddNote( "d34", "\n", SmallSize, Black );
			}

		}


		protected override void ClickClose( object sender )
		{
			// Fades out and disables both the background window and this one; unlike Skip, closing
			// also reports the dialog closed to the map.
			PuzzleTemplate molbertBG = Parent.Controls[ "MolbertBG" ] as PuzzleTemplate;
			if( molbertBG != null )
			{
				molbertBG.Status = WindowStatus.WindowFadeOff;
				molbertBG.enabled = false;
			}

			m_status = WindowStatus.WindowFadeOff;
			enabled = false;


			GameMap.Instance.RemoveNote( "d32" );
			GameMap.Instance.RemoveNote( "d34" );

			GameMap.Instance.OnDialogClosed( Name );
		}

		protected override void Skip()
		{
			base.Skip();

			PuzzleTemplate molbertBG = Parent.Controls[ "MolbertBG" ] as PuzzleTemplate;
			if( molbertBG != null )
			{
				molbertBG.Status = WindowStatus.WindowFadeOff;
				molbertBG.enabled = false;
			}

			m_status = WindowStatus.WindowFadeOff;
			enabled = false;


			GameMap.Instance.RemoveNote( "d32" );
			GameMap.Instance.RemoveNote( "d34" );

		}

		protected bool TestForComplite()
		{
			UpdatePanel();

			if( items == 12 )
			{
				PuzzleComplete();

				PuzzleTemplate molbertBG = Parent.Controls[ "MolbertBG" ] as PuzzleTemplate;
				if( molbertBG != null )
				{
					molbertBG.Status = WindowStatus.WindowFadeOff;
					molbertBG.enabled = false;
				}

			}

			return false;
		}


		protected override void OnTick(float delta)
		{
			base.OnTick (delta);
		}

		protected virtual void ClickHelp( object sender )
		{
			DoHelp();
		}

		protected void DoHelp()
		{
			foreach( Control item in Controls[ "MolbertPuzzle" ].Controls )
			{
				if( item.Name.StartsWith( "Item" ) )
				{
					// Only the first visible item gets help, because the return ends the loop once
					// its stars are added.
					if( item.Visible == true )
					{
						ColorValue color = new ColorValue( 1.0f, 1.0f, 1.0f );
						Vec2 vecPos = item.Position.Value;

						Vec2 vecSize = item.Size.Value;
						vecSize *= 0.5f;
						vecPos.X -= ( 0.5f - vecSize.X );
						vecPos.Y -= ( 0.5f - vecSize.Y );

						float start = 0.0f;
						// Adds five stars with localTime values 0, -0.25, -0.5, -0.75 and -1.0,
						// each given a random value below six.
						for( int i = 0; i < 5; i++ )
						{
							EffectStar star = new EffectStar( vecPos, World.Instance.Random.Next( 6 ), color );
							star.localTime = start;
							start -= 0.25f;

							window.Controls.Add( star );
						}

						return;


					}
				
				}
			
			
			}
		}


		protected override bool OnKeyDown( KeyEvent e )
		{
			// Escape closes the window before the base class sees the key, while H gives help only
			// when the base handler did not already consume it.
			if( e.Key == EKeys.Escape )
			{
				ClickClose( null );
				return true;
			}
			else
			if ( base.OnKeyDown( e ) )
				return true;
			else
			if( e.Key == EKeys.H )//Help
			{
				DoHelp();
	
				return true;
			}
			else
			{
				return false;
			}


		}
	}
}
