/*
 * Shows a topmost, mouse-covering notice from ProfileExist.gui. The given name is copied into its
 * "Name" edit box when it is non-empty. OK, Enter or Escape closes the notice.
 */
using Engine;
using Engine.Renderer;
using Engine.UISystem;
using Engine.EntitySystem;
using Engine.MathEx;

namespace Game
{
	public class ProfileExist : Control
	{
		protected string resource = null;

		private Control window = null;
		private EditBox editBox = null;
		private string _name = string.Empty;

		public ProfileExist( string name )
		{
			_name = name;
			resource = "Gui\\MyGUI\\ProfileExist.gui";
		}

		protected override void OnAttach()
		{
			base.OnAttach();

			TopMost = true;
			MouseCover = true;

			window = ControlDeclarationManager.Instance.CreateControl( resource );
			Controls.Add( window );

			( ( Button )window.Controls[ "OK" ] ).Click += OK_Click;

			editBox = window.Controls[ "Name" ] as EditBox;
			if( editBox != null )
			{
				if( _name != string.Empty )
				{
					editBox.Text = _name;
				}
			}
		}

		void OK_Click( Button sender )
		{
			SetShouldDetach();
		}

		protected override bool OnKeyDown( KeyEvent e )
		{
			// While Control is held, the key is reported unhandled and never reaches the base
			// class or the Enter/Escape check.
			if( EngineApp.Instance.IsKeyPressed( EKeys.Control ) )
			{
				return false;
			}

			if( base.OnKeyDown( e ) )
				return true;

			if( e.Key == EKeys.Enter || e.Key == EKeys.Escape )
			{
				SetShouldDetach();
				return true;
			}

			return false;
		}
	}
}
