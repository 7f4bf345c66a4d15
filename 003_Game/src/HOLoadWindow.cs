/*
 * Shows the load-game dialog, built from HOLoadLevel.gui over a translucent black backdrop. Each
 * button whose name starts with "Slot" is tied to the current user profile's save of the same name
 * plus ".world". A slot with a save shows a preview image, progress and description, and clicking
 * it requests that world to load and closes the dialog. A slot without a save is disabled.
 */
using System;
using System.Collections.Generic;
using Engine;
using Engine.Renderer;
using Engine.MapSystem;
using Engine.UISystem;
using Engine.EntitySystem;
using Engine.FileSystem;
using Engine.MathEx;

namespace Game
{
	/// <summary>
	/// New/load game window class.
	/// </summary>
	public class HOLoadWindow : Control
	{
		Control window;

		protected override void OnAttach()
		{
			base.OnAttach();

			window = ControlDeclarationManager.Instance.CreateControl( "Gui\\MyGUI\\HOLoadLevel.gui" );
			Controls.Add( window );

			BackColor = new ColorValue( 0, 0, 0, .75f );
			MouseCover = true;

			foreach( Control c in window.Controls )
			{
				if( c.Name.StartsWith( "Slot" ) )
				{
					Button b = c as Button;
					if( b != null )
					{
						b.Click += delegate( Button sender )
						{
							SaveInfo si = GetSaveInfoByName( sender.Name + ".world" );
							if( si != null )
							{
								GameEngineApp.Instance.SetNeedWorldLoad( si.SaveFileFullPath );
							}
							// The dialog closes even when no save matches.
							SetShouldDetach();
						};

						SaveInfo info = GetSaveInfoByName( c.Name + ".world" );
						if( info != null )
						{
							string image = "GUI\\MyGUI\\LevelPreview\\" + info.LevelName + ".jpg";
							b.Controls[ "Preview" ].BackTexture = TextureManager.Instance.Load( image, Texture.Type.Type2D, 0 );

							string description = LanguageManager.Instance.Translate( "LevelsDesc", info.LevelName );
							// Integer division rounds down, so 3 of 8 gives 300 / 8 = 37. A zero
							// total leaves 0 instead of dividing.
							int percent = 0;
							if( info.ProgressTotal != 0 )
							{
								percent = info.ProgressCurrent * 100 / info.ProgressTotal;
							}
							b.Text = percent.ToString() + "%, " + info.LevelInfo + "\n\r" + description;
						}
						else
						{
							b.Enable = false;
						}
					}
				}
			}

			( ( Button )window.Controls[ "Quit" ] ).Click += delegate( Button sender )
			{
				SetShouldDetach();
			};
		}

		private SaveInfo GetSaveInfoByName( string a_name )
		{
			// Returns the first save whose SaveFile equals the name exactly, or null when none
			// does.
			List<SaveInfo> saveslist = HOUserProfileManager.Instance.CurentUserProfile.SavesForSlots;
			foreach( SaveInfo info in saveslist )
			{
				if( info.SaveFile == a_name )
				{
					return info;
				}
			}
			return null;
		}
	}

}
