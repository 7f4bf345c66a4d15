// GameEntities: switches the view to a sub-scene (the mine "shahta", the cellar "pogreb") and back.
// Each switch fades to black, reports its phases through the static OnToggle event (the game window
// moves the camera and opens the sub-scene's window), and fades in again. Map example:
//     ToggleSceneManager
//     {
//     	name = shahta1
//     	cameraPosition = 0 0 10
//     	cameraDirection = 0 0 -1
//     	cameraUp = 0 1 0
//     	names { item { value = l6a_* } }
//     }
using System;
using System.Collections.Generic;
using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;

namespace GameEntities
{
	public class ToggleSceneManagerType : MapObjectType
	{
	}

	public class ToggleSceneManager : MapObject
	{
		/// <summary>Phases of a switch. The two camera phases contain the Camera bit.</summary>
		[Flags]
		public enum TogglePhase
		{
			AfterInit = 0x2,
			AfterShutdown = 0x8,
			Camera = 0x100,
			BeforeInit = Camera | 0x1,
			AfterDone = Camera | 0x10,
		}

		public delegate void ToggleDelegate( ToggleSceneManager manager, TogglePhase phase );

		/// <summary>Raised for every phase of every switch.</summary>
		public static event ToggleDelegate OnToggle;

		const float FadeTime = 0.5f;

		enum FadeState
		{
			None,
			Out,
			In,
		}

		[FieldSerialize( "cameraPosition" )]
		Vec3 cameraPosition;

		[FieldSerialize( "cameraDirection" )]
		Vec3 cameraDirection = new Vec3( 1, 0, 0 );

		[FieldSerialize( "cameraUp" )]
		Vec3 cameraUp = new Vec3( 0, 0, 1 );

		[FieldSerialize( "oldCameraPosition" )]
		Vec3 oldCameraPosition;

		[FieldSerialize( "oldCameraDirection" )]
		Vec3 oldCameraDirection = new Vec3( 1, 0, 0 );

		[FieldSerialize( "oldCameraUp" )]
		Vec3 oldCameraUp = new Vec3( 0, 0, 1 );

		/// <summary>Names of the sub-scene's objects; a single entry ending in '*' is a name prefix.</summary>
		[FieldSerialize( "names" )]
		List<string> names = new List<string>();

		[FieldSerialize( "active" )]
		bool active;

		// The fade is shared: only one switch runs at a time.
		static FadeState fadeState;
		static float fadeCoefficient;
		static ToggleSceneManager fadeOwner;
		bool switchOn;

		public Vec3 CameraPosition
		{
			get { return cameraPosition; }
		}

		public Vec3 CameraDirection
		{
			get { return cameraDirection; }
		}

		public Vec3 CameraUp
		{
			get { return cameraUp; }
		}

		public Vec3 OldCameraPosition
		{
			get { return oldCameraPosition; }
			set { oldCameraPosition = value; }
		}

		public Vec3 OldCameraDirection
		{
			get { return oldCameraDirection; }
			set { oldCameraDirection = value; }
		}

		public Vec3 OldCameraUp
		{
			get { return oldCameraUp; }
			set { oldCameraUp = value; }
		}

		/// <summary>A fade to or from black is running.</summary>
		public static bool IsFadeActivated
		{
			get { return fadeState != FadeState.None; }
		}

		/// <summary>Alpha of the black overlay, 0..1.</summary>
		public static float GetFadeCoefficient()
		{
			return fadeCoefficient;
		}

		public string[] GetNamesList()
		{
			return names.ToArray();
		}

		/// <summary>
		/// Switches into (true) or out of (false) the sub-scene; a repeated call is ignored, and so is a
		/// call while another switch is still fading out.
		/// </summary>
		public void Toggle( bool on )
		{
			if( on == active || fadeState == FadeState.Out )
				return;
			Log.Info( "ToggleSceneManager: " + Name + ( on ? " on" : " off" ) );
			active = on;
			switchOn = on;
			fadeOwner = this;
			fadeState = FadeState.Out;
		}

		/// <summary>Forgets the handlers and the fade (the map that owned them is gone).</summary>
		internal static void ClearToggleHandlers()
		{
			OnToggle = null;
			fadeState = FadeState.None;
			fadeCoefficient = 0;
			fadeOwner = null;
		}

		static void Raise( ToggleSceneManager manager, TogglePhase phase )
		{
			if( OnToggle != null )
				OnToggle( manager, phase );
		}

		protected override void OnTick()
		{
			base.OnTick();
			if( fadeOwner != this )
				return;

			float step = TickDelta / FadeTime;
			if( fadeState == FadeState.Out )
			{
				fadeCoefficient = Math.Min( 1, fadeCoefficient + step );
				if( fadeCoefficient >= 1 )
				{
					// The switch happens in the dark.
					if( switchOn )
					{
						Raise( this, TogglePhase.BeforeInit );
						Raise( this, TogglePhase.AfterInit );
					}
					else
					{
						Raise( this, TogglePhase.AfterShutdown );
						Raise( this, TogglePhase.AfterDone );
					}
					fadeState = FadeState.In;
				}
			}
			else if( fadeState == FadeState.In )
			{
				fadeCoefficient = Math.Max( 0, fadeCoefficient - step );
				if( fadeCoefficient <= 0 )
				{
					fadeState = FadeState.None;
					fadeOwner = null;
				}
			}
		}

		protected override void OnDestroy()
		{
			if( fadeOwner == this )
			{
				fadeState = FadeState.None;
				fadeCoefficient = 0;
				fadeOwner = null;
			}
			base.OnDestroy();
		}
	}
}
