// Stand-in for the absent engine's Engine.UISystem (headless): the small standard controls.
// CheckBox toggles on a left click and raises CheckedChange on every change; ComboBox and ListBox keep items and
// a selection (-1 = none): a left press on a ComboBox selects its next item (after the last, the first), on a
// ListBox the item row under the pointer (rows ListBox.ItemHeight of the screen high, from its top); their Text
// shows the selected item (ComboBox) or the items one a line with the selected one marked "*" (ListBox); EditBox raises TextChange on every change of Text, also from code (typing
// is done by the game's own key handlers); TextBox is a text label; VideoBox plays nothing and reports the
// seconds since it was attached.
using System.Collections.Generic;
using Engine.MathEx;

namespace Engine.UISystem
{
	public class CheckBox : Control
	{
		public delegate void CheckedChangeDelegate( CheckBox sender );

		public event CheckedChangeDelegate CheckedChange;

		bool isChecked;
		bool pushed;

		public bool Checked
		{
			get { return isChecked; }
			set
			{
				if( isChecked == value )
					return;
				isChecked = value;
				if( CheckedChange != null )
					CheckedChange( this );
			}
		}

		protected override bool OnMouseDown( EMouseButtons button )
		{
			if( button == EMouseButtons.Left )
				pushed = true;
			base.OnMouseDown( button );
			return true;
		}

		protected override bool OnMouseUp( EMouseButtons button )
		{
			if( button == EMouseButtons.Left && pushed )
			{
				pushed = false;
				if( Enable && GetScreenRectangle().IsContainsPoint( ScreenMousePosition ) )
					Checked = !Checked;
			}
			base.OnMouseUp( button );
			return true;
		}
	}

	public class ComboBox : Control
	{
		List<object> items = new List<object>();
		int selectedIndex = -1;
		string textIfNoSelection = "";

		public List<object> Items
		{
			get { return items; }
		}

		/// <summary>-1 when nothing is selected; out-of-range values select nothing.</summary>
		public int SelectedIndex
		{
			get { return selectedIndex < items.Count ? selectedIndex : -1; }
			set { selectedIndex = value >= 0 && value < items.Count ? value : -1; }
		}

		public object SelectedItem
		{
			get { return SelectedIndex != -1 ? items[ SelectedIndex ] : null; }
		}

		public string TextIfNoSelection
		{
			get { return textIfNoSelection; }
			set { textIfNoSelection = value ?? ""; }
		}

		public override string Text
		{
			get { return SelectedItem != null ? SelectedItem.ToString() : textIfNoSelection; }
			set { base.Text = value; }
		}

		protected override bool OnMouseDown( EMouseButtons button )
		{
			base.OnMouseDown( button );
			if( button == EMouseButtons.Left && items.Count != 0 )
				SelectedIndex = ( SelectedIndex + 1 ) % items.Count;
			return true;
		}
	}

	public class ListBox : Control
	{
		/// <summary>The height of an item row, in screen fractions.</summary>
		public const float ItemHeight = 0.04f;

		List<object> items = new List<object>();
		int selectedIndex = -1;

		public List<object> Items
		{
			get { return items; }
		}

		/// <summary>-1 when nothing is selected; out-of-range values select nothing.</summary>
		public int SelectedIndex
		{
			get { return selectedIndex < items.Count ? selectedIndex : -1; }
			set { selectedIndex = value >= 0 && value < items.Count ? value : -1; }
		}

		public object SelectedItem
		{
			get { return SelectedIndex != -1 ? items[ SelectedIndex ] : null; }
		}

		public override string Text
		{
			get
			{
				List<string> lines = new List<string>();
				for( int n = 0; n < items.Count; n++ )
					lines.Add( ( n == SelectedIndex ? "*" : "" ) + items[ n ] );
				return string.Join( "\n", lines );
			}
			set { base.Text = value; }
		}

		protected override bool OnMouseDown( EMouseButtons button )
		{
			base.OnMouseDown( button );
			int row = (int)( ( ScreenMousePosition.Y - GetScreenRectangle().Top ) / ItemHeight );
			if( button == EMouseButtons.Left && row < items.Count )
				SelectedIndex = row;
			return true;
		}
	}

	public class EditBox : Control
	{
		public delegate void TextChangeDelegate( Control sender );

		public event TextChangeDelegate TextChange;

		public override string Text
		{
			get { return base.Text; }
			set
			{
				string old = base.Text;
				base.Text = value;
				if( base.Text != old && TextChange != null )
					TextChange( this );
			}
		}
	}

	public class TextBox : Control
	{
		ColorValue textColor = new ColorValue( 1, 1, 1, 1 );

		public ColorValue TextColor
		{
			get { return textColor; }
			set { textColor = value; }
		}
	}

	public class VideoBox : Control
	{
		/// <summary>Seconds since the control was attached.</summary>
		public float CurrentTime
		{
			get { return Time; }
		}
	}
}
