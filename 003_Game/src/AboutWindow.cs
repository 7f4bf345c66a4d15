using System;
using Engine.FileSystem;
using Engine.MathEx;
using Engine;
using Engine.UISystem;
using GameEntities;

namespace Game
{
	public class AboutWindow : Control
	{
		protected override void OnAttach()
		{
			base.OnAttach();

			Control window = ControlDeclarationManager.Instance.CreateControl( "Gui\\AboutWindow.gui" );
			Controls.Add( window );

			window.Controls[ "Version" ].Text = EngineVersionInformation.Version;
			window.Controls[ "Copyright" ].Text = EngineVersionInformation.Copyright;
			window.Controls[ "WWW" ].Text = EngineVersionInformation.WWW;

			( ( Button )window.Controls[ "Quit" ] ).Click += delegate( Button sender )
				{
					SetShouldDetach();
				};

			// A black backdrop at alpha 0.5 dims whatever lies behind the panel.
			BackColor = new ColorValue( 0, 0, 0, 0.5f );
			MouseCover = true;
		}

		protected override bool OnKeyDown( KeyEvent e )
		{
			// Child controls handle the key first, so Escape closes the window only if nothing
			// else consumed it.
			if( base.OnKeyDown( e ) )
				return true;

			if( e.Key == EKeys.Escape )
			{
				SetShouldDetach();
				return true;
			}

			return false;
		}
	}
}
