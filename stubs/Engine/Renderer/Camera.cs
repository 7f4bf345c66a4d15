// Stand-in for the absent engine's Engine.Renderer camera and render world (headless): a perspective
// camera with real math for screen rays and projection (screen 0..1, Y down; world Z up).
using System;
using Engine.MathEx;

namespace Engine.Renderer
{
	public enum ProjectionTypes
	{
		Perspective,
		Orthographic,
	}

	public enum PolygonMode
	{
		Points,
		Wireframe,
		Solid,
	}

	/// <summary>A frustum: pose, vertical field of view, aspect ratio (width / height), clip distances.</summary>
	public class RenderFrustum
	{
		Vec3 position = Vec3.Zero;
		Vec3 direction = Vec3.XAxis;
		Vec3 fixedUp = Vec3.ZAxis;
		Degree fov = new Degree( 60 );
		float aspectRatio = 4.0f / 3.0f;
		float nearClipDistance = 0.1f;
		float farClipDistance = 1000;

		public Vec3 Position
		{
			get { return position; }
			set { position = value; }
		}

		public Vec3 Direction
		{
			get { return direction; }
			set { direction = value; }
		}

		public Vec3 FixedUp
		{
			get { return fixedUp; }
			set { fixedUp = value; }
		}

		public Degree Fov
		{
			get { return fov; }
			set { fov = value; }
		}

		public float AspectRatio
		{
			get { return aspectRatio; }
			set { aspectRatio = value; }
		}

		public float NearClipDistance
		{
			get { return nearClipDistance; }
			set { nearClipDistance = value; }
		}

		public float FarClipDistance
		{
			get { return farClipDistance; }
			set { farClipDistance = value; }
		}

		// Orthonormal basis: forward, right, up (right = forward x up, so X forward + Z up gives right -Y).
		void GetBasis( out Vec3 forward, out Vec3 right, out Vec3 up )
		{
			forward = direction.GetNormalize();
			right = Vec3.Cross( forward, fixedUp ).GetNormalize();
			up = Vec3.Cross( right, forward );
		}

		void GetHalfTangents( out float tanX, out float tanY )
		{
			tanY = (float)Math.Tan( MathFunctions.DegToRad( (float)fov ) * 0.5f );
			tanX = tanY * aspectRatio;
		}

		/// <summary>
		/// The ray from the camera through a screen point (0..1, Y down). Its direction is as long as
		/// the far clip distance.
		/// </summary>
		public Ray GetCameraToViewportRay( Vec2 screenPosition )
		{
			Vec3 forward, right, up;
			GetBasis( out forward, out right, out up );
			float tanX, tanY;
			GetHalfTangents( out tanX, out tanY );
			float x = ( screenPosition.X * 2 - 1 ) * tanX;
			float y = ( 1 - screenPosition.Y * 2 ) * tanY;
			Vec3 dir = ( forward + right * x + up * y ).GetNormalize();
			return new Ray( position, dir * farClipDistance );
		}

		/// <summary>
		/// Projects a world point to the screen (0..1, Y down). False when the point is not in front
		/// of the camera.
		/// </summary>
		public bool ProjectToScreenCoordinates( Vec3 worldPosition, out Vec2 screenPosition )
		{
			Vec3 forward, right, up;
			GetBasis( out forward, out right, out up );
			float tanX, tanY;
			GetHalfTangents( out tanX, out tanY );
			Vec3 v = worldPosition - position;
			float z = Vec3.Dot( v, forward );
			if( z <= 0 )
			{
				screenPosition = new Vec2( 0, 0 );
				return false;
			}
			float x = Vec3.Dot( v, right ) / z / tanX;
			float y = Vec3.Dot( v, up ) / z / tanY;
			screenPosition = new Vec2( ( x + 1 ) * 0.5f, ( 1 - y ) * 0.5f );
			return true;
		}
	}

	/// <summary>Debug drawing of a camera; draws nothing.</summary>
	public class DebugGeometry
	{
		ColorValue color = new ColorValue( 1, 1, 1 );

		public ColorValue Color
		{
			get { return color; }
			set { color = value; }
		}

		public void AddBounds( Bounds bounds )
		{
		}

		public void AddLine( Vec3 start, Vec3 end )
		{
		}
	}

	public class Camera : RenderFrustum, IDisposable
	{
		string name;
		DebugGeometry debugGeometry = new DebugGeometry();

		internal Camera( string name )
		{
			this.name = name;
			ProjectionType = ProjectionTypes.Perspective;
			PolygonMode = PolygonMode.Solid;
			Visible = true;
		}

		public string Name
		{
			get { return name; }
		}

		public ProjectionTypes ProjectionType { get; set; }
		public PolygonMode PolygonMode { get; set; }
		public bool Visible { get; set; }

		public DebugGeometry DebugGeometry
		{
			get { return debugGeometry; }
		}

		public void Dispose()
		{
		}
	}

	/// <summary>The default camera and viewport of the screen.</summary>
	public class RendererWorld
	{
		static RendererWorld instance = new RendererWorld();
		Camera defaultCamera = new Camera( "Default" );
		Viewport defaultViewport;

		RendererWorld()
		{
			defaultViewport = new Viewport( defaultCamera, new Recti( 0, 0, 1024, 768 ) );
		}

		public static RendererWorld Instance
		{
			get { return instance; }
		}

		public Camera DefaultCamera
		{
			get { return defaultCamera; }
		}

		public Viewport DefaultViewport
		{
			get { return defaultViewport; }
		}
	}
}
