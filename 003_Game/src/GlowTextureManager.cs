/*
 * Keeps an off-screen render target that redraws a registered set of map objects with the other
 * map objects hidden, so a glow effect can be composed over them. Objects enter and leave through
 * AddGlow and RemoveGlow, and each real change calls ActivateGlowRender. That call rebuilds the
 * target when the screen size changed, copies the default camera, enables the Glow compositor and
 * turns on automatic updates. The nested listener hides the other objects around each update and
 * moves the stage from Activated to Done. DeactivateGlowRender then stops updates and measures the
 * glowing objects' screen rectangle, while OnTick pulses GlowValue.
 */
using System;
using Engine;
using Engine.Renderer;
using Engine.MathEx;
using Engine.MapSystem;
using Engine.EntitySystem;
using Engine.Utils;
using GameEntities;
using System.Collections.Generic;

namespace Game
{
	class GlowTextureManager
	{
		/// <summary>
		/// Camera, viewport, texture, render target and listener are created together in
		/// CreateGlowTexture; they stay null if the device is lost or the engine singletons are
		/// missing.
		/// </summary>
		Camera glowCamera = null;
		Viewport glowViewport = null;
		Texture glowTexture = null;
		RenderTexture glowRenderTexture = null;
		GlowTargetListener listener = null;
		/// <summary>
		/// Screen-space bounds of the glowing objects, recomputed by CalculateTextCoords when a
		/// glow pass has finished.
		/// </summary>
		Rect rect = new Rect( 0, 0, 0, 0 );

		/// <summary>
		/// glowCoeff bounces between 0 and 1.5, rising while glowCoeffDirection is true; glowValue
		/// is its sine, peaking near 0.997.
		/// </summary>
		float glowCoeff = 0;
		float glowValue = 0;
		bool glowCoeffDirection = true;

		/// <summary>
		/// RegisterGlowObject stores 0 as each value; this class reads only the keys.
		/// </summary>
		Dictionary<MapGeneralObject, int> objectsToGlow = new Dictionary<MapGeneralObject, int>();

		/// <summary>
		/// Subscribes to map removal so objects leaving the map stop glowing, builds the target,
		/// then listens for device events.
		/// </summary>
		public GlowTextureManager()
		{
			if( Map.Instance != null )
				Map.Instance.RemoveObjectFromNodesEvent += new Map.ObjectToNodesDelegate( Instance_RemoveObjectFromNodesEvent );
			CreateGlowTexture();

			RenderSystem.Instance.RenderSystemEvent += new RenderSystem.RenderSystemEventDelegate( Instance_RenderSystemEvent );
		}

		/// <summary>
		/// After a device restore, ActivateGlowRender recreates the target if the viewport is
		/// missing or resized, then restarts the pass; DeviceLost needs no action here.
		/// </summary>
		void Instance_RenderSystemEvent( RenderSystemEvents name )
		{
			switch( name )
			{
			case RenderSystemEvents.DeviceLost:
				break;
			case RenderSystemEvents.DeviceRestored:
				ActivateGlowRender();
				break;
			}
		}

		void Instance_RemoveObjectFromNodesEvent( MapObject obj )
		{
			RemoveGlow( ( MapGeneralObject )obj );
		}

		/// <summary>
		/// Built on first access of Instance, which also runs the constructor's subscriptions and
		/// texture creation.
		/// </summary>
		static GlowTextureManager instance = null;
		public static GlowTextureManager Instance
		{
			get
			{
				if( instance == null )
				{
					instance = new GlowTextureManager();
				}
				return instance;
			}
		}

		/// <summary>
		/// Destroys the previous set first, so each call replaces it. On a lost device everything
		/// stays null, and the next ActivateGlowRender retries because glowViewport is null.
		/// </summary>
		public void CreateGlowTexture()
		{
			DestroyGlowTexture();

			if( RenderSystem.Instance != null && EngineApp.Instance != null && TextureManager.Instance != null )
			{
				if( RenderSystem.Instance.IsDeviceLost() )
					return;

				int size = EngineApp.Instance.VideoMode.X >= 1024 ? 1024 : 512;
				// The target matches the full video mode; a 1280x720 mode gives a 1280x720 render
				// target.
				int width = EngineApp.Instance.VideoMode.X;
				int height = EngineApp.Instance.VideoMode.Y;

				string name = TextureManager.Instance.GetUniqueName( "GlowTex" );
				glowTexture = TextureManager.Instance.Create(
					name,
					Texture.Type.Type2D,
					new Vec2i( width, height ),
					1,
					0,
					PixelFormat.A8R8G8B8,
					Texture.Usage.RenderTarget );
				glowRenderTexture = glowTexture.GetBuffer().GetRenderTarget();

				glowCamera = SceneManager.Instance.CreateCamera( "GlowCamera" );
				glowViewport = glowRenderTexture.AddViewport( glowCamera );
				glowViewport.SetClearEveryFrame( true );
				glowViewport.BackgroundColor = new ColorValue( 0, 0, 0, 0 );

				// Starts paused; ActivateGlowRender enables auto-update when there is something to
				// draw.
				glowRenderTexture.AutoUpdate = false;

				listener = new GlowTargetListener( this );
				glowRenderTexture.AddListener( listener );
			}
		}

		/// <summary>
		/// The compositor is removed before the viewport is disposed, and the listener is detached
		/// from the render target before it is disposed.
		/// </summary>
		public void DestroyGlowTexture()
		{
			if( glowViewport != null )
			{
				glowViewport.RemoveCompositor( "Glow" );
				glowViewport.Dispose();
				glowViewport = null;
			}
			if( listener != null && glowRenderTexture != null )
			{
				glowRenderTexture.RemoveListener( listener );
				listener.Dispose();
				listener = null;
			}
			if( glowCamera != null )
			{
				glowCamera.Dispose();
				glowCamera = null;
			}
			if( glowTexture != null )
			{
				glowTexture.Dispose();
				glowTexture = null;
			}
		}

		/// <summary>
		/// HOCollected objects with DisableGlow set are ignored. Rendering restarts only on a new
		/// registration, so adding a duplicate does nothing.
		/// </summary>
		public void AddGlow( MapGeneralObject obj )
		{
			if( obj != null )
			{
				HOCollected hc = obj as HOCollected;
				if( hc != null )
				{
					if( !hc.DisableGlow )
					{
						if( RegisterGlowObject( obj ) )
						{
							ActivateGlowRender();
						}
					}
				}
				else
				{
					if( RegisterGlowObject( obj ) )
					{
						ActivateGlowRender();
					}
				}
			}
		}
		/// <summary>
		/// Reaches the owning object through UserData. A UserData that is not a MapGeneralObject
		/// becomes null, and AddGlow ignores it.
		/// </summary>
		public void AddGlow( SceneNode node )
		{
			if( node != null && node.UserData != null )
			{
				MapGeneralObject obj = node.UserData as MapGeneralObject;
				AddGlow( obj );
			}
		}
		public void RemoveGlow( SceneNode node )
		{
			if( node != null && node.UserData != null )
			{
				MapGeneralObject obj = node.UserData as MapGeneralObject;
				RemoveGlow( obj );
			}
		}
		/// <summary>
		/// Glow is re-rendered only if the object was actually registered.
		/// </summary>
		public void RemoveGlow( MapGeneralObject obj )
		{
			if( obj != null && UnregisterGlowObject( obj ) )
			{
				ActivateGlowRender();
			}
		}
		/// <summary>
		/// Clears every object and re-renders only if the set was non-empty.
		/// </summary>
		public void RemoveGlow()
		{
			if( UnregisterGlowAll() )
			{
				ActivateGlowRender();
			}
		}

		public Camera Camera
		{
			get { return glowCamera; }
		}

		/// <summary>
		/// Returns the texture only after DeactivateGlowRender has seen a finished pass and set the
		/// stage back to Disabled; during Activated or Done it returns null.
		/// </summary>
		public Texture GlowTexture
		{
			get
			{
				// Also null when objects are registered but the texture was never created, since
				// listener is then null.
				if( HasObjectsToGlow && listener != null && listener.GlowRenderStage == GlowRenderStage.GlowRenderDisabled )
					return glowTexture;
				return null;
			}
		}

		public Dictionary<MapGeneralObject, int> ObjectsToGlow
		{
			get { return objectsToGlow; }
		}

		public void ActivateGlowRender()
		{
			// Recreation happens when there is no viewport or its pixel size differs from the
			// default viewport, for example after switching from 1024x768 to 1280x720.
			bool recreateNeeded = ( glowViewport == null ) || ( RendererWorld.Instance != null && RendererWorld.Instance.DefaultViewport != null && glowViewport.DimensionsInPixels.Size != RendererWorld.Instance.DefaultViewport.DimensionsInPixels.Size );
			if( recreateNeeded )
			{
				CreateGlowTexture();
			}
			if( listener != null )
			{
				// Projection and pose are copied from the default camera so the glow pass lines up
				// with the main view.
				if( glowCamera != null )
				{
					glowCamera.NearClipDistance = RendererWorld.Instance.DefaultCamera.NearClipDistance;
					glowCamera.FarClipDistance = RendererWorld.Instance.DefaultCamera.FarClipDistance;
					glowCamera.AspectRatio = RendererWorld.Instance.DefaultCamera.AspectRatio;
					glowCamera.Fov = RendererWorld.Instance.DefaultCamera.Fov;
					glowCamera.Position = RendererWorld.Instance.DefaultCamera.Position;
					glowCamera.FixedUp = RendererWorld.Instance.DefaultCamera.FixedUp;
					glowCamera.Direction = RendererWorld.Instance.DefaultCamera.Direction;
				}
				if( glowViewport != null )
				{
					// The Glow compositor is attached only when shader model 2 is reported;
					// otherwise the target still updates without it.
					if( RenderSystem.Instance.HasShaderModel2() )
					{
						CompositorInstance inst = glowViewport.GetCompositorInstance( "Glow" );
						if( inst == null )
							inst = glowViewport.AddCompositor( "Glow" );
						if( inst != null && !inst.Enabled )
							inst.Enabled = true;

					}
				}
				// Marks the pass as pending; the listener switches it to Done after the next
				// viewport update, which DeactivateGlowRender waits for.
				listener.GlowRenderStage = GlowRenderStage.GlowRenderActivated;

				if( glowRenderTexture != null )
				{
					glowRenderTexture.AutoUpdate = true;
				}
			}
		}

		/// <summary>
		/// Does nothing until a pass has completed (stage Done); an earlier call leaves glow
		/// rendering on.
		/// </summary>
		public void DeactivateGlowRender()
		{
			if( listener != null )
			{
				if( listener.GlowRenderStage == GlowRenderStage.GlowRenderDone )
				{
					if( glowRenderTexture != null )
					{
						glowRenderTexture.AutoUpdate = false;
					}

					if( glowViewport != null )
					{
						CompositorInstance inst = glowViewport.GetCompositorInstance( "Glow" );
						if( inst != null )
						{
							inst.Enabled = false;
						}
					}
					if( glowTexture != null )
					{
						// Bounds are measured with the default camera at this moment. The pulse
						// restarts at its peak heading down, and OnTick(0) sets glowValue to
						// sin(1.5) ≈ 0.997 without advancing it, provided objects are registered.
						CalculateTextCoords();
						glowCoeff = 1.5f;
						glowCoeffDirection = false;
						OnTick( 0 );
					}

					// Back at Disabled, GlowTexture now hands out the texture.
					listener.GlowRenderStage = GlowRenderStage.GlowRenderDisabled;
				}
			}
		}

		/// <summary>
		/// Returns true only for a new key, and HOCollected objects stop animating while they glow.
		/// Dictionary.ContainsKey throws on a null key, which AddGlow screens out.
		/// </summary>
		public bool RegisterGlowObject( MapGeneralObject obj )
		{
			if( !objectsToGlow.ContainsKey( obj ) )
			{
				objectsToGlow[ obj ] = 0;
				MapObject hObj = obj as MapObject;
				if( hObj != null )
				{
					HOCollected hoObj = hObj as HOCollected;
					if( hoObj != null )
					{
						hoObj.EnableAnimation( false );
					}
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// Undoes registration and lets HOCollected objects animate again; returns false if the
		/// object was not registered.
		/// </summary>
		public bool UnregisterGlowObject( MapGeneralObject obj )
		{
			if( objectsToGlow.ContainsKey( obj ) )
			{
				objectsToGlow.Remove( obj );
				MapObject hObj = obj as MapObject;
				if( hObj != null )
				{
					HOCollected hoObj = hObj as HOCollected;
					if( hoObj != null )
					{
						hoObj.EnableAnimation( true );
					}
				}
				return true;
			}
			return false;
		}
		public bool UnregisterGlowAll()
		{
			// Captured before clearing so callers can skip re-rendering an already empty set.
			bool retval = HasObjectsToGlow;
			foreach( MapGeneralObject obj in objectsToGlow.Keys )
			{
				if( obj != null )
				{
					HOCollected hoObj = obj as HOCollected;
					if( hoObj != null )
					{
						hoObj.EnableAnimation( true );
					}
				}
			}

			objectsToGlow.Clear();
			return retval;
		}
		public bool HasObjectsToGlow
		{
			get { return objectsToGlow.Count > 0; }
		}


		public Rect Rect
		{
			get { return rect; }
		}
		/// <summary>
		/// Projects the eight corners of each attached object's box, rotated and offset by its
		/// global transform, plus the object's map bounds through the default camera. The result is
		/// merged into one screen rectangle, and corners that fail to project are skipped.
		/// </summary>
		protected void CalculateTextCoords()
		{
			rect = new Rect( 0, 0, 0, 0 );
			if( objectsToGlow != null && objectsToGlow.Count > 0 )
			{
				// Starts inverted, with the minimum at float.MaxValue, so the first projected
				// point sets both ends; if no corner projects, the rectangle stays inverted.
				rect.Maximum = new Vec2( float.MinValue, float.MinValue );
				rect.Minimum = new Vec2( float.MaxValue, float.MaxValue );

				Vec2 pos;
				Vec3[] boundVertices = new Vec3[ 8 ];

				foreach( MapGeneralObject obj in objectsToGlow.Keys )
				{
					MapObject mobj = obj as MapObject;
					if( mobj != null )
					{
						foreach( MapObjectAttachedObject attachObj in mobj.AttachedObjects )
						{
							Box worldBounds = attachObj.GetBox();

							Vec3 globalPos;
							Quat globalRot;
							Vec3 globalScale;
							attachObj.GetGlobalTransform( out globalPos, out globalRot, out globalScale );

							attachObj.GetBox().ToPoints( ref boundVertices );
							for( int n = 0; n < boundVertices.Length; n++ )
							{
								boundVertices[ n ] = globalRot * boundVertices[ n ];
								boundVertices[ n ] += globalPos;
								if( RendererWorld.Instance.DefaultCamera.ProjectToScreenCoordinates( boundVertices[ n ], out pos ) )
								{
									if( rect.Maximum.X < pos.X )
										rect.Maximum = new Vec2( pos.X, rect.Maximum.Y );
									if( rect.Maximum.Y < pos.Y )
										rect.Maximum = new Vec2( rect.Maximum.X, pos.Y );
									if( rect.Minimum.X > pos.X )
										rect.Minimum = new Vec2( pos.X, rect.Minimum.Y );
									if( rect.Minimum.Y > pos.Y )
										rect.Minimum = new Vec2( rect.Minimum.X, pos.Y );
								}
							}
						}
						// MapBounds corners are projected as given, without applying a transform.
						mobj.MapBounds.ToPoints( ref boundVertices );
						for( int n = 0; n < boundVertices.Length; n++ )
						{
							if( RendererWorld.Instance.DefaultCamera.ProjectToScreenCoordinates( boundVertices[ n ], out pos ) )
							{
								if( rect.Maximum.X < pos.X )
									rect.Maximum = new Vec2( pos.X, rect.Maximum.Y );
								if( rect.Maximum.Y < pos.Y )
									rect.Maximum = new Vec2( rect.Maximum.X, pos.Y );
								if( rect.Minimum.X > pos.X )
									rect.Minimum = new Vec2( pos.X, rect.Minimum.Y );
								if( rect.Minimum.Y > pos.Y )
									rect.Minimum = new Vec2( rect.Minimum.X, pos.Y );
							}
						}
					}
				}
			}

		}

		/// <summary>
		/// Speed is scaled by 1.5, so one full rise from 0 to 1.5 takes one second of delta (delta
		/// 0.1 adds 0.15). The value clamps and reverses at either end, and nothing changes while
		/// no object is registered.
		/// </summary>
		public void OnTick( float delta )
		{
			if( objectsToGlow.Count > 0 )
			{
				delta *= 1.5f;
				if( glowCoeffDirection )
				{
					glowCoeff += delta;
					if( glowCoeff > 1.5f )
					{
						glowCoeff = 1.5f;
						glowCoeffDirection = false;
					}
				}
				else
				{
					glowCoeff -= delta;
					if( glowCoeff < 0f )
					{
						glowCoeff = 0f;
						glowCoeffDirection = true;
					}
				}

				// Over 0..1.5 the sine rises steadily from 0 to about 0.997, giving a smooth fade
				// in and out.
				glowValue = ( float )Math.Sin( glowCoeff );
			}
		}

		public float GlowValue
		{
			get { return glowValue; }
		}

		/// <summary>
		/// Before each target update it turns off scene effects and hides every visible map object
		/// and water plane outside the glow set. After the viewport update it restores them and
		/// advances the stage.
		/// </summary>
		internal class GlowTargetListener : RenderTargetListener
		{
			internal GlowRenderStage GlowRenderStage
			{
				get { return renderStage; }
				set { renderStage = value; }
			}

			/// <summary>
			/// hidedMapObjects records exactly what this listener hid, so only those objects are
			/// made visible again.
			/// </summary>
			bool oldDrawEffectState = false;
			GlowRenderStage renderStage = GlowRenderStage.GlowRenderDisabled;
			List<MapGeneralObject> hidedMapObjects = new List<MapGeneralObject>();
			GlowTextureManager manager = null;

			internal GlowTargetListener( GlowTextureManager manager )
			{
				this.manager = manager;
			}

			protected override void OnPreRenderTargetUpdate( RenderTargetEvent evt )
			{
				base.OnPreRenderTargetUpdate( evt );
				if( manager == null )
					return;

				// The effects flag is saved before it is cleared, so the post-update handler can
				// restore it even when the glow set is empty.
				oldDrawEffectState = SceneManager.Instance.DrawEffects;
				SceneManager.Instance.DrawEffects = false;

				if( manager.ObjectsToGlow.Count > 0 )
				{
					hidedMapObjects.Clear();

					if( Map.Instance.Children != null )
					{
						foreach( Entity child in Map.Instance.Children )
						{
							MapGeneralObject obj = child as MapGeneralObject;
							if( obj != null && !manager.ObjectsToGlow.ContainsKey( obj ) )
							{
								MapObject mapObj = child as MapObject;
								WaterPlane wp = child as WaterPlane;
								// Water planes are tested first and toggled through SetVisibility;
								// other map objects use Visible.
								if( wp != null && wp.Visible )
								{
									wp.SetVisibility( false );
									hidedMapObjects.Add( obj );
								}
								else if( mapObj != null && mapObj.Visible )
								{
									mapObj.Visible = false;
									hidedMapObjects.Add( obj );
								}
							}
						}
					}
				}
			}
			protected override void OnPostViewportUpdate( RenderTargetViewportEvent evt )
			{
				base.OnPostViewportUpdate( evt );
				if( manager == null )
					return;

				SceneManager.Instance.DrawEffects = oldDrawEffectState;

				foreach( MapGeneralObject obj in hidedMapObjects )
				{
					WaterPlane wp = obj as WaterPlane;
					MapObject mhObj = obj as MapObject;
					if( wp != null )
					{
						wp.SetVisibility( true );
					}
					else if( mhObj != null )
					{
						mhObj.Visible = true;
					}
				}
				hidedMapObjects.Clear();

				// Only Activated moves to Done; any other stage is left as it is.
				if( renderStage == GlowRenderStage.GlowRenderActivated )
				{
					renderStage = GlowRenderStage.GlowRenderDone;
				}
			}
		}

		/// <summary>
		/// Cycle: Disabled, then Activated (ActivateGlowRender), then Done (after a viewport
		/// update), then Disabled again (DeactivateGlowRender).
		/// </summary>
		internal enum GlowRenderStage
		{
			GlowRenderDisabled,
			GlowRenderActivated,
			GlowRenderDone,
		}
	}
}
