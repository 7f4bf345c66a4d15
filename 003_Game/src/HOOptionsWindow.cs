/*
 * Shows the options dialog built from HOOptions.gui. The volume sliders, the system-cursor box
 * and, on GPUs that are neither GeForce nor Radeon, a gamma slider all change settings
 * immediately. Quit restores the values captured when the window was constructed. Full screen,
 * resolution, easy mode and post effects are applied only by OK, which switches the video mode
 * once through ChangeVideoMode and ProcessChangingVideoMode. Escape only detaches.
 */
using System;
using Engine;
using Engine.Renderer;
using Engine.UISystem;
using Engine.EntitySystem;
using Engine.MathEx;

namespace Game
{
	/// <summary>
	/// Options window class.
	/// </summary>
	public class HOOptionsWindow : Control
	{
		Control window;
		ComboBox comboBoxResolution;

		/// <summary>
		/// Field initializers capture these when the object is constructed, before OnAttach wires
		/// the live handlers, so Quit can put them back.
		/// </summary>
		float oldMusicVolume = GameEngineApp.MusicVolume;
		float oldSoundVolume = GameEngineApp.SoundVolume;
		bool oldSystemCursor = GameEngineApp.ShowRealSystemCursor;
		float oldGamma = GameEngineApp.Gamma;

		///////////////////////////////////////////////

		protected override void OnAttach()
		{
			base.OnAttach();

			window = ControlDeclarationManager.Instance.CreateControl( "Gui\\MyGUI\\HOOptions.gui" );
			Controls.Add( window );

			BackColor = new ColorValue( 0, 0, 0, .75f );
			MouseCover = true;

			//Quit
			( ( Button )window.Controls[ "Quit" ] ).Click += delegate( Button sender )
			{
				SetShouldDetach();
				GameEngineApp.MusicVolume = oldMusicVolume;
				GameEngineApp.SoundVolume = oldSoundVolume;
				GameEngineApp.ShowRealSystemCursor = oldSystemCursor;
				GameEngineApp.Gamma = oldGamma;
			};

			( ( Button )window.Controls[ "Ok" ] ).Click += OK_Click;

			//Slider volume
			ScrollBar slider = ( ScrollBar )window.Controls[ "SoundVolume" ];
			slider.Value = GameEngineApp.SoundVolume;
			slider.ValueChange += delegate( ScrollBar sender )
			{
				GameEngineApp.SoundVolume = sender.Value;
			};

			slider = ( ScrollBar )window.Controls[ "MusicVolume" ];
			slider.Value = GameEngineApp.MusicVolume;
			slider.ValueChange += delegate( ScrollBar sender )
			{
				GameEngineApp.MusicVolume = sender.Value;
			};

			//Combobox VideoMode
			ComboBox comboBox = ( ComboBox )window.Controls[ "ScreenResolution" ];
			// Resolution and full-screen controls are disabled in web-player and multi-monitor
			// modes.
			comboBox.Enable = !EngineApp.Instance.WebPlayerMode && !EngineApp.Instance.MultiMonitorMode;
			// Kept in a field because ChangeVideoMode reads the selection when OK is pressed.
			comboBoxResolution = comboBox;
			FillVideoModes( comboBox );

			//FullScreen checkbox
			CheckBox checkBox = ( CheckBox )window.Controls[ "FullScreen" ];
			checkBox.Enable = !EngineApp.Instance.WebPlayerMode && !EngineApp.Instance.MultiMonitorMode;
			checkBox.Checked = EngineApp.Instance.FullScreen;

			//EasyCheckbox
			checkBox = ( CheckBox )window.Controls[ "EasyMode" ];
			checkBox.Checked = GameEngineApp.Instance.EasyMode;

			//PostEffects
			checkBox = ( CheckBox )window.Controls[ "PostEffects" ];
			checkBox.Checked = GameEngineApp.Instance.UsePostEffects;

			//SystemCursor
			checkBox = ( CheckBox )window.Controls[ "SystemCursor" ];
			checkBox.Checked = GameEngineApp.ShowRealSystemCursor;
			checkBox.Visible = true;

			checkBox.Enable = true;
			checkBox.CheckedChange += delegate( CheckBox sender )
			{
				GameEngineApp.ShowRealSystemCursor = sender.Checked;
			};

			// The empty GeForce and Radeon branches keep the default layout. Any other GPU hides
			// the system-cursor box (checkBox still refers to it here) and the post-effects
			// option, and shows the gamma slider instead.
			if( RenderSystem.Instance.GPUIsGeForce() == true )
			{
			}
			else if( RenderSystem.Instance.GPUIsRadeon() == true )
			{
			}
			else
			{
				checkBox.Visible = false;
				window.Controls[ "PostEffects" ].Visible = false;
				window.Controls[ "CaptionPostEffects" ].Visible = false;
				window.Controls[ "GammaControl" ].Visible = true;
				window.Controls[ "CaptionGamma" ].Visible = true;

				slider = ( ScrollBar )window.Controls[ "GammaControl" ];
				slider.Value = GameEngineApp.Gamma;
				slider.ValueChange += delegate( ScrollBar sender )
				{
					// Rounds to one decimal by formatting and reparsing, so 1.27 becomes "1.3" and
					// then 1.3.
					float gamma = float.Parse( sender.Value.ToString( "F1" ) );
					GameEngineApp.Gamma = gamma;
				};
			}
		}

		void OK_Click( Button sender )
		{
			bool videoChanged = false;
			// Full screen and resolution are set while AllowChangeVideoMode is off. They are then
			// applied in a single ProcessChangingVideoMode call after it is turned back on.
			EngineApp.AllowChangeVideoMode = false;
			//fullscreen
			{
				CheckBox checkBox = ( CheckBox )window.Controls[ "FullScreen" ];
				if( checkBox.Checked != EngineApp.Instance.FullScreen )
				{
					EngineApp.Instance.FullScreen = checkBox.Checked;
					videoChanged = true;
				}
			}
			// ChangeVideoMode is placed before the || so it still runs when full screen has
			// already changed.
			videoChanged = ChangeVideoMode() || videoChanged;
			EngineApp.AllowChangeVideoMode = true;
			if( videoChanged ) EngineApp.Instance.ProcessChangingVideoMode();


			//easy mode
			CheckBox checkBox2 = ( CheckBox )window.Controls[ "EasyMode" ];
			GameEngineApp.Instance.EasyMode = checkBox2.Checked;

			//PostEffects
			checkBox2 = ( CheckBox )window.Controls[ "PostEffects" ];
			GameEngineApp.Instance.UsePostEffects = checkBox2.Checked;

			SetShouldDetach();
		}

		void FillVideoModes( ComboBox comboBox )
		{
			Vec2i videoMode = EngineApp.Instance.VideoMode;

			if( !EngineApp.Instance.FullScreen )
			{
				// In windowed mode the current window size, not VideoMode, decides which entry
				// looks selected.
				videoMode = GameEngineApp.Instance.GetWindowSize();
			}

			if( EngineApp.Instance.MultiMonitorMode )
			{
				comboBox.Items.Add( string.Format( "{0}x{1} (multi-monitor)", videoMode.X, videoMode.Y ) );
				comboBox.SelectedIndex = 0;
			}
			else
			{
				foreach( Vec2i v in DisplaySettings.VideoModes )
				{
					if( v.X < 640 ) //not show small resolution
						continue;

					comboBox.Items.Add( string.Format( "{0}x{1}", v.X, v.Y ) );
					// Selects the entry equal to the current size, so windowed at 800x600 selects
					// "800x600" when that mode is listed.
					if( v == videoMode )
						comboBox.SelectedIndex = comboBox.Items.Count - 1;
				}

				//not found in variants, show current value
				if( comboBox.SelectedIndex == -1 )
				{
					comboBox.TextIfNoSelection = string.Format( "{0}x{1}", videoMode.X, videoMode.Y );
				}
			}
		}

		bool ChangeVideoMode()
		{
			Vec2i videoMode = EngineApp.Instance.VideoMode;

			// With no selection, or in multi-monitor mode (whose only item is the current size with a
			// suffix), videoMode stays equal to the current mode and the method returns false.
			if( comboBoxResolution.SelectedIndex != -1 && !EngineApp.Instance.MultiMonitorMode )
			{
				string str = ( string )comboBoxResolution.SelectedItem;
				// Turns "1024x768" into "1024 768" for Vec2i.Parse.
				str = str.Replace( "x", " " );
				videoMode = Vec2i.Parse( str );
			}

			if( videoMode != EngineApp.Instance.VideoMode )
			{
				EngineApp.Instance.VideoMode = videoMode;
				return true;
			}
			else
				return false;
		}

		protected override bool OnKeyDown( KeyEvent e )
		{
			//base
			if( base.OnKeyDown( e ) )
				return true;

			// Escape neither applies nor restores settings, so live slider and cursor changes
			// remain as they are.
			if( e.Key == EKeys.Escape )
			{
				SetShouldDetach();
				return true;
			}

			return false;
		}
	}

}
