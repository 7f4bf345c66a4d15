// GameEntities: the level's cut scene (at most one per map). A cut scene is a list of shots, each
// flying the camera along a MapCameraCurve for some seconds with an optional subtitle; it fades in from
// black and out to black. It plays once, at the start of a fresh level, when autoPlay is set. Its clock
// is entity time, so the engine's time scale fast-forwards it. Map example:
//     CutSceneManager
//     {
//     	autoPlay = True
//     	shots
//     	{
//     		item { curve = IntroCurve  duration = 6  message = "Long ago..."  color = 1 1 1 1 }
//     	}
//     }
using System;
using System.Collections.Generic;
using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;

namespace GameEntities
{
	public class CutSceneManagerType : MapGeneralObjectType
	{
	}

	public class CutSceneManager : MapGeneralObject
	{
		public delegate void CutSceneEnableChangeDelegate( CutSceneManager manager );

		public class Shot
		{
			/// <summary>Name of the MapCameraCurve flown during the shot.</summary>
			[FieldSerialize( "curve" )]
			public string curve = "";
			[FieldSerialize( "duration" )]
			public float duration = 1;
			[FieldSerialize( "message" )]
			public string message = "";
			[FieldSerialize( "color" )]
			public ColorValue color = new ColorValue( 1, 1, 1, 1 );
		}

		static CutSceneManager instance;

		[FieldSerialize( "autoPlay" )]
		bool autoPlay;

		[FieldSerialize( "fadeTime" )]
		float fadeTime = 0.5f;

		[FieldSerialize( "shots" )]
		List<Shot> shots = new List<Shot>();

		[FieldSerialize( "played" )]
		bool played;

		bool playing;
		float time;
		CutSceneEnableChangeDelegate cutSceneEnableChange;

		/// <summary>The map's cut scene, or null.</summary>
		public static CutSceneManager Instance
		{
			get { return instance; }
		}

		/// <summary>A cut scene is playing.</summary>
		public bool CutSceneEnable
		{
			get { return playing; }
		}

		/// <summary>Raised when CutSceneEnable changes; a handler added while a cut scene plays is called at once.</summary>
		public event CutSceneEnableChangeDelegate CutSceneEnableChange
		{
			add
			{
				cutSceneEnableChange += value;
				if( playing && value != null )
					value( this );
			}
			remove { cutSceneEnableChange -= value; }
		}

		float TotalTime
		{
			get
			{
				float total = 0;
				foreach( Shot shot in shots )
					total += shot.duration;
				return total;
			}
		}

		// The shot at the current time and the fraction of it played.
		Shot GetCurrentShot( out float fraction )
		{
			float start = 0;
			foreach( Shot shot in shots )
			{
				if( time < start + shot.duration )
				{
					fraction = shot.duration > 0 ? ( time - start ) / shot.duration : 1;
					return shot;
				}
				start += shot.duration;
			}
			fraction = 1;
			return shots.Count != 0 ? shots[ shots.Count - 1 ] : null;
		}

		/// <summary>The cut-scene camera for this frame; false = use the normal camera.</summary>
		public bool GetCamera( out Vec3 position, out Vec3 forward, out Vec3 up, out Degree fov )
		{
			position = Vec3.Zero;
			forward = Vec3.XAxis;
			up = Vec3.ZAxis;
			fov = Map.Instance != null ? Map.Instance.Fov : new Degree( 60 );
			if( !playing )
				return false;

			float fraction;
			Shot shot = GetCurrentShot( out fraction );
			MapCameraCurve curve = shot != null ? Engine.EntitySystem.Entities.Instance.GetByName( shot.curve ) as MapCameraCurve : null;
			if( curve == null )
				return false;
			Range range = curve.GetCurveTimeRange();
			curve.CalculateCameraPositionByTime( range.Minimum + ( range.Maximum - range.Minimum ) * fraction, out position, out forward, out up, out fov );
			return true;
		}

		/// <summary>Alpha of the black overlay: fading in at the start, out at the end, 0 otherwise.</summary>
		public float GetFadeCoefficient()
		{
			if( !playing || fadeTime <= 0 )
				return 0;
			float fromEdge = Math.Min( time, TotalTime - time );
			return Math.Max( 0, Math.Min( 1, 1 - fromEdge / fadeTime ) );
		}

		/// <summary>The current subtitle (null = none) and its colour.</summary>
		public void GetMessage( out string text, out ColorValue color )
		{
			text = null;
			color = new ColorValue( 1, 1, 1, 1 );
			if( !playing )
				return;
			float fraction;
			Shot shot = GetCurrentShot( out fraction );
			if( shot != null && !string.IsNullOrEmpty( shot.message ) )
			{
				text = shot.message;
				color = shot.color;
			}
		}

		void SetPlaying( bool value )
		{
			if( playing == value )
				return;
			playing = value;
			Log.Info( "CutSceneManager: " + ( value ? "started" : "finished" ) );
			if( cutSceneEnableChange != null )
				cutSceneEnableChange( this );
		}

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );
			instance = this;
		}

		protected override void OnTick()
		{
			base.OnTick();

			if( !played && autoPlay && shots.Count != 0 )
			{
				played = true;
				time = 0;
				SetPlaying( true );
				return;
			}

			if( playing )
			{
				time += TickDelta;
				if( time >= TotalTime )
					SetPlaying( false );
			}
		}

		protected override void OnDestroy()
		{
			if( instance == this )
				instance = null;
			base.OnDestroy();
		}
	}
}
