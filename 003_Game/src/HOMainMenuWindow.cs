/*
 * Builds the main menu from a GUI declaration, wires its buttons to open child windows, starts the
 * menu music and fades the menu in. A static field points to the attached menu from OnAttach until
 * OnDetach. SetProfileName chooses the profile shown and whether Continue is visible. It runs on
 * attach and again when a profile dialog detaches, or when a map or newspaper window detaches
 * while the menu is not itself being detached. OnTick drives the fade from the control's Time,
 * which is reset at the end of attach.
 */
using System;
using Engine;
using Engine.UISystem;

namespace Game
{
	public class HOMainMenuWindow : Engine.UISystem.Control
	{
		/// <summary>
		/// Set in OnAttach and cleared in OnDetach, so it is null whenever no main menu is
		/// attached.
		/// </summary>
		static HOMainMenuWindow instance;

		public static HOMainMenuWindow Instance
		{
			get { return instance; }
		}

		Control window;

		/// <summary>
		/// OnAttach reads this to set the starting alpha, so it must be set before the control is
		/// attached; OnTick also checks it every frame.
		/// </summary>
		public bool UseFade = true;

		protected override void OnAttach()
		{
			instance = this;

			base.OnAttach();

			window = ControlDeclarationManager.Instance.CreateControl(@"Gui\MyGUI\HOMainMenu.gui");

			// Starts the whole window fully transparent; OnTick raises the alpha later.
			if ( UseFade )
				window.ColorMultiplier = new Engine.MathEx.ColorValue( 1, 1, 1, 0 );

			Controls.Add(window);


			((Button)window.Controls["Continue"]).Click += Continue_Click;
			((Button)window.Controls["NewGame"]).Click += NewGame_Click;
			((Button)window.Controls["Help"]).Click += Help_Click;
			((Button)window.Controls["Options"]).Click += Options_Click;
			((Button)window.Controls["Exit"]).Click += Exit_Click;
			((Button)window.Controls["SelectProfile"]).Click += SelectProfile_Click;
			((Button)window.Controls["Cheat"]).Click += Cheat_Click;
			((Button)window.Controls["Cheat"]).Active = GameEngineApp.Instance.Cheats;

			// The stored music volume is applied only when the channel group exists; otherwise
			// this step is skipped and the music starts at whatever volume the group has.
			if (GameCommon.GameMusic.MusicChannelGroup != null)
			{
				GameCommon.GameMusic.MusicChannelGroup.Volume = GameEngineApp.MusicVolume;
			}

			GameCommon.GameMusic.MusicPlay(@"HO\Music\Menu.ogg", true);

			SetProfileName();

			// Places the sound listener at a fixed position with fixed orientation vectors while
			// the menu is shown.
			Engine.SoundSystem.SoundWorld.Instance.SetListener(new Engine.MathEx.Vec3(1000, 1000, 1000), Engine.MathEx.Vec3.Zero, new Engine.MathEx.Vec3(1, 0, 0), new Engine.MathEx.Vec3(0, 0, 1));

			// Restarts Time so the fade delay in OnTick counts from this attach.
			ResetTime();

			EngineApp.Instance.ShowSystemCursor = true;
			GameEngineApp.Instance.SystemCursorFileName = @"HO\Cursors\standart.cur";
			// The custom cursor file set above is replaced with an empty name when
			// ShowRealSystemCursor is on.
			if (GameEngineApp.ShowRealSystemCursor)
			{
				GameEngineApp.Instance.SystemCursorFileName = "";
			}

		}

		/// <summary>
		/// Handles three cases. If the stored profile name can be made current, it is shown. If
		/// that fails but profiles exist, the manager's current user name is written back as the
		/// stored profile and shown. With no profiles at all, a ProfileAdd dialog is opened, seeded
		/// with the OS user name and with Cancel disabled, and the method returns before the saves
		/// check because no profile is current.
		/// </summary>
		void SetProfileName()
		{
			if (HOUserProfileManager.Instance.SetCurrentUserProfile(GameEngineApp.CurrentProfileName))
			{
				window.Controls["ProfileName"].Text = HOUserProfileManager.CurrentUserName;
			}
			else
			{
				if (HOUserProfileManager.Instance.UserProfiles.Count > 0)
				{
					GameEngineApp.CurrentProfileName = HOUserProfileManager.CurrentUserName;
					window.Controls["ProfileName"].Text = HOUserProfileManager.CurrentUserName;
				}
				else
				{
					GameEngineApp.Instance.UsePostEffects = GameEngineApp.Instance.IsActivatePostEffectsByDefault();
					//Show ctrate message
					ProfileAdd profileAdd = new ProfileAdd( Environment.UserName );
					Controls.Add(profileAdd);
					profileAdd.DisableButton( "Cancel" );
					return;
				}
			}

			// Continue is shown only when the current profile has at least one save; with 0 saves
			// it is hidden.
			var saves = HOUserProfileManager.Instance.CurentUserProfile.Saves;
			if ( saves.Count > 0 )
			{
				window.Controls[ "Continue" ].Visible = true;
			}
			else
			{
				window.Controls[ "Continue" ].Visible = false;
			}
		}

		/// <summary>
		/// Refreshes the profile and Continue button after a child window closes; for map and
		/// newspaper windows only when the menu is not itself marked to detach.
		/// </summary>
		protected override void OnControlDetach( Control control )
		{
			base.OnControlDetach( control );
			if ( control as ProfileSelect != null )
			{
				SetProfileName();
			}
			if ( control as ProfileAdd != null )
			{
				SetProfileName();
			}
			if ( !IsShouldDetach() && control as HOMapWindow != null )
			{
				SetProfileName();
			}
			if ( !IsShouldDetach() && control as NewspaperWindow != null )
			{
				SetProfileName();
			}
		}

		/// <summary>
		/// With AutoSave on, continuing goes through a confirmation window; otherwise the map
		/// window opens directly.
		/// </summary>
		void Continue_Click( Button sender )
		{
			if (GameEngineApp.Instance.AutoSave)
			{
				Controls.Add(new HOConfirmContinueWindow());
			}
			else
			{
				Controls.Add(new HOMapWindow());
			}
		}

		void NewGame_Click( Button sender )
		{
			// Starting over asks for confirmation only when saves exist; with none it goes
			// straight to the newspaper window.
			var saves = HOUserProfileManager.Instance.CurentUserProfile.Saves;
			if ( saves.Count > 0 )
			{
				Controls.Add( new HOConfirmNewGameWindow() );
			}
			else
			{
				Controls.Add( new NewspaperWindow() );
			}
		}

		void Help_Click( Button sender )
		{
			Controls.Add( new HOHelpWindow() );
		}

		void Options_Click( Button sender )
		{
			Controls.Add( new HOOptionsWindow() );
		}

		void Exit_Click( Button sender )
		{
			Controls.Add( new HOConfirmExitWindow() );
		}

		void Cheat_Click(Button sender)
		{
			if (EngineApp.Instance.IsKeyPressed(EKeys.Shift))
			{
				sender.Active = !sender.Active;

				GameEngineApp.Instance.Cheats = sender.Active;
			}

			if (EngineApp.Instance.IsKeyPressed(EKeys.Control))
			{
				System.Reflection.Assembly assem = System.Reflection.Assembly.GetExecutingAssembly();
				System.Reflection.AssemblyName assemName = assem.GetName();

				GameEngineApp.Instance.ClearScreenMessages();
				foreach (Attribute attrib in Attribute.GetCustomAttributes(assem))
				{
					// Exact type comparison, so a subclass of the attribute would not be listed.
					if (attrib.GetType() == typeof(System.Reflection.AssemblyTitleAttribute))
						GameEngineApp.Instance.AddScreenMessage(((System.Reflection.AssemblyTitleAttribute)attrib).Title);

					if (attrib.GetType() == typeof(System.Reflection.AssemblyDescriptionAttribute))
						GameEngineApp.Instance.AddScreenMessage(((System.Reflection.AssemblyDescriptionAttribute)attrib).Description);

					// Is this a Company attribute?
					if (attrib.GetType() == typeof(System.Reflection.AssemblyCompanyAttribute))
						// If yes, cast and print the Company property.
						GameEngineApp.Instance.AddScreenMessage(((System.Reflection.AssemblyCompanyAttribute)attrib).Company);

					// Is this a Copyright attribute?
					if (attrib.GetType() == typeof(System.Reflection.AssemblyCopyrightAttribute))
						// if yes, cast and print the Copyright property.
						GameEngineApp.Instance.AddScreenMessage(((System.Reflection.AssemblyCopyrightAttribute)attrib).Copyright);
				}
				GameEngineApp.Instance.AddScreenMessage(String.Format("{0}, version = {1}", assemName.Name, assemName.Version.ToString()));
			}

		}

		void SelectProfile_Click( Button sender )
		{
			Controls.Add( new ProfileSelect() );
		}

		protected override void OnDetach()
		{
			base.OnDetach();
			// Clears the static reference so Instance no longer returns a detached menu.
			instance = null;
		}

		/// <summary>
		/// Returns the base result unchanged; the menu adds no keys of its own.
		/// </summary>
		protected override bool OnKeyDown( Engine.KeyEvent e )
		{
			if ( base.OnKeyDown( e ) )
				return true;

			return false;
		}

		/// <summary>
		/// The fade is computed from Time each frame. Alpha is 0 for the first 1.0 s, rises
		/// linearly over the next 0.5 s, and is 1 afterwards. For example, at Time 1.25 alpha is
		/// (1.25 - 1) / 0.5 = 0.5.
		/// </summary>
		protected override void OnTick( float delta )
		{
			base.OnTick( delta );

			if ( UseFade )
			{
				float alpha = 0.0f;
				float delay = 1.0f;
				float time = 0.5f;
				if ( Time > delay && Time <= delay + time )
					alpha = ( Time - delay ) / time;
				else if ( Time > delay + time )
					alpha = 1.0f;
				window.ColorMultiplier = new Engine.MathEx.ColorValue( 1, 1, 1, alpha );
			}
		}

		protected override void OnRenderUI( Engine.Renderer.GuiRenderer renderer )
		{
			base.OnRenderUI( renderer );
		}

	}
}
