// GameEntities: a camera rail. The player's camera (and a cut-scene shot) moves along the curve; its
// points are the stations where the camera buttons stop. The camera looks along each point's rotation
// (X axis forward, Z axis up). Map example:
//     MapCameraCurve
//     {
//     	name = Camera1
//     	fov = 50
//     	MapCurvePoint { time = 0  position = 0 -10 5 }
//     	MapCurvePoint { time = 1  position = 10 -10 5 }
//     }
using System;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;

namespace GameEntities
{
	public class MapCameraCurveType : MapCurveType
	{
	}

	public class MapCameraCurve : MapCurve
	{
		/// <summary>Field of view along the curve; 0 = the map's.</summary>
		[FieldSerialize( "fov" )]
		float fov;

		/// <summary>Camera pose and field of view at a curve time (clamped to the curve's ends).</summary>
		public void CalculateCameraPositionByTime( float time, out Vec3 position, out Vec3 forward, out Vec3 up, out Degree cameraFov )
		{
			position = CalculateCurvePointByTime( time );
			Quat rotation = CalculateCurveRotationByTime( time );
			forward = rotation * Vec3.XAxis;
			up = rotation * Vec3.ZAxis;
			if( fov > 0 )
				cameraFov = new Degree( fov );
			else
				cameraFov = Map.Instance != null ? Map.Instance.Fov : new Degree( 60 );
		}
	}
}
