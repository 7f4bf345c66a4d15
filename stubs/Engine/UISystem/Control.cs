// Stand-in for the absent engine's Engine.UISystem (headless): the base control of the UI tree.
//
// Geometry: a control's screen rectangle is its parent's rectangle plus the converted Position, with the
// converted Size; the root ControlManager is the full screen (0,0)-(1,1) and a new control fills its parent
// (Position 0 0, Size 1 1, ScaleType.Scale). Units per ScaleType (the game's drag code writes screen
// fractions under several names, so those all mean screen fractions here):
//   Scale                    fraction of the parent's size
//   Percents                 percent of the parent's size (value / 100)
//   Relative                 fraction of the screen, and a Relative Position is taken from the screen, not
//                            from the parent (the game puts a dragged item at the pointer with it)
//   Screen, ViewPort,
//   Pixel, Pixels,
//   InPixelCenter            fraction of the screen (InPixelCenter is treated like Pixel)
//   Texture                  pixels of the parent's BackTexture.SourceSize spread over the parent; without a
//                            parent texture, pixels of EngineApp.VideoMode (1024x768 without an app)
// HorizontalAlign/VerticalAlign Center (or Right/Bottom) move the origin to the parent's (for Relative, the
// screen's) centre (or far edge) and the control's own centre (or far edge) onto it.
//
// Lifecycle: OnCreate once before the first attach; attach is synchronous inside Controls.Add when the parent
// is attached (flag set, OnAttach, then the children, then the parent's OnControlAttach); SetShouldDetach only
// marks, the ControlManager detaches at the end of its tick (children first, OnDetach with Parent still set,
// then the parent's OnControlDetach). The ControlManager drives ticks, rendering and mouse dispatch over the
// whole tree; the base key handlers route keys to the visible children, topmost first.
using System;
using System.Collections.Generic;
using Engine.MathEx;
using Engine.Renderer;

namespace Engine.UISystem
{
	public class Control
	{
		public enum ScaleType
		{
			Scale,
			Relative,
			Percents,
			Screen,
			ViewPort,
			Pixel,
			Pixels,
			InPixelCenter,
			Texture,
		}

		public struct ScaleValue
		{
			ScaleType type;
			Vec2 value;

			public ScaleValue( ScaleType type, Vec2 value )
			{
				this.type = type;
				this.value = value;
			}

			public ScaleType Type
			{
				get { return type; }
				set { type = value; }
			}

			public Vec2 Value
			{
				get { return value; }
				set { this.value = value; }
			}

			public override string ToString()
			{
				return string.Format( "{0} {1}", type, value );
			}
		}

		public delegate void MouseButtonDelegate( Control sender, EMouseButtons button );
		/// <summary>Used by MouseMove, MouseEnter and MouseLeave.</summary>
		public delegate void MouseMoveDelegate( Control sender );

		public event MouseButtonDelegate MouseDown;
		public event MouseButtonDelegate MouseUp;
		public event MouseMoveDelegate MouseMove;
		public event MouseMoveDelegate MouseEnter;
		public event MouseMoveDelegate MouseLeave;

		ControlCollection controls;
		Control parent;
		string name = "";
		string text = "";
		ScaleValue position = new ScaleValue( ScaleType.Scale, new Vec2( 0, 0 ) );
		ScaleValue size = new ScaleValue( ScaleType.Scale, new Vec2( 1, 1 ) );
		HorizontalAlign horizontalAlign = HorizontalAlign.Left;
		VerticalAlign verticalAlign = VerticalAlign.Top;
		bool visible = true;
		bool enable = true;
		bool topMost;
		bool mouseCover;
		ColorValue colorMultiplier = new ColorValue( 1, 1, 1, 1 );
		ColorValue backColor = new ColorValue( 0, 0, 0, 0 );
		Texture backTexture;
		Rect backTextureCoord = new Rect( 0, 0, 1, 1 );
		object userData;
		float time;

		bool created;
		bool attached;
		bool shouldDetach;

		public Control()
		{
			controls = new ControlCollection( this );
		}

		//properties

		public ControlCollection Controls
		{
			get { return controls; }
		}

		public Control Parent
		{
			get { return parent; }
		}

		public string Name
		{
			get { return name; }
			set { name = value ?? ""; }
		}

		public virtual string Text
		{
			get { return text; }
			set { text = value ?? ""; }
		}

		public ScaleValue Position
		{
			get { return position; }
			set { position = value; }
		}

		public ScaleValue Size
		{
			get { return size; }
			set { size = value; }
		}

		public HorizontalAlign HorizontalAlign
		{
			get { return horizontalAlign; }
			set { horizontalAlign = value; }
		}

		public VerticalAlign VerticalAlign
		{
			get { return verticalAlign; }
			set { verticalAlign = value; }
		}

		/// <summary>An invisible control and its children are neither hit-tested nor drawn, but still ticked.</summary>
		public bool Visible
		{
			get { return visible; }
			set { visible = value; }
		}

		public bool Enable
		{
			get { return enable; }
			set { enable = value; }
		}

		/// <summary>Drawn and hit-tested above the siblings that are not TopMost.</summary>
		public bool TopMost
		{
			get { return topMost; }
			set { topMost = value; }
		}

		/// <summary>Consumes mouse presses inside its rectangle, so nothing beneath receives them.</summary>
		public bool MouseCover
		{
			get { return mouseCover; }
			set { mouseCover = value; }
		}

		public ColorValue ColorMultiplier
		{
			get { return colorMultiplier; }
			set { colorMultiplier = value; }
		}

		public ColorValue BackColor
		{
			get { return backColor; }
			set { backColor = value; }
		}

		public Texture BackTexture
		{
			get { return backTexture; }
			set { backTexture = value; }
		}

		public Rect BackTextureCoord
		{
			get { return backTextureCoord; }
			set { backTextureCoord = value; }
		}

		public object UserData
		{
			get { return userData; }
			set { userData = value; }
		}

		/// <summary>Seconds of ticks since the control was attached or since ResetTime.</summary>
		public float Time
		{
			get { return time; }
		}

		public void ResetTime()
		{
			time = 0;
		}

		/// <summary>
		/// The pointer in this control's normalised coordinates, (mouse - rect.Min) / rect.Size. In the app's
		/// relative mouse mode it is the app's MousePosition (the movement of the frame), as for the full screen.
		/// </summary>
		public Vec2 MousePosition
		{
			get
			{
				if( EngineApp.Instance != null && EngineApp.Instance.MouseRelativeMode )
					return EngineApp.Instance.MousePosition;
				return ScreenToLocal( ScreenMousePosition );
			}
		}

		/// <summary>The pointer in screen coordinates, as the ControlManager of this tree (or the app's) last got it.</summary>
		internal Vec2 ScreenMousePosition
		{
			get
			{
				Control root = this;
				while( root.parent != null )
					root = root.parent;
				ControlManager manager = root as ControlManager;
				if( manager == null && EngineApp.Instance != null )
					manager = EngineApp.Instance.ControlManager;
				return manager != null ? manager.PointerPosition : new Vec2( 0, 0 );
			}
		}

		internal bool IsAttached
		{
			get { return attached; }
		}

		//geometry

		public Rect GetScreenRectangle()
		{
			if( parent == null )
				return GetRectangleInParent( new Rect( 0, 0, 1, 1 ) );
			return GetRectangleInParent( parent.GetScreenRectangle() );
		}

		public Vec2 GetScreenPosition()
		{
			return GetScreenRectangle().Minimum;
		}

		public Vec2 GetScreenSize()
		{
			return GetScreenRectangle().GetSize();
		}

		public Vec2 ScreenToLocal( Vec2 screenPosition )
		{
			Rect rect = GetScreenRectangle();
			Vec2 rectSize = rect.GetSize();
			Vec2 offset = screenPosition - rect.Minimum;
			return new Vec2( rectSize.X != 0 ? offset.X / rectSize.X : 0, rectSize.Y != 0 ? offset.Y / rectSize.Y : 0 );
		}

		public Vec2 LocalToScreen( Vec2 localPosition )
		{
			Rect rect = GetScreenRectangle();
			Vec2 rectSize = rect.GetSize();
			return rect.Minimum + new Vec2( localPosition.X * rectSize.X, localPosition.Y * rectSize.Y );
		}

		/// <summary>A value measured inside this control (as for a child of it), in this control's local units.</summary>
		public Vec2 GetLocalOffsetByValue( ScaleValue value )
		{
			Rect rect = GetScreenRectangle();
			Vec2 rectSize = rect.GetSize();
			Vec2 offset = ConvertToScreen( value, rectSize, backTexture );
			return new Vec2( rectSize.X != 0 ? offset.X / rectSize.X : 0, rectSize.Y != 0 ? offset.Y / rectSize.Y : 0 );
		}

		public ColorValue GetTotalColorMultiplier()
		{
			ColorValue result = colorMultiplier;
			for( Control c = parent; c != null; c = c.parent )
				result = result * c.colorMultiplier;
			return result;
		}

		/// <summary>Clipping only affects drawing: inert headless.</summary>
		public void SetScreenClipRectangle( Rect rectangle )
		{
		}

		public void EnableCustomShaderMode( bool enable, string fileName, object additionalTextures,
			List<GuiRenderer.CustomShaderModeParameter> parameters )
		{
		}

		public void DisableCustomShaderMode()
		{
		}

		Rect GetRectangleInParent( Rect parentRect )
		{
			Vec2 parentSize = parentRect.GetSize();
			Texture parentTexture = parent != null ? parent.backTexture : null;
			Vec2 offset = ConvertToScreen( position, parentSize, parentTexture );
			Vec2 extent = ConvertToScreen( size, parentSize, parentTexture );
			Rect origin = position.Type == ScaleType.Relative ? new Rect( 0, 0, 1, 1 ) : parentRect;
			float alignX = horizontalAlign == HorizontalAlign.Center ? 0.5f : ( horizontalAlign == HorizontalAlign.Right ? 1 : 0 );
			float alignY = verticalAlign == VerticalAlign.Center ? 0.5f : ( verticalAlign == VerticalAlign.Bottom ? 1 : 0 );
			float left = origin.Left + origin.GetSize().X * alignX + offset.X - extent.X * alignX;
			float top = origin.Top + origin.GetSize().Y * alignY + offset.Y - extent.Y * alignY;
			return new Rect( left, top, left + extent.X, top + extent.Y );
		}

		/// <summary>Converts a value to screen fractions, for a control inside a parent of the given screen size.</summary>
		static Vec2 ConvertToScreen( ScaleValue value, Vec2 parentSize, Texture parentTexture )
		{
			Vec2 v = value.Value;
			switch( value.Type )
			{
			case ScaleType.Scale:
				return new Vec2( v.X * parentSize.X, v.Y * parentSize.Y );
			case ScaleType.Percents:
				return new Vec2( v.X / 100 * parentSize.X, v.Y / 100 * parentSize.Y );
			case ScaleType.Texture:
				if( parentTexture != null && parentTexture.SourceSize.X > 0 && parentTexture.SourceSize.Y > 0 )
				{
					return new Vec2( v.X / parentTexture.SourceSize.X * parentSize.X,
						v.Y / parentTexture.SourceSize.Y * parentSize.Y );
				}
				Vec2i videoMode = EngineApp.Instance != null ? EngineApp.Instance.VideoMode : new Vec2i( 1024, 768 );
				if( videoMode.X <= 0 || videoMode.Y <= 0 )
					videoMode = new Vec2i( 1024, 768 );
				return new Vec2( v.X / videoMode.X, v.Y / videoMode.Y );
			default:
				return v;
			}
		}

		//lifecycle

		public void SetShouldDetach()
		{
			shouldDetach = true;
		}

		public bool IsShouldDetach()
		{
			return shouldDetach;
		}

		internal void SetParent( Control value )
		{
			parent = value;
		}

		/// <summary>Marks this control as the always-attached root (ControlManager).</summary>
		internal void SetRootAttached()
		{
			created = true;
			attached = true;
		}

		internal void AttachTree()
		{
			if( !created )
			{
				created = true;
				OnCreate();
			}
			attached = true;
			shouldDetach = false;
			time = 0;
			OnAttach();
			foreach( Control child in controls.ToArray() )
			{
				if( child.parent == this && !child.attached )
				{
					child.AttachTree();
					OnControlAttach( child );
				}
			}
		}

		internal void DetachTree()
		{
			foreach( Control child in controls.ToArray() )
			{
				if( child.attached )
				{
					child.DetachTree();
					OnControlDetach( child );
				}
			}
			attached = false;
			OnDetach();
		}

		internal void AdvanceTime( float delta )
		{
			time += delta;
		}

		//virtual methods; the ControlManager calls them over the tree

		protected virtual bool OnCreate()
		{
			return true;
		}

		protected virtual void OnAttach()
		{
		}

		protected virtual void OnDetach()
		{
		}

		protected virtual void OnControlAttach( Control control )
		{
		}

		protected virtual void OnControlDetach( Control control )
		{
		}

		protected virtual void OnTick( float delta )
		{
		}

		protected virtual void OnRender()
		{
		}

		protected virtual void OnResize()
		{
		}

		protected virtual void OnRenderUI( GuiRenderer renderer )
		{
		}

		protected virtual void OnBeforeRenderUIWithChildren( GuiRenderer renderer )
		{
		}

		protected virtual void OnAfterRenderUIWithChildren( GuiRenderer renderer )
		{
		}

		/// <summary>Raises MouseDown. Returning true consumes the press.</summary>
		protected virtual bool OnMouseDown( EMouseButtons button )
		{
			if( MouseDown != null )
				MouseDown( this, button );
			return false;
		}

		/// <summary>Raises MouseUp.</summary>
		protected virtual bool OnMouseUp( EMouseButtons button )
		{
			if( MouseUp != null )
				MouseUp( this, button );
			return false;
		}

		/// <summary>Raises MouseMove.</summary>
		protected virtual void OnMouseMove()
		{
			if( MouseMove != null )
				MouseMove( this );
		}

		protected virtual bool OnMouseWheel( int delta )
		{
			return false;
		}

		/// <summary>Routes the key to the visible children, topmost first, until one handles it.</summary>
		protected virtual bool OnKeyDown( KeyEvent e )
		{
			foreach( Control child in controls.GetTopmostFirst() )
			{
				if( child.attached && child.visible && child.OnKeyDown( e ) )
					return true;
			}
			return false;
		}

		/// <summary>Routes the character to the visible children, topmost first, until one handles it.</summary>
		protected virtual bool OnKeyPress( KeyPressEvent e )
		{
			foreach( Control child in controls.GetTopmostFirst() )
			{
				if( child.attached && child.visible && child.OnKeyPress( e ) )
					return true;
			}
			return false;
		}

		//entry points for the ControlManager (the virtuals are protected)

		internal void CallTick( float delta ) { OnTick( delta ); }
		internal void CallRender() { OnRender(); }
		internal void CallRenderUI( GuiRenderer renderer ) { OnRenderUI( renderer ); }
		internal void CallBeforeRenderUIWithChildren( GuiRenderer renderer ) { OnBeforeRenderUIWithChildren( renderer ); }
		internal void CallAfterRenderUIWithChildren( GuiRenderer renderer ) { OnAfterRenderUIWithChildren( renderer ); }
		internal bool CallMouseDown( EMouseButtons button ) { return OnMouseDown( button ); }
		internal bool CallMouseUp( EMouseButtons button ) { return OnMouseUp( button ); }
		internal void CallMouseMove() { OnMouseMove(); }
		internal bool CallMouseWheel( int delta ) { return OnMouseWheel( delta ); }
		internal bool CallKeyDown( KeyEvent e ) { return OnKeyDown( e ); }
		internal bool CallKeyPress( KeyPressEvent e ) { return OnKeyPress( e ); }
		internal void CallControlDetach( Control control ) { OnControlDetach( control ); }
		internal void CallControlAttach( Control control ) { OnControlAttach( control ); }

		internal void RaiseMouseEnter()
		{
			if( MouseEnter != null )
				MouseEnter( this );
		}

		internal void RaiseMouseLeave()
		{
			if( MouseLeave != null )
				MouseLeave( this );
		}

		public override string ToString()
		{
			return string.Format( "{0} {1}", GetType().Name, name );
		}
	}
}
