/*
 * Shows a crane control panel and flies the default camera to a fixed viewpoint. On attach, the
 * panel is placed at Y = _activationDistance and each tick moves its Y back to its designed value
 * while MoveCamera flies the camera from its current pose to _targetCameraData over the same
 * duration. winStatus runs FadeOn → Shown → FadeOff → Hidden. HideForm is called twice per close:
 * once to start the fade-off with the camera flight reversed, and once more from OnTick when the
 * panel has moved past _activationDistance, which then detaches. While a direction button is held,
 * each tick moves the crane entity and glows the scene node it returns.
 */
using Engine.UISystem;
using Engine.Renderer;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.FileSystem;
using Engine;
using GameEntities;

namespace Game
{
	/// <summary>
	/// Implements window dialog of interaction with the crane-helicopter.
	/// </summary>
	public class KranVertoletWindow : Control
	{
		#region Private Variables

		private GameEntities.HOKranVertolet _vertolet = null;

		private Control window = null;

		/// <summary>
		/// Camera pose as position, direction and fixed-up vector, in that order; InitCameraData
		/// and MoveCamera index all pose arrays as 0, 1, 2.
		/// </summary>
		private Vec3[] _targetCameraData = new Vec3[3] 
		{ 
			new Vec3(  -40.17989f,     -71.34818f,      43.1897f ),
			new Vec3( 0.3901927f,    0.8449489f,    -0.3658019f ),
			new Vec3(          0,             0,              1f )
		};

		/// <summary>
		/// The flight runs from _oldCameraData to _newCameraData, and _relativeCameraData holds
		/// their per-component difference. All three are rebuilt by InitCameraData for each flight.
		/// </summary>
		private Vec3[] _relativeCameraData = null;
		private Vec3[] _oldCameraData = null;
		private Vec3[] _newCameraData = null;

		/// <summary>
		/// One duration serves the fly-in, the fly-out and the crane's ActivationTime.
		/// _activationTimeCurr is reset to 0 before each flight.
		/// </summary>
		private float _activationTimeLimit = 0;
		private float _activationTimeCurr = 0;

		/// <summary>
		/// Panel speed in Y units per second. _activationDistance is both the Y the panel starts
		/// from and the Y past which fade-off ends.
		/// </summary>
		private float _activationSpeed = 0.5f;
		private float _activationDistance = 0.5f;

		private ScaleValue targetVal;
		/// <summary>
		/// Node currently glowing; it is swapped when Move returns a different node, and its glow
		/// is removed when fade-off starts.
		/// </summary>
		private SceneNode _highlightedNode = null;

		GameEntities.HOKranVertolet.KranVertoletMove _moveType;

		WindowStatus winStatus;
	
		/// <summary>
		/// Camera-control flag in effect before the crane took over; HideForm's else branch
		/// restores it.
		/// </summary>
		private bool savedControlCameraEnabled;

		#endregion Private Variables

		#region Private Methods

		protected override void OnAttach()
		{
			base.OnAttach();
			window = ControlDeclarationManager.Instance.CreateControl("Gui\\MyGUI\\KranVertolet.gui");
			
			if (window != null)
			{
				winStatus = WindowStatus.WindowFadeOn;
				// The current camera pose must be captured here, before any tick moves the camera,
				// so the fly-out can return to it.
				InitCameraData( true );
				
				targetVal = window.Position;
				ScaleValue currVal = targetVal;

				Vec2 pos = targetVal.Value;
				pos.Y = _activationDistance;
				// The duration is how long the slide takes at _activationSpeed, e.g. designed Y
				// 0.2 gives (0.5 - 0.2) / 0.5 = 0.6 seconds, so camera and panel finish together.
				_activationTimeLimit = ( _activationDistance - currVal.Value.Y ) / _activationSpeed;
				_activationTimeCurr = 0.0f;

				currVal.Value = pos;
			    window.Position = currVal;

				Controls.Add(window);

				Button buttonDown = (Button)window.Controls[ "buttonDOWN" ];
				// Each handler reads _vertolet when the press happens, so the assignment further
				// down is in place by then. The move type stays set until MyButton_Up clears it to
				// NONE.
				buttonDown.MouseDown += delegate( Control sender, EMouseButtons button ){
					_moveType = GameEntities.HOKranVertolet.KranVertoletMove.DOWN;
					_vertolet.MoveInProgress = true;
				};

				Button buttonUp = (Button)window.Controls[ "buttonUP" ];
				buttonUp.MouseDown += delegate( Control sender, EMouseButtons button ){
					_moveType = GameEntities.HOKranVertolet.KranVertoletMove.UP;
					_vertolet.MoveInProgress = true;
				};

				Button buttonLeft = (Button)window.Controls[ "buttonLEFT" ];
				buttonLeft.MouseDown += delegate( Control sender, EMouseButtons button ){
					_moveType = GameEntities.HOKranVertolet.KranVertoletMove.LEFT;
					_vertolet.MoveInProgress = true;
				};

				Button buttonRight = (Button)window.Controls[ "buttonRIGHT" ];
				buttonRight.MouseDown += delegate( Control sender, EMouseButtons button ){
					_moveType = GameEntities.HOKranVertolet.KranVertoletMove.RIGHT;
					_vertolet.MoveInProgress = true;
				};

				((Button)window.Controls[ "buttonDOWN" ]).MouseUp += MyButton_Up;
				((Button)window.Controls[ "buttonUP" ]).MouseUp += MyButton_Up;
				((Button)window.Controls[ "buttonLEFT" ]).MouseUp += MyButton_Up;
				((Button)window.Controls[ "buttonRIGHT" ]).MouseUp += MyButton_Up;

				((Button)window.Controls[ "buttonAttach" ]).Click += MyButton_ClickAttach;
				((Button)window.Controls[ "buttonDetach" ]).Click += MyButton_ClickDetach;

				((Button)window.Controls[ "Close" ]).Click += CloseButton_Click;

				// The crane is found by this fixed entity name. If the lookup fails or has another
				// type, the entity is not activated and the camera flag is not changed.
				_vertolet = Entities.Instance.GetByName( "l6_vertolet01_0" ) as GameEntities.HOKranVertolet;

				if( _vertolet != null )
				{
					_vertolet.Activate( true );

					// The crane gets the same duration as the panel slide and camera flight.
					_vertolet.ActivationTime = _activationTimeLimit;

					savedControlCameraEnabled = GameWindow.Instance.ControlCameraEnabled;
					GameWindow.Instance.ControlCameraEnabled = true;
				}
			}

			// These run even when the GUI file failed to load.
			EntitySystemWorld.Instance.Simulation = true;
			GameEngineApp.Instance.GetGameWindow< HiddenObjectGameWindow >().HighlightedNode = null;
		}

		protected override bool OnCreate()
		{
			bool result = base.OnCreate();
			EntitySystemWorld.Instance.Simulation = true;
			return result;
		}

		void MyButton_Click(object sender)
		{
			HideForm();
			EntitySystemWorld.Instance.ResetExecutedTime();
		}

		void MyButton_ClickAttach( object sender )
		{
			if ( _vertolet != null )
			{
				_vertolet.TryAttach( true );
			}
		}

		void MyButton_ClickDetach(object sender)
		{
			if(_vertolet != null)
			{
				// Only a successful detach closes the window and disables the crane.
				if ( _vertolet.TryAttach( false ) )
				{
					HideForm();
					_vertolet.Enabled = false;
				}
			}
		}

		void MyButton_Up( Control sender, EMouseButtons button )
		{
			_moveType = GameEntities.HOKranVertolet.KranVertoletMove.NONE;
			_vertolet.MoveInProgress = false;
		}

		void CloseButton_Click(object sender)
		{
			HideForm();
		}

		protected override bool OnKeyDown(KeyEvent e)
		{
			if (base.OnKeyDown(e))
				return true; 

			if (e.Key == EKeys.Escape)
			{
				return HideForm();
			}

			return false;
		}

		/// <summary>
		/// While Shown, this asks the crane to deactivate; if the crane refuses, it returns false
		/// and the window stays. Otherwise it starts FadeOff with the camera flight reversed. In
		/// any other state it restores the camera flag, and only in Hidden (set by OnTick) does it
		/// hide the children and detach. So Escape during fade-on returns true with no other
		/// effect.
		/// </summary>
		public bool HideForm()
		{
			if( winStatus == WindowStatus.WindowShown )
			{
				if( _vertolet != null )
				{
					if( _vertolet.Activate( false ) )
					{
						// Swaps start and end so the flight runs from the target pose back to the
						// saved one; the timer reset restarts its progress at 0.
						InitCameraData( false );
						_activationTimeCurr = 0.0f;
					}
					else
					{
						return false;
					}
				}

				winStatus = WindowStatus.WindowFadeOff;

				GameEngineApp.Instance.GetGameWindow< HiddenObjectGameWindow >().RemoveGlow( _highlightedNode );
			}
			else
			{
				GameWindow.Instance.ControlCameraEnabled = savedControlCameraEnabled;
				
				if(winStatus == WindowStatus.WindowHidden)
				{
					foreach(Control control in Controls)
						control.Visible = false;
					SetShouldDetach();
				}
			}

			return true;
		}

		protected override void OnTick(float delta)
		{
			base.OnTick(delta);

			if (winStatus == WindowStatus.WindowFadeOn)
			{
				MoveCamera( delta );

				ScaleValue currVal = window.Position;
				Vec2 pos = currVal.Value;

				// Y falls by speed × delta, e.g. 0.5 × 0.1 s = 0.05 per tick, and is clamped so it
				// stops exactly at the designed Y.
				pos.Y -= _activationSpeed * delta;
				if( pos.Y < targetVal.Value.Y )
				{
					pos.Y = targetVal.Value.Y;
					winStatus = WindowStatus.WindowShown;
				}

				currVal.Value = pos;
				window.Position = currVal;
			}
			else if (winStatus == WindowStatus.WindowFadeOff)
			{
				MoveCamera( delta );
				
				ScaleValue currVal = window.Position;
				Vec2 pos = currVal.Value;

				pos.Y += _activationSpeed * delta;
				// Past _activationDistance, status becomes Hidden first, so the HideForm call
				// takes its detaching branch.
				if( pos.Y > _activationDistance)
				{
					winStatus = WindowStatus.WindowHidden;
					HideForm();
				}

				currVal.Value = pos;
			    window.Position = currVal;
			}

			// The crane is moved every tick while a button is held, not once per press.
			if( _moveType != GameEntities.HOKranVertolet.KranVertoletMove.NONE && _vertolet != null )
			{
				SceneNode sceneNode = _vertolet.Move( _moveType, delta );

				if( _highlightedNode != sceneNode )
				{
					GameEngineApp.Instance.GetGameWindow< HiddenObjectGameWindow >().RemoveGlow( _highlightedNode );
					GameEngineApp.Instance.GetGameWindow< HiddenObjectGameWindow >().AddGlow( sceneNode );
					_highlightedNode = sceneNode;
				}
			}

			// The entity world is ticked from this UI tick.
			if( EntitySystemWorld.Instance != null ) EntitySystemWorld.Instance.Tick();
		}

		/// <summary>
		/// Activating records the live camera as the start and the target as the end. Deactivating
		/// reuses the recorded pose as the end and starts from the target pose, where the fly-in
		/// left the camera.
		/// </summary>
		private void InitCameraData( bool activate )
		{
			Engine.Renderer.Camera defaultCamera = RendererWorld.Instance.DefaultCamera;

			if( activate )
			{
				_oldCameraData = new Vec3[3] { defaultCamera.Position, defaultCamera.Direction, defaultCamera.FixedUp };
				_newCameraData = _targetCameraData;
			}
			else
			{
				_newCameraData = _oldCameraData;
				_oldCameraData = _targetCameraData;
			}

			_relativeCameraData = new Vec3[3] { _newCameraData[ 0 ] - _oldCameraData[ 0 ], _newCameraData[ 1 ] - _oldCameraData[ 1 ], _newCameraData[ 2 ] - _oldCameraData[ 2 ] };
		}

		/// <summary>
		/// Position is interpolated linearly. Direction and up are each turned into a Z-up
		/// quaternion, slerped, and read back as the rotation's first axis (Item0). Once the time
		/// limit is reached the exact end pose is written; a zero limit goes straight to that
		/// branch, so there is no division by zero.
		/// </summary>
		private void MoveCamera( float delta )
		{
			_activationTimeCurr += delta;
			if( _activationTimeCurr < _activationTimeLimit )
			{
				float progress = _activationTimeCurr / _activationTimeLimit;

				RendererWorld.Instance.DefaultCamera.Position = _oldCameraData[ 0 ] + _relativeCameraData[ 0 ] * progress;

			    Quat q1 = Quat.FromDirectionZAxisUp( _oldCameraData[ 1 ] );
			    Quat q2 = Quat.FromDirectionZAxisUp( _newCameraData[ 1 ] );

				Quat rotation = Quat.Slerp( q1, q2, progress );

				RendererWorld.Instance.DefaultCamera.Direction = rotation.ToMat3().Item0;

				q1 = Quat.FromDirectionZAxisUp( _oldCameraData[ 2 ] );
			    q2 = Quat.FromDirectionZAxisUp( _newCameraData[ 2 ] );

				rotation = Quat.Slerp( q1, q2, progress );

				RendererWorld.Instance.DefaultCamera.FixedUp = rotation.ToMat3().Item0;
			}
			else
			{
				RendererWorld.Instance.DefaultCamera.Position = _newCameraData[ 0 ];
				RendererWorld.Instance.DefaultCamera.Direction = _newCameraData[ 1 ];
				RendererWorld.Instance.DefaultCamera.FixedUp = _newCameraData[ 2 ];
			}
		}
		#endregion Private Methods
	}
}
