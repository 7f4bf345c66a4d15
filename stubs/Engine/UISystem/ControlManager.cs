// Stand-in for the absent engine's Engine.UISystem (headless): the root of the UI tree (the full screen) and
// the entry points the application drives it with.
//   Mouse press: every visible control under the pointer, deepest and topmost first, ancestors after their
//     children, until one consumes it (a MouseCover control, a Button, or an override returning true).
//   Mouse release: the controls that received the press of that button (capture), in the same order.
//   Mouse move: MouseLeave/MouseEnter for controls the pointer left/entered (down to the first MouseCover
//     control), then OnMouseMove on every visible control.
//   Keys: routed by Control.OnKeyDown/OnKeyPress from the root to the visible children, topmost first.
//   Tick: OnTick on every attached control (visible or not) advancing Control.Time, then deferred detaches.
//   Render: OnRender on every attached control, then the UI pass over the visible ones.
using System;
using System.Collections.Generic;
using Engine.MathEx;
using Engine.Renderer;

namespace Engine.UISystem
{
	public class ControlManager : Control
	{
		Vec2 mousePosition = new Vec2( 0.5f, 0.5f );
		List<Control> hovered = new List<Control>();
		Dictionary<EMouseButtons, List<Control>> pressed = new Dictionary<EMouseButtons, List<Control>>();

		public ControlManager()
		{
			SetRootAttached();
		}

		/// <summary>The pointer in screen coordinates (0..1), as last given to DoMouseMove.</summary>
		internal Vec2 PointerPosition
		{
			get { return mousePosition; }
		}

		/// <summary>UI sounds are not played headless.</summary>
		public void PlaySound( string fileName )
		{
		}

		//input

		public bool DoMouseMove( Vec2 screenPosition )
		{
			mousePosition = screenPosition;

			List<Control> under = GetControlsUnderPointer();
			int cover = under.FindIndex( delegate( Control c ) { return c.MouseCover; } );
			if( cover != -1 )
				under.RemoveRange( cover + 1, under.Count - cover - 1 );
			foreach( Control control in hovered )
			{
				if( !under.Contains( control ) && control.IsAttached )
					control.RaiseMouseLeave();
			}
			foreach( Control control in under )
			{
				if( !hovered.Contains( control ) && control.IsAttached )
					control.RaiseMouseEnter();
			}
			hovered = under;

			foreach( Control control in GetTree( true ) )
			{
				if( control.IsAttached )
					control.CallMouseMove();
			}
			return false;
		}

		public bool DoMouseDown( EMouseButtons button )
		{
			List<Control> receivers = new List<Control>();
			pressed[ button ] = receivers;
			foreach( Control control in GetControlsUnderPointer() )
			{
				if( !control.IsAttached )
					continue;
				receivers.Add( control );
				bool handled = control.CallMouseDown( button );
				if( handled || control.MouseCover )
					return true;
			}
			return false;
		}

		public bool DoMouseUp( EMouseButtons button )
		{
			List<Control> receivers;
			if( !pressed.TryGetValue( button, out receivers ) )
				return false;
			pressed.Remove( button );
			bool handled = false;
			foreach( Control control in receivers )
			{
				if( control.IsAttached && control.CallMouseUp( button ) )
					handled = true;
			}
			return handled;
		}

		public bool DoMouseWheel( int delta )
		{
			foreach( Control control in GetControlsUnderPointer() )
			{
				if( !control.IsAttached )
					continue;
				if( control.CallMouseWheel( delta ) || control.MouseCover )
					return true;
			}
			return false;
		}

		public bool DoKeyDown( KeyEvent e )
		{
			return CallKeyDown( e );
		}

		/// <summary>No control handles key releases.</summary>
		public bool DoKeyUp( KeyEvent e )
		{
			return false;
		}

		public bool DoKeyPress( KeyPressEvent e )
		{
			return CallKeyPress( e );
		}

		//frame

		public void DoTick( float delta )
		{
			foreach( Control control in GetTree( false ) )
			{
				if( !control.IsAttached )
					continue;
				control.AdvanceTime( delta );
				control.CallTick( delta );
			}
			DetachMarkedControls();
		}

		public void DoRender( GuiRenderer renderer )
		{
			foreach( Control control in GetTree( false ) )
			{
				if( control.IsAttached )
					control.CallRender();
			}
			RenderUI( this, renderer );
		}

		static void RenderUI( Control control, GuiRenderer renderer )
		{
			if( !control.Visible || !control.IsAttached )
				return;
			control.CallBeforeRenderUIWithChildren( renderer );
			control.CallRenderUI( renderer );
			foreach( Control child in control.Controls.GetBackToFront() )
				RenderUI( child, renderer );
			control.CallAfterRenderUIWithChildren( renderer );
		}

		/// <summary>Detaches the marked controls; detaching may mark more (OnDetach handlers), so it repeats.</summary>
		void DetachMarkedControls()
		{
			for( int pass = 0; pass < 100; pass++ )
			{
				List<Control> marked = new List<Control>();
				foreach( Control control in GetTree( false ) )
				{
					if( control != this && control.IsShouldDetach() )
						marked.Add( control );
				}
				if( marked.Count == 0 )
					return;
				foreach( Control control in marked )
				{
					if( control.IsAttached && control.Parent != null )
						control.Parent.Controls.Remove( control );
				}
			}
		}

		//tree walks

		/// <summary>The attached tree in drawing order (parents before children), optionally only visible controls.</summary>
		List<Control> GetTree( bool visibleOnly )
		{
			List<Control> result = new List<Control>();
			AddTree( this, visibleOnly, result );
			return result;
		}

		static void AddTree( Control control, bool visibleOnly, List<Control> result )
		{
			if( visibleOnly && !control.Visible )
				return;
			result.Add( control );
			foreach( Control child in control.Controls.GetBackToFront() )
			{
				if( child.IsAttached )
					AddTree( child, visibleOnly, result );
			}
		}

		/// <summary>The visible controls containing the pointer: deepest and topmost first, each after its children.</summary>
		List<Control> GetControlsUnderPointer()
		{
			List<Control> result = new List<Control>();
			AddUnderPointer( this, result );
			return result;
		}

		void AddUnderPointer( Control control, List<Control> result )
		{
			if( !control.Visible || !control.IsAttached )
				return;
			foreach( Control child in control.Controls.GetTopmostFirst() )
				AddUnderPointer( child, result );
			if( control.GetScreenRectangle().IsContainsPoint( mousePosition ) )
				result.Add( control );
		}
	}
}
