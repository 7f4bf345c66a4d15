/*
 * Level-selection map shown over a darkened backdrop. On attach every Level, BGLevel and Arrow
 * child is hidden. The current profile's statistics saves then decide which levels reappear, with
 * cup and medal art for passed ones, and which following levels unlock; Level1 is always shown.
 * Clicking a level asks the app to load Maps\<name>\Map.map, and hovering toggles a matching
 * Select marker. Load opens a HOLoadWindow child that suspends hovering until it detaches, and
 * Cancel or Escape closes the map.
 */
using System;
using System.Collections.Generic;

using Engine.Renderer;
using Engine.UISystem;
using Engine.MathEx;

using GameEntities;
using Game;
using GameCommon;
using Engine;

namespace Game
{
	public class HOMapWindow : Control
	{
		private Control window;
		/// <summary>
		/// False while a HOLoadWindow child is open. Only the hover markers check it; clicks on
		/// levels do not.
		/// </summary>
		private Boolean active = true;

		protected override void OnAttach()
		{
			base.OnAttach();

			window = ControlDeclarationManager.Instance.CreateControl("Gui\\MyGUI\\HOMap.gui");
			Controls.Add(window);

			//Отрисовка
			BackColor = new ColorValue(0.0f, 0.0f, 0.0f, 0.75f);

			//Регистрация клика мыши
			MouseCover = true;

			foreach ( Control c in Controls[Name].Controls )
			{
				if ( c.Name.StartsWith( "Level" ) )
				{
					// Loads only on a left press whose mouse position lies inside this window's
					// screen rectangle. The path is built from the control name, so Level7a gives
					// Maps\Level7a\Map.map.
					c.MouseDown += delegate( Control sender, EMouseButtons button )
					{
						Vec2 pos = GameEngineApp.Instance.MousePosition;
						if ( GetScreenRectangle().IsContainsPoint( pos ) )
							if ( button == EMouseButtons.Left )
							{
								GameEngineApp.Instance.SetNeedMapLoad( "Maps\\" + sender.Name + "\\Map.map" );
							}
					};
					c.MouseEnter += delegate( Control sender )
					{
						// Marker names follow the level name, e.g. Level3 maps to Select3; a level
						// with no such marker is skipped.
						String marker_name = sender.Name.Replace( "Level", "Select" );
						Control marker = window.Controls[marker_name];
						if ( sender.Visible && marker != null && active )
						{
							marker.Visible = true;
						}
					};
					c.MouseLeave += delegate( Control sender )
					{
						String marker_name = sender.Name.Replace( "Level", "Select" );
						Control marker = window.Controls[marker_name];
						if ( sender.Visible && marker != null && active )
						{
							marker.Visible = false;
						}
					};
				}

				// Everything starts hidden so that only the levels unlocked below become visible,
				// which is why this loop has to run before EnableAndShowButtons.
				if ( c.Name.StartsWith( "Level" ) || c.Name.StartsWith( "BGLevel" ) || c.Name.StartsWith( "Arrow" ) )
				{
					c.Visible = false;
				}
			}

			// Включить музыку
			if ( GameMusic.MusicChannelGroup != null )
			{
				GameMusic.MusicChannelGroup.Volume = GameEngineApp.MusicVolume;
			}
			GameMusic.MusicPlay( "HO\\Music\\Menu.ogg", true );

			//Включить/Выключить доступные кнопки
			EnableAndShowButtons();

			((Button)window.Controls["Load"]).Click += new Button.ClickDelegate( Load_Click );

			((Button)window.Controls["Cancel"]).Click += new Button.ClickDelegate( Cancel_Click );
			// Level1 is shown last and unconditionally, so the first level is open even with no
			// saves.
			EnableAndShowButton( "Level1" );
		} // OnAttach

		/// <summary>
		/// Shows and enables the named level plus, where present, its background and arrow, e.g.
		/// Level4 also shows BGLevel4 and Arrow4. An unknown name does nothing.
		/// </summary>
		private void EnableAndShowButton( String a_name )
		{
			Control c = window.Controls[a_name];
			if ( c != null )
			{
				c.Visible = true;
				c.Enable = true;

				Control BG = window.Controls["BG" + a_name];
				if ( BG != null )
				{
					BG.Visible = true;
				}
				String arrow_name = a_name.Replace( "Level", "Arrow" );
				Control arrow = window.Controls[arrow_name];
				if ( arrow != null )
				{
					arrow.Visible = true;
				}
			}
		} // EnableAndShowButton

		/// <summary>
		/// Works like the string overload for the save's level. A passed level also shows its Kybok
		/// and Medal controls, with textures from Gui\MyGUI\Map named by the save's Kubok and Medal
		/// values.
		/// </summary>
		private void EnableAndShowButton( SaveInfo a_save )
		{
			Control c = window.Controls[a_save.LevelName];
			if ( c != null )
			{
				c.Visible = true;
				c.Enable = true;

				Control BG = window.Controls["BG" + a_save.LevelName];
				if ( BG != null )
				{
					BG.Visible = true;
				}
				String arrow_name = a_save.LevelName.Replace( "Level", "Arrow" );
				Control arrow = window.Controls[arrow_name];
				if ( arrow != null )
				{
					arrow.Visible = true;
				}

				if ( a_save.IsPassed )
				{
					String kybok_name = a_save.LevelName.Replace( "Level", "Kybok" );
					Control kybok = window.Controls[kybok_name];
					if ( kybok != null )
					{
						kybok.Visible = true;
						kybok.BackTexture = TextureManager.Instance.Load( "Gui\\MyGUI\\Map\\" + a_save.Kubok, Engine.Renderer.Texture.Type.Type2D );
					}

					String medal_name = a_save.LevelName.Replace( "Level", "Medal" );
					Control medal = window.Controls[medal_name];
					if ( medal != null )
					{
						medal.Visible = true;
						medal.BackTexture = TextureManager.Instance.Load( "Gui\\MyGUI\\Map\\" + a_save.Medal, Engine.Renderer.Texture.Type.Type2D );
					}
				}

			}
		} // EnableAndShowButton

		private void EnableAndShowButtons()
		{
			// Every entry is shown and every passed one unlocks its successors. The Level11 gate
			// searches the whole list, so the order of saves does not change the result.
			List<SaveInfo> saves = HOUserProfileManager.Instance.CurentUserProfile.SavesForStatistics;
			foreach ( SaveInfo save in saves )
			{
				EnableAndShowButton( save );
				if ( save.IsPassed )
				{
					EnableNextLevel( save );
				}
			}
		} // EnableAndShowButtons

		/// <summary>
		/// True when any statistics save with exactly that level name is marked passed; false when
		/// none is.
		/// </summary>
		private Boolean IsLevelPassed( String a_name )
		{
			List<SaveInfo> saves = HOUserProfileManager.Instance.CurentUserProfile.SavesForStatistics;
			foreach ( SaveInfo save in saves )
			{
				if ( save.LevelName == a_name )
				{
					if ( save.IsPassed )
						return true;
				}
			}
			return false;
		}

		private void EnableNextLevel( SaveInfo a_save )
		{
			// Unlock graph: levels 1 to 4 chain, and Level5 opens Level6 through Level10. Level7
			// also opens Level7a. Level11 opens only once Level6, Level7a, Level8, Level9 and
			// Level10 are all passed. Level13 and unlisted names unlock nothing.
			switch ( a_save.LevelName )
			{
				case "Level1":
					EnableAndShowButton( "Level2" );
					break;
				case "Level2":
					EnableAndShowButton( "Level3" );
					break;
				case "Level3":
					EnableAndShowButton( "Level4" );
					break;
				case "Level4":
					EnableAndShowButton( "Level5" );
					break;
				case "Level5":
					EnableAndShowButton( "Level6" );
					EnableAndShowButton( "Level7" );
					EnableAndShowButton( "Level8" );
					EnableAndShowButton( "Level9" );
					EnableAndShowButton( "Level10" );
					break;
				case "Level7":
					EnableAndShowButton( "Level7a" );
					break;

				case "Level6":
				case "Level7a":
				case "Level8":
				case "Level9":
				case "Level10":
					if ( IsLevelPassed( "Level6" ) && IsLevelPassed( "Level7a" ) && IsLevelPassed( "Level8" ) && IsLevelPassed( "Level9" ) && IsLevelPassed( "Level10" ) )
					{
						EnableAndShowButton( "Level11" );
					}
					break;
				case "Level11":
					EnableAndShowButton( "Level12" );
					break;
				case "Level12":
					EnableAndShowButton( "Level13" );
					break;
			}
		} // EnableNextLevel

		private void Load_Click( Button sender )
		{
			Controls.Add( new HOLoadWindow() );
			// Hover markers stay frozen until OnControlDetach sees the HOLoadWindow leave.
			active = false;
		}

		private void Cancel_Click( Button sender )
		{
			// The map is replaced by the main menu, shown without a fade. A map opened from the main
			// menu goes back to that menu.
			SetShouldDetach();
			if ( Parent is HOMainMenuWindow )
				return;
			HOMainMenuWindow mainMenu = new HOMainMenuWindow();
			mainMenu.UseFade = false;
			GameEngineApp.Instance.ControlManager.Controls.Add(mainMenu);
		}

		protected override void OnControlDetach( Control control )
		{
			base.OnControlDetach( control );

			if ( ( control as HOLoadWindow ) != null )
			{
				active = true;
			}
		}

		/// <summary>
		/// Shows every Level control regardless of saves; only reached through the C key when
		/// Cheats is on.
		/// </summary>
		private void DoCheat()
		{
			foreach ( Control c in Controls[Name].Controls )
			{
				if ( c.Name.StartsWith( "Level" ) )
				{
					EnableAndShowButton( c.Name );
				}
			}
		}

		protected override bool OnKeyDown(KeyEvent e)
		{
			if (base.OnKeyDown(e))
				return true;

			if ( GameEngineApp.Instance.Cheats )
			{
				if ( e.Key == EKeys.C )
				{
					DoCheat();
				}
			}
			
			if ( e.Key == EKeys.Escape )
			{
				// Escape behaves as Cancel; null is passed because Cancel_Click ignores its
				// sender.
				Cancel_Click( null );
				return true;
			}

			return false;
		} // OnKeyDown

	} // HOMapWindow : Control class
} // Game namespace
