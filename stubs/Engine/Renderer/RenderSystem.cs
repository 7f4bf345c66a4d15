// Stand-in for the absent engine's Engine.Renderer render system and render targets (headless): the
// device is present, never lost and has shader model 2; its maker is the environment variable GAME_GPU
// (GeForce, Radeon, or another maker when unset or anything else). Render targets draw nothing: each frame
// one with AutoUpdate on calls its listeners as a render of its viewports would.
using System;
using System.Collections.Generic;
using Engine.MathEx;

namespace Engine.Renderer
{
	public enum RenderSystemEvents
	{
		DeviceLost,
		DeviceRestored,
	}

	public class RenderSystem
	{
		public delegate void RenderSystemEventDelegate( RenderSystemEvents name );

		static RenderSystem instance = new RenderSystem();

		public static RenderSystem Instance
		{
			get { return instance; }
		}

		// Never raised: the stand-in device is never lost.
#pragma warning disable 67
		public event RenderSystemEventDelegate RenderSystemEvent;
#pragma warning restore 67

		public bool IsDeviceLost()
		{
			return false;
		}

		public bool HasShaderModel2()
		{
			return true;
		}

		public bool GPUIsGeForce()
		{
			return IsMaker( "GeForce" );
		}

		public bool GPUIsRadeon()
		{
			return IsMaker( "Radeon" );
		}

		static bool IsMaker( string name )
		{
			return string.Equals( Environment.GetEnvironmentVariable( "GAME_GPU" ), name, StringComparison.OrdinalIgnoreCase );
		}
	}

	public class RenderTargetEvent
	{
	}

	public class RenderTargetViewportEvent
	{
	}

	/// <summary>Listener of render target updates.</summary>
	public class RenderTargetListener : IDisposable
	{
		internal void Update( int viewports )
		{
			OnPreRenderTargetUpdate( new RenderTargetEvent() );
			for( int n = 0; n < viewports; n++ )
				OnPostViewportUpdate( new RenderTargetViewportEvent() );
		}

		protected virtual void OnPreRenderTargetUpdate( RenderTargetEvent evt )
		{
		}

		protected virtual void OnPostViewportUpdate( RenderTargetViewportEvent evt )
		{
		}

		public void Dispose()
		{
		}
	}

	public class RenderTexture
	{
		List<Viewport> viewports = new List<Viewport>();
		List<RenderTargetListener> listeners = new List<RenderTargetListener>();

		internal RenderTexture()
		{
			AutoUpdate = true;
		}

		public bool AutoUpdate { get; set; }

		public Viewport AddViewport( Camera camera )
		{
			Viewport viewport = new Viewport( camera, new Recti( 0, 0, 0, 0 ) );
			viewports.Add( viewport );
			return viewport;
		}

		public void AddListener( RenderTargetListener listener )
		{
			listeners.Add( listener );
		}

		public void RemoveListener( RenderTargetListener listener )
		{
			listeners.Remove( listener );
		}

		/// <summary>A frame's render while AutoUpdate is on: nothing is drawn, the listeners are called.</summary>
		internal void Update()
		{
			if( AutoUpdate )
				foreach( RenderTargetListener listener in listeners.ToArray() )
					listener.Update( viewports.Count );
		}
	}

	public class CompositorInstance
	{
		string name;

		internal CompositorInstance( string name )
		{
			this.name = name;
		}

		public string Name
		{
			get { return name; }
		}

		public bool Enabled { get; set; }
	}

	public class Viewport : IDisposable
	{
		Camera camera;
		Recti dimensionsInPixels;
		List<CompositorInstance> compositors = new List<CompositorInstance>();

		internal Viewport( Camera camera, Recti dimensionsInPixels )
		{
			this.camera = camera;
			this.dimensionsInPixels = dimensionsInPixels;
		}

		public Camera Camera
		{
			get { return camera; }
		}

		public Recti DimensionsInPixels
		{
			get { return dimensionsInPixels; }
		}

		public ColorValue BackgroundColor { get; set; }

		public void SetClearEveryFrame( bool clear )
		{
		}

		public CompositorInstance AddCompositor( string name )
		{
			CompositorInstance instance = GetCompositorInstance( name );
			if( instance == null )
			{
				instance = new CompositorInstance( name );
				compositors.Add( instance );
			}
			return instance;
		}

		public CompositorInstance GetCompositorInstance( string name )
		{
			return compositors.Find( delegate( CompositorInstance c ) { return c.Name == name; } );
		}

		public void RemoveCompositor( string name )
		{
			compositors.RemoveAll( delegate( CompositorInstance c ) { return c.Name == name; } );
		}

		public void Dispose()
		{
		}
	}
}
