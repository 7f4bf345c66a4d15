// Stand-in for the absent engine's Engine.UISystem (headless): a scroll bar (slider).
// Value is clamped to ValueRange and ValueChange is raised synchronously whenever the value changes (also when
// a new range clamps it). A left press, and moves while pressed, set the value from the pointer along the longer
// side. BarControl is the thumb: it belongs to the bar (Parent) but is not among its Controls, and sits at the
// value's fraction of the bar.
using Engine.MathEx;

namespace Engine.UISystem
{
	public class ScrollBar : Control
	{
		public delegate void ValueChangeDelegate( ScrollBar sender );

		public event ValueChangeDelegate ValueChange;

		float value;
		Range valueRange = new Range( 0, 1 );
		Control barControl;
		bool dragging;

		public ScrollBar()
		{
			barControl = new Control();
			barControl.Name = "Bar";
			barControl.SetParent( this );
		}

		public float Value
		{
			get { return value; }
			set { SetValue( value ); }
		}

		public Range ValueRange
		{
			get { return valueRange; }
			set
			{
				valueRange = value;
				SetValue( this.value );
			}
		}

		/// <summary>The thumb.</summary>
		public Control BarControl
		{
			get
			{
				UpdateBarControl();
				return barControl;
			}
		}

		void SetValue( float newValue )
		{
			float min = System.Math.Min( valueRange.Minimum, valueRange.Maximum );
			float max = System.Math.Max( valueRange.Minimum, valueRange.Maximum );
			if( newValue < min )
				newValue = min;
			if( newValue > max )
				newValue = max;
			if( newValue == value )
				return;
			value = newValue;
			if( ValueChange != null )
				ValueChange( this );
		}

		bool IsVertical()
		{
			Vec2 size = GetScreenSize();
			return size.Y > size.X;
		}

		void UpdateBarControl()
		{
			float length = valueRange.Maximum - valueRange.Minimum;
			float fraction = length != 0 ? ( value - valueRange.Minimum ) / length : 0;
			const float thumb = 0.1f;
			if( IsVertical() )
			{
				barControl.Position = new ScaleValue( ScaleType.Scale, new Vec2( 0, fraction * ( 1 - thumb ) ) );
				barControl.Size = new ScaleValue( ScaleType.Scale, new Vec2( 1, thumb ) );
			}
			else
			{
				barControl.Position = new ScaleValue( ScaleType.Scale, new Vec2( fraction * ( 1 - thumb ), 0 ) );
				barControl.Size = new ScaleValue( ScaleType.Scale, new Vec2( thumb, 1 ) );
			}
		}

		void SetValueFromPointer()
		{
			Vec2 local = ScreenToLocal( ScreenMousePosition );
			float fraction = IsVertical() ? local.Y : local.X;
			SetValue( valueRange.Minimum + fraction * ( valueRange.Maximum - valueRange.Minimum ) );
		}

		protected override bool OnMouseDown( EMouseButtons button )
		{
			base.OnMouseDown( button );
			if( button == EMouseButtons.Left )
			{
				dragging = true;
				SetValueFromPointer();
			}
			return true;
		}

		protected override bool OnMouseUp( EMouseButtons button )
		{
			if( button == EMouseButtons.Left )
				dragging = false;
			base.OnMouseUp( button );
			return true;
		}

		protected override void OnMouseMove()
		{
			base.OnMouseMove();
			if( dragging )
				SetValueFromPointer();
		}
	}
}
