/*
 * Builds the in-game pause menu as a mouse-covering overlay with a translucent black backdrop.
 * Save, Load, Help, Options and About hide the menu's own children and add a sub-window. When that
 * sub-window detaches, the children are shown again, and after Save or Load the menu detaches
 * itself. Resume and Escape unpause the hidden-object window if there is one and close the menu.
 */
using Engine;
using Engine.UISystem;

namespace Game
{
	public class HOMenuWindow : Engine.UISystem.Control
	{
		protected override void OnAttach()
		{
			base.OnAttach();

			Control w = ControlDeclarationManager.Instance.CreateControl( @"Gui\MyGUI\HOMenu.gui" );
			Controls.Add( w );

			((Button)w.Controls["Resume"]).Click += resumeButton_Click;
			((Button)w.Controls["Save"]).Click += saveButton_Click;
			((Button)w.Controls["Load"]).Click += loadButton_Click;
			((Button)w.Controls["Help"]).Click += helpButton_Click;
			((Button)w.Controls["Options"]).Click += optionsButton_Click;
			((Button)w.Controls["About"]).Click += aboutButton_Click;
			((Button)w.Controls["Exit"]).Click += exitButton_Click;
			((Button)w.Controls["ExitToMainMenu"]).Click += exitToMainMenuButton_Click;

			// Exit to main menu is disabled when no GameWindow instance exists.
			if (GameWindow.Instance == null)
				w.Controls["ExitToMainMenu"].Enable = false;

			MouseCover = true;

			// Black backdrop at 0.75 alpha behind the menu.
			BackColor = new Engine.MathEx.ColorValue(0, 0, 0, 0.75f);
		}

		void resumeButton_Click( object sender )
		{
			// Unpauses only when a HiddenObjectGameWindow is found; the menu closes either way.
			HiddenObjectGameWindow hidden = GameEngineApp.Instance.GetGameWindow<HiddenObjectGameWindow>();
			if ( hidden != null )
			{
				hidden.Pause = false;
			}
			SetShouldDetach();
		}

		void saveButton_Click( object sender )
		{
			// Hides the current children before the sub-window is added, so the new window itself
			// stays visible.
			foreach ( Control c in Controls )
				c.Visible = false;

			Controls.Add( new HOSaveWindow() );
		}

		void loadButton_Click( object sender )
		{
			foreach (Control c in Controls)
				c.Visible = false;


			Controls.Add( new HOLoadWindow() );
		}

		void helpButton_Click( object sender )
		{
			foreach ( Control c in Controls )
				c.Visible = false;

			Controls.Add( new HOHelpWindow() );
		}

		void optionsButton_Click( object sender )
		{
			foreach ( Control c in Controls )
				c.Visible = false;

			Controls.Add( new HOOptionsWindow() );
		}

		void aboutButton_Click( object sender )
		{
			foreach ( Control c in Controls )
				c.Visible = false;

			Controls.Add( new AboutWindow() );
		}

		protected override void OnControlDetach( Control control )
		{
			base.OnControlDetach( control );
			// Closing a save or load window also closes the whole menu.
			if ( control is HOSaveWindow || control is HOLoadWindow )
			{
				SetShouldDetach();
			}

			if (control is HOOptionsWindow || control is HOSaveWindow || control is HOLoadWindow
				|| control is HOHelpWindow || control is AboutWindow)
			{
				foreach ( Control c in Controls )
					c.Visible = true;
			}
		}

		/// <summary>
		/// Runs in a fixed order. It writes "autosave.world" and sets AutoSave so the main menu's
		/// Continue asks for confirmation, then destroys the map and entity worlds and marks every
		/// top-level control to detach. The new main menu is added after that loop, so it is not
		/// marked.
		/// </summary>
		void exitToMainMenuButton_Click( object sender )
		{
			HOUserProfileManager.Instance.CurentUserProfile.SaveGame("autosave.world");

			GameEngineApp.Instance.AutoSave = true;

			Engine.MapSystem.MapSystemWorld.MapDestroy();
			Engine.EntitySystem.EntitySystemWorld.Instance.WorldDestroy();

			foreach ( Control c in GameEngineApp.Instance.ControlManager.Controls )
				c.SetShouldDetach();

			GameEngineApp.Instance.ControlManager.Controls.Add( new HOMainMenuWindow() );
		}

		void exitButton_Click( object sender )
		{
			GameEngineApp.Instance.SetFadeOutScreenAndExit();
		}

		protected override bool OnKeyDown( Engine.KeyEvent e )
		{
			if ( base.OnKeyDown( e ) )
				return true;

			// Escape behaves like Resume when the base class did not handle the key.
			if ( e.Key == Engine.EKeys.Escape )
			{
				resumeButton_Click( null );
				return true;
			}

			return false;
		}
	}
}
