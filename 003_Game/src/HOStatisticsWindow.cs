/*
 * Level-complete screen shown top-most over the game. It is built with the level time in seconds
 * and the hint count. On attach it pauses the hidden-object game window, fills the time and help
 * texts, marks map progress complete and saves the profile, then shows the returned cup and medal
 * and fades itself in over half a second. Exit, Escape or Space tears down the world and every
 * root control, then goes to the ending video after Level13 or to the level map. Replay requests a
 * reload of the current map.
 */
using System;

using Engine.Renderer;
using Engine.UISystem;
using Engine.MathEx;

using GameEntities;
using GameCommon;
using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.DataBaseSystem;

namespace Game
{
	public class HOStatisticsWindow : Control
	{
		//////////////////////////////////
		Int32 LevelTime = 0;
		Int32 HelpsUsed = 0;
		//////////////////////////////////

		public HOStatisticsWindow( Int32 a_time, Int32 a_helps )
		{
			LevelTime = a_time;
			HelpsUsed = a_helps;
		}

		protected override void OnAttach()
		{
			base.OnAttach();

			TopMost = true;
			MouseCover = true;

			Control window = ControlDeclarationManager.Instance.CreateControl( "Gui\\MyGUI\\HOStatistics.gui" );
			Controls.Add( window );

			HiddenObjectGameWindow gw = GameEngineApp.Instance.GetGameWindow<HiddenObjectGameWindow>();
			if ( gw != null )
			{
				gw.Pause = true;
			}

			//Time
			Control c = window.Controls["Time"];
			if ( c != null )
			{
				// Seconds are split into h, mm and ss, e.g. 3725 gives hour 1, 125 left, min 2, s
				// 5, which fill the translated template as 1, 02 and 05.
				Int32 hour = LevelTime / 3600;
				Int32 secInHour = LevelTime % 3600;
				Int32 min = secInHour / 60;
				Int32 s = secInHour % 60;
				String text = LanguageManager.Instance.Translate( "UISystem", "TimeTemplate" );
				text = text.Replace( "%hour%", hour.ToString( "0" ) );
				text = text.Replace( "%min%", min.ToString( "00" ) );
				text = text.Replace( "%sec%", s.ToString( "00" ) );
				c.Text = text;
			}

			//Help
			c = window.Controls["Help"];
			if ( c != null )
			{
				c.Text = HelpsUsed.ToString();
			}

			//Exit
			Button b = (Button)window.Controls["Exit"];
			b.Click += new Button.ClickDelegate( exitButton_Click );

			//Replay
			b = (Button)window.Controls["Replay"];
			b.Click += new Button.ClickDelegate( replayButton_Click );

			//////////////////////////////////
			BackColor = new ColorValue( 0.0f, 0.0f, 0.0f, 0.75f );
			// Starts fully transparent; OnTick raises the alpha.
			ColorMultiplier = new ColorValue( 1.0f, 1.0f, 1.0f, 0.0f );
			//////////////////////////////////

			GameMap.Instance.ProgressCurrent = GameMap.Instance.ProgressTotal;
			// A null result leaves the cup and medal controls with their default art.
			SaveInfo info = HOUserProfileManager.Instance.CurentUserProfile.SaveGame();
			if ( info != null )
			{
				c = window.Controls["Kybok"];
				if ( c != null )
				{
					c.BackTexture = TextureManager.Instance.Load("Gui\\MyGUI\\LevelComplete\\" + info.Kubok, Engine.Renderer.Texture.Type.Type2D);
				}
				c = window.Controls["Medal"];
				if ( c != null )
				{
					c.BackTexture = TextureManager.Instance.Load("Gui\\MyGUI\\LevelComplete\\" + info.Medal, Engine.Renderer.Texture.Type.Type2D);
				}
			}
			
			GameEngineApp.Instance.ControlManager.PlaySound("HO/Sounds/main_level_win.ogg");
		} // OnAttach

		private void exitButton_Click( object sender )
		{
			GameEngineApp.Instance.AutoSave = false;
			
			// The map name has to be read here, before MapDestroy and WorldDestroy run.
			Boolean victory = false;

			Visible = false;
			if (GameMap.Instance != null)
				if (GameMap.Instance.Name == "Level13")
					victory = true;

			MapSystemWorld.MapDestroy();
			EntitySystemWorld.Instance.WorldDestroy();
			// Detaches every root control, this window included, before the next screen is added.
			foreach ( Control c in GameEngineApp.Instance.ControlManager.Controls )
			{
				c.SetShouldDetach();
			}

			if (victory)
			{
				GameEngineApp.Instance.ControlManager.PlaySound("HO/Sounds/imperor_cave_win.ogg");
				GameEngineApp.Instance.ControlManager.Controls.Add(new VideoWindow("TheEnd.gui"));
			}
			else
				GameEngineApp.Instance.ControlManager.Controls.Add( new HOMapWindow() );
		} // exitButton_Click

		private void replayButton_Click( Control sender )
		{
			GameEngineApp.Instance.SetNeedMapLoad( GameMap.Instance.SourceMapVirtualFileName );
		} // replayButton_Click

		protected override bool OnKeyDown(KeyEvent e)
		{
			if (base.OnKeyDown(e))
				return true;

			if (e.Key == EKeys.Escape || e.Key == EKeys.Space)
			{
				exitButton_Click(null);
				return true;
			}

			return false;
		} // OnKeyDown()

		protected override void OnTick(float delta)
		{
			base.OnTick( delta );

			Single alpha = 0.0f;
			Single fadeTime = 0.5f;
			// Alpha ramps linearly with Time over fadeTime, e.g. Time 0.25 gives 0.5. It stays at
			// 1 after 0.5 s, and a Time of zero or below keeps it at 0.
			if ( Time > 0.0f && Time <= fadeTime )
				alpha = Time / fadeTime;
			else if ( Time > fadeTime )
				alpha = 1.0f;
			ColorMultiplier = new ColorValue( 1.0f, 1.0f, 1.0f, alpha );
		} // OnTick()
	} // HOStatisticsWindow : Control class
} // Game namespace
