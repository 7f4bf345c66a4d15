// Stand-in for the absent engine's Engine.UISystem (headless): the children of a control, in layout order.
// Lookup by name or by a path of names separated by `\` or `/` (direct children per step; first match wins,
// exact case before any case). Enumeration runs over a snapshot, so handlers may add or remove meanwhile.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Engine.UISystem
{
	public class ControlCollection : IEnumerable<Control>
	{
		Control owner;
		List<Control> list = new List<Control>();

		internal ControlCollection( Control owner )
		{
			this.owner = owner;
		}

		public int Count
		{
			get { return list.Count; }
		}

		public Control this[ int index ]
		{
			get { return list[ index ]; }
		}

		/// <summary>A direct child by name, or a path "A\B" of them; null when missing or when a step is empty.</summary>
		public Control this[ string path ]
		{
			get
			{
				if( path == null )
					return null;
				if( path.IndexOf( '\\' ) == -1 && path.IndexOf( '/' ) == -1 )
					return Find( path );

				Control current = owner;
				foreach( string step in path.Split( '\\', '/' ) )
				{
					if( step.Length == 0 )
						return null;
					current = current.Controls.Find( step );
					if( current == null )
						return null;
				}
				return current;
			}
		}

		Control Find( string name )
		{
			foreach( Control control in list )
			{
				if( control.Name == name )
					return control;
			}
			foreach( Control control in list )
			{
				if( string.Equals( control.Name, name, StringComparison.OrdinalIgnoreCase ) )
					return control;
			}
			return null;
		}

		/// <summary>Adds the control as the last child; when this owner is attached, attaches it before returning.</summary>
		public void Add( Control control )
		{
			if( control == null || control == owner )
				return;
			if( control.Parent != null )
				control.Parent.Controls.Remove( control );

			control.SetParent( owner );
			list.Add( control );
			if( owner.IsAttached && !control.IsAttached )
			{
				control.AttachTree();
				owner.CallControlAttach( control );
			}
		}

		/// <summary>Removes and detaches the control at once (children first, then its OnDetach, then the owner's OnControlDetach).</summary>
		public void Remove( Control control )
		{
			if( control == null || !list.Contains( control ) )
				return;
			bool wasAttached = control.IsAttached;
			if( wasAttached )
				control.DetachTree();
			list.Remove( control );
			if( wasAttached )
				owner.CallControlDetach( control );
			control.SetParent( null );
		}

		public void BringToFront( Control control )
		{
			if( list.Remove( control ) )
				list.Add( control );
		}

		public void SendToBack( Control control )
		{
			if( list.Remove( control ) )
				list.Insert( 0, control );
		}

		internal Control[] ToArray()
		{
			return list.ToArray();
		}

		/// <summary>Drawing order, back to front: the children that are not TopMost, then the TopMost ones.</summary>
		internal List<Control> GetBackToFront()
		{
			List<Control> result = new List<Control>( list.Count );
			foreach( Control control in list )
			{
				if( !control.TopMost )
					result.Add( control );
			}
			foreach( Control control in list )
			{
				if( control.TopMost )
					result.Add( control );
			}
			return result;
		}

		/// <summary>Hit order: the reverse of the drawing order.</summary>
		internal List<Control> GetTopmostFirst()
		{
			List<Control> result = GetBackToFront();
			result.Reverse();
			return result;
		}

		public IEnumerator<Control> GetEnumerator()
		{
			return ( (IEnumerable<Control>)list.ToArray() ).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
