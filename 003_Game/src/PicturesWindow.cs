/*
 * Runs a picture-selection puzzle on PuzzleTemplate. Clicking a control whose name starts with
 * "Pic" toggles its matching "glow" control and keeps a count of the glows shown. When exactly
 * five are shown, the glows named in pics are checked: if all are visible the puzzle completes,
 * otherwise Info is hidden and ResetButton shown. Reset hides every glow and zeroes the count.
 */
using Engine.UISystem;

namespace Game
{
	public class PicturesWindow : PuzzleTemplate
	{
		/// <summary>
		/// Number of glow controls currently switched on by clicks.
		/// </summary>
		int glowCount = 0;

		/// <summary>
		/// Default list of glows that solve the puzzle; OnAttach replaces it when the panel's Text
		/// is non-empty.
		/// </summary>
		string[] pics = new string[] { "glowPic01", "glowPic04", "glowPic05", "glowPic07", "glowPic10" };

		public PicturesWindow()
		{
			resourceName = "Gui\\MyGUI\\PicturesPuzzle.gui";
		}

		/// <summary>
		/// The resource name also becomes Name, which every child lookup below uses as its path
		/// prefix.
		/// </summary>
		public PicturesWindow( string a_resource )
		{
			resourceName = resourcePath + a_resource;
			Name = a_resource;
		}

		protected override void OnAttach()
		{
			base.OnAttach();

			foreach ( Control c in Controls[ Name ].Controls )
			{
				if ( c.Name.StartsWith( "Pic" ) )
				{
					// TestForAvatarDialog runs for any button; toggling happens only for a left
					// click inside the window's screen rectangle.
					c.MouseDown += ( Control sender, Engine.EMouseButtons button ) =>
					{
							TestForAvatarDialog();

							Engine.MathEx.Vec2 pos = Engine.EngineApp.Instance.MousePosition;
							if ( GetScreenRectangle().IsContainsPoint( pos ) )
								if ( button == Engine.EMouseButtons.Left )
								{
									string glowName = "glow" + sender.Name;
									Control glow = Controls[ Name + "\\" + glowName ];
									// A glow with no UserData is marked Manual on first click;
									// only Manual glows are toggled and counted.
									if ( glow.UserData == null )
									{
										glow.UserData = WindowStatus.Manual;
									}
									if ( ( WindowStatus )glow.UserData == WindowStatus.Manual )
									{
										if ( glow.Visible )
										{
											HideControl( glow );
											glowCount--;
										}
										else
										{
											ShowControl( glow );
											glowCount++;
										}
										TestForComplite();
									}
								}
					};
				}
			}
			// The panel's Text, split on ';', overrides the solution list, e.g.
			// "glowPic01;glowPic04" gives two entries.
			if ( Controls[ Name ].Text.Length > 0 )
			{
				pics = Controls[ Name ].Text.Split( new char[] { ';' } );
			}
		}

		protected override void Reset()
		{
			base.Reset();

			foreach ( Control c in Controls[ Name ].Controls )
			{
				if ( c.Name.StartsWith( "glowPic" ) )
				{
					c.Visible = false;
					c.UserData = WindowStatus.Manual;
					// Alpha is set to 0 along with hiding, so a later ShowControl starts from
					// transparent.
					SetAlpha( c, 0 );
				}
			}
			glowCount = 0;
			ShowControl( Name + "\\Info" );
			HideControl( Name + "\\ResetButton" );
		}

		protected bool TestForComplite()
		{
			// The check runs only at exactly five glows; with four shown it returns false without
			// touching Info or ResetButton.
			if ( glowCount != 5 )
				return false;

			bool complite = true;
			foreach ( string pic in pics )
			{
				Control c = Controls[ Name + "\\" + pic ];
				if ( !c.Visible )
				{
					complite = false;
				}
			}
			if ( complite )
			{
				PuzzleComplete();
				return true;
			}
			// Five glows are on but not the right ones, so the hint is swapped for the reset
			// button.
			HideControl( Name + "\\Info" );
			ShowControl( Name + "\\ResetButton" );
			return false;
		}

		protected override void OnTick( float delta )
		{
			base.OnTick( delta );

			if ( !enabled )
				return;
		}

	}
}
