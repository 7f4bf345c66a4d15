// Stand-in for the absent engine's map curves (Engine.MapSystem): a curve is a map object whose child
// entities of type MapCurvePoint are its points (each with a time); the curve is linear between points.
//     MapCurve
//     {
//     	name = Camera1
//     	MapCurvePoint { time = 0  position = 0 0 5 }
//     	MapCurvePoint { time = 1  position = 10 0 5 }
//     }
using System.Collections.Generic;
using System.Linq;
using Engine.EntitySystem;
using Engine.MathEx;

namespace Engine.MapSystem
{
	public class MapCurvePointType : MapObjectType
	{
	}

	public class MapCurvePoint : MapObject
	{
		[FieldSerialize( "time" )]
		float time;

		public float Time
		{
			get { return time; }
			set { time = value; }
		}

		public MapCurve Owner
		{
			get { return Parent as MapCurve; }
		}

		internal override bool IsPickable
		{
			get { return false; }
		}
	}

	public class MapCurveType : MapObjectType
	{
	}

	public class MapCurve : MapObject
	{
		/// <summary>The point children, ordered by time.</summary>
		public IList<MapCurvePoint> Points
		{
			get { return Children.OfType<MapCurvePoint>().OrderBy( p => p.Time ).ToList(); }
		}

		internal override bool IsPickable
		{
			get { return false; }
		}

		/// <summary>From the first point's time to the last's (0 0 without points).</summary>
		public Range GetCurveTimeRange()
		{
			IList<MapCurvePoint> points = Points;
			if( points.Count == 0 )
				return new Range( 0, 0 );
			return new Range( points[ 0 ].Time, points[ points.Count - 1 ].Time );
		}

		// The two points around the time and the blend factor between them.
		bool GetSegment( float time, out MapCurvePoint a, out MapCurvePoint b, out float t )
		{
			IList<MapCurvePoint> points = Points;
			a = b = null;
			t = 0;
			if( points.Count == 0 )
				return false;
			a = b = points[ 0 ];
			for( int n = 0; n < points.Count; n++ )
			{
				b = points[ n ];
				if( b.Time >= time )
					break;
				a = b;
			}
			if( b.Time > a.Time )
				t = Clamp01( ( time - a.Time ) / ( b.Time - a.Time ) );
			return true;
		}

		static float Clamp01( float value )
		{
			return value < 0 ? 0 : ( value > 1 ? 1 : value );
		}

		/// <summary>Position on the curve at a time (clamped to the ends); the curve's position without points.</summary>
		public Vec3 CalculateCurvePointByTime( float time )
		{
			MapCurvePoint a, b;
			float t;
			if( !GetSegment( time, out a, out b, out t ) )
				return Position;
			return a.Position + ( b.Position - a.Position ) * t;
		}

		/// <summary>Rotation on the curve at a time (spherical blend of the points' rotations).</summary>
		public Quat CalculateCurveRotationByTime( float time )
		{
			MapCurvePoint a, b;
			float t;
			if( !GetSegment( time, out a, out b, out t ) )
				return Rotation;
			return Quat.Slerp( a.Rotation, b.Rotation, t );
		}
	}
}
