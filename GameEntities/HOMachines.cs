// GameEntities: the machines the player steers from control windows: the crane helicopter
// (HOKranVertolet), the magnet crane (HOCrane) and the catapult (HOKatapulta). Each is a scene object
// (HOCollected) and reports a finished job through the level's "Action:<name>..." events.
using System;
using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Renderer;

namespace GameEntities
{
	static class MachineUtils
	{
		public static float Clamp( float value, Range range )
		{
			return Math.Max( range.Minimum, Math.Min( range.Maximum, value ) );
		}

		/// <summary>The first visible object of the map other than self whose bound holds the point (its name starting with the prefix).</summary>
		public static HOCollected FindObjectAt( Vec3 point, string namePrefix, MapObject self )
		{
			if( Map.Instance == null )
				return null;
			foreach( Entity entity in Map.Instance.Children )
			{
				HOCollected obj = entity as HOCollected;
				if( obj == null || obj == self || !obj.Visible || !obj.Name.StartsWith( namePrefix, StringComparison.OrdinalIgnoreCase ) )
					continue;
				if( Contains( obj.GetBounds(), point, false ) )
					return obj;
			}
			return null;
		}

		public static bool Contains( Bounds b, Vec3 p, bool ignoreZ )
		{
			return p.X >= b.Minimum.X && p.X <= b.Maximum.X && p.Y >= b.Minimum.Y && p.Y <= b.Maximum.Y &&
				( ignoreZ || ( p.Z >= b.Minimum.Z && p.Z <= b.Maximum.Z ) );
		}
	}

	public class HOKranVertoletType : HOCollectedType
	{
	}

	/// <summary>
	/// The crane helicopter: flies along X, lowers and raises its hook, picks up cargo under the hook and
	/// drops it over the target object (which finishes the job).
	/// </summary>
	public class HOKranVertolet : HOCollected
	{
		public enum KranVertoletMove
		{
			NONE,
			UP,
			DOWN,
			LEFT,
			RIGHT,
		}

		[FieldSerialize( "speed" )]
		float speed = 5;

		[FieldSerialize( "xLimits" )]
		Range xLimits = new Range( -1000, 1000 );

		[FieldSerialize( "hookLength" )]
		float hookLength = 1;

		[FieldSerialize( "hookLimits" )]
		Range hookLimits = new Range( 1, 10 );

		/// <summary>Name prefix of the objects that can be hooked.</summary>
		[FieldSerialize( "cargo" )]
		string cargoPrefix = "";

		/// <summary>Object over which the cargo must be dropped; "" = anywhere.</summary>
		[FieldSerialize( "target" )]
		string targetName = "";

		bool active;
		float activationTime;
		bool moveInProgress;
		HOCollected attached;
		Vec3 attachOffset;

		public float ActivationTime
		{
			set { activationTime = value; }
		}

		public bool MoveInProgress
		{
			set { moveInProgress = value; }
		}

		Vec3 HookPoint
		{
			get { return Position - new Vec3( 0, 0, hookLength ); }
		}

		public override Vec3 GetPosition()
		{
			return HookPoint;
		}

		/// <summary>Enters or leaves control mode; leaving is refused while cargo hangs on the hook.</summary>
		public bool Activate( bool on )
		{
			if( !on && attached != null )
				return false;
			active = on;
			return true;
		}

		/// <summary>One step in a direction; returns the node to highlight (the cargo on or under the hook), or null.</summary>
		public SceneNode Move( KranVertoletMove dir, float delta )
		{
			if( !active )
				return null;

			float step = speed * delta;
			if( dir == KranVertoletMove.LEFT || dir == KranVertoletMove.RIGHT )
			{
				Vec3 pos = Position;
				pos.X = MachineUtils.Clamp( pos.X + ( dir == KranVertoletMove.RIGHT ? step : -step ), xLimits );
				Position = pos;
			}
			else if( dir == KranVertoletMove.UP || dir == KranVertoletMove.DOWN )
				hookLength = MachineUtils.Clamp( hookLength + ( dir == KranVertoletMove.DOWN ? step : -step ), hookLimits );

			if( attached != null )
			{
				attached.Position = HookPoint - attachOffset;
				return attached.SceneNode;
			}
			HOCollected cargo = MachineUtils.FindObjectAt( HookPoint, cargoPrefix, this );
			return cargo != null ? cargo.SceneNode : null;
		}

		/// <summary>Hooks the cargo under the hook, or drops the hooked cargo over the target (the job is done).</summary>
		public bool TryAttach( bool attach )
		{
			if( attach )
			{
				if( attached != null )
					return false;
				attached = MachineUtils.FindObjectAt( HookPoint, cargoPrefix, this );
				if( attached == null )
					return false;
				attachOffset = HookPoint - attached.Position;
				return true;
			}

			if( attached == null )
				return false;
			if( targetName != "" )
			{
				MapObject target = Engine.EntitySystem.Entities.Instance.GetByName( targetName ) as MapObject;
				if( target == null || !MachineUtils.Contains( target.MapBounds, attached.Position, true ) )
					return false;
			}
			attached = null;
			GameMap map = GameMap.Instance;
			if( map != null )
				map.RaiseEvent( "Action:" + Name );
			return true;
		}
	}

	public class HOAimedMachineType : HOCollectedType
	{
	}

	/// <summary>A machine set by two values, each within its limits (the crane's trolley and hook, the catapult's aim).</summary>
	public class HOAimedMachine : HOCollected
	{
		[FieldSerialize( "horizontalLimits" )]
		protected Range horizontalLimits;

		[FieldSerialize( "verticalLimits" )]
		protected Range verticalLimits;

		[FieldSerialize( "horizontalValue" )]
		protected float horizontalValue;

		[FieldSerialize( "verticalValue" )]
		protected float verticalValue;

		public Range HorizontalLimits
		{
			get { return horizontalLimits; }
		}

		public Range VerticalLimits
		{
			get { return verticalLimits; }
		}

		public float HorizontalValue
		{
			get { return horizontalValue; }
		}

		public float VerticalValue
		{
			get { return verticalValue; }
		}

		public float GetHorizontalValue()
		{
			return horizontalValue;
		}

		public float GetVerticalValue()
		{
			return verticalValue;
		}

		/// <summary>Returns the value reached (clamped to the limits).</summary>
		public float SetHorizontalValue( float value )
		{
			horizontalValue = MachineUtils.Clamp( value, horizontalLimits );
			return horizontalValue;
		}

		/// <summary>Returns the value reached (clamped to the limits).</summary>
		public float SetVerticalValue( float value )
		{
			verticalValue = MachineUtils.Clamp( value, verticalLimits );
			return verticalValue;
		}
	}

	public class HOCraneType : HOAimedMachineType
	{
	}

	/// <summary>
	/// The magnet crane: a trolley (horizontal value) with a hook (vertical value, the depth below the
	/// crane) and a magnet that holds the object under the hook.
	/// </summary>
	public class HOCrane : HOAimedMachine
	{
		bool magneting;
		HOCollected magneted;
		Vec3 magnetOffset;

		public HOCrane()
		{
			horizontalLimits = new Range( -10, 10 );
			verticalLimits = new Range( 0, 10 );
		}

		public bool IsMagneting
		{
			get { return magneting; }
		}

		Vec3 HookPoint
		{
			get { return Position + new Vec3( horizontalValue, 0, -verticalValue ); }
		}

		public void SetHorizontalLimits( float min, float max )
		{
			horizontalLimits = new Range( min, max );
			horizontalValue = MachineUtils.Clamp( horizontalValue, horizontalLimits );
		}

		public void SetVerticalLimits( float min, float max )
		{
			verticalLimits = new Range( min, max );
			verticalValue = MachineUtils.Clamp( verticalValue, verticalLimits );
		}

		/// <summary>Switches the magnet on (it takes the object under the hook) or off (it drops it).</summary>
		public void ToggleMagnit( float power )
		{
			magneting = !magneting;
			if( magneting )
			{
				magneted = MachineUtils.FindObjectAt( HookPoint, "", this );
				if( magneted != null )
					magnetOffset = HookPoint - magneted.Position;
			}
			else if( magneted != null )
			{
				magneted = null;
				GameMap map = GameMap.Instance;
				if( map != null )
					map.RaiseEvent( "Action:" + Name );
			}
		}

		/// <summary>The held object follows the hook.</summary>
		public void Update( float delta )
		{
			if( magneted != null )
				magneted.Position = HookPoint - magnetOffset;
		}

		/// <summary>Lets go of the held object (the control window closes).</summary>
		public void ResetMagnetedBody()
		{
			magneted = null;
			magneting = false;
		}
	}

	public class HOKatapultaType : HOAimedMachineType
	{
	}

	/// <summary>The catapult: aimed by two angles; a shot hits when both are within the tolerance of the target aim.</summary>
	public class HOKatapulta : HOAimedMachine
	{
		[FieldSerialize( "targetHorizontal" )]
		float targetHorizontal;

		[FieldSerialize( "targetVertical" )]
		float targetVertical;

		[FieldSerialize( "tolerance" )]
		float tolerance = 1;

		public HOKatapulta()
		{
			horizontalLimits = new Range( -30, 30 );
			verticalLimits = new Range( -30, 20 );
		}

		/// <summary>Shoots: fires the level's "Action:&lt;name&gt;Hit" or "Action:&lt;name&gt;Miss" event.</summary>
		public void Fire()
		{
			bool hit = Math.Abs( horizontalValue - targetHorizontal ) <= tolerance && Math.Abs( verticalValue - targetVertical ) <= tolerance;
			Log.Info( "HOKatapulta: " + Name + ( hit ? " hit" : " missed" ) );
			GameMap map = GameMap.Instance;
			if( map != null )
				map.RaiseEvent( "Action:" + Name + ( hit ? "Hit" : "Miss" ) );
		}
	}
}
