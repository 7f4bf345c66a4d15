/*
 * Shows a live info panel for one eFlex creature, with bar widths split by its Grass/Meat and
 * Walk/Hungry/Libido proportions, plus Age and Energy text. The static count stacks panels
 * vertically: each attach takes the next slot and each detach frees one. Every tick refreshes the
 * bars and also switches the entity world to simulation and ticks it.
 */
namespace Game
{
	public class FlexInfoWindow : Engine.UISystem.Control
	{
		public static int GetCount()
		{
			return count;
		}

		protected Engine.UISystem.Control window = null;
		protected GameEntities.eFlex flex = null;
		protected static int count = 0;

		public FlexInfoWindow( GameEntities.eFlex a_flex )
		{
			flex = a_flex;
		}

		protected override void OnAttach()
		{
			base.OnAttach();
			window = Engine.UISystem.ControlDeclarationManager.Instance.CreateControl( "Gui\\Evolution\\FlexInfo.gui" );
			Controls.Add( window );
			MouseCover = false;
			base.Name = window.Name;
			// flex must be set before attaching, because its Name is read here.
			window.Controls["Name"].Text = flex.Name;
			this.SetY( FlexInfoWindow.count++ );
		}
		protected override void OnDetach()
		{
			base.OnDetach();
			FlexInfoWindow.count--;
		}

		public void SetY( int a_pos )
		{
			Engine.UISystem.Control.ScaleValue position = window.Position;
			Engine.UISystem.Control.ScaleValue size = window.Size;
			if( position.Type != Engine.UISystem.Control.ScaleType.Scale )
				return;
			if( size.Type != Engine.UISystem.Control.ScaleType.Scale )
				return;
			Engine.MathEx.Vec2 pos = position.Value;
			// Slot index times panel height plus a 0.01 gap, so height 0.1 at slot 2 gives Y 0.22;
			// a position or size that is not Scale-typed is left untouched.
			pos.Y = ( size.Value.Y + 0.01f ) * a_pos;
			position.Value = pos;
			window.Position = position;
		}

		protected override void OnTick( float delta )
		{
			base.OnTick( delta );
			if( flex != null )
			{
				{
					float total = flex.Grass + flex.Meat;
					// Bars are laid end to end as fractions of the total, so Grass 3 and Meat 1
					// put Grass from 0 to 0.75 and Meat at 0.75 with width 0.25; a zero total
					// makes the fractions NaN.
					float first = flex.Grass / total;
					float second = flex.Meat / total;
					this.Recalc( "Grass", 0f, first );
					this.Recalc( "Meat", first, second );
				}
				{
					float total = flex.Walk + flex.Hungry + flex.Libido;
					float first = flex.Walk / total;
					float second = flex.Hungry / total;
					float third = flex.Libido / total;
					this.Recalc( "Walk", 0f, first );
					this.Recalc( "Hungry", first, second );
					this.Recalc( "Libido", first + second, third );
				}
				// The '#' format rounds to a whole number and prints nothing for zero.
				window.Controls["Age"].Text = flex.Age.ToString( "#" ) + "/" + flex.MaxAge.ToString( "#" );
				window.Controls["Energy"].Text = flex.Energy.ToString( "#" ) + "/" + flex.MaxEnergy.ToString( "#" );
			}
			if( Engine.EntitySystem.EntitySystemWorld.Instance != null )
			{
				Engine.EntitySystem.EntitySystemWorld.Instance.Simulation = true;
				Engine.EntitySystem.EntitySystemWorld.Instance.Tick();
			}
		}

		public void Recalc( string a_name, float a_start, float a_width )
		{
			Engine.UISystem.Control control = window.Controls[ a_name ];
			Engine.UISystem.Control.ScaleValue pos = control.Position;
			Engine.UISystem.Control.ScaleValue size = control.Size;
			if( pos.Type != Engine.UISystem.Control.ScaleType.Scale )
				return;
			if( size.Type != Engine.UISystem.Control.ScaleType.Scale )
				return;
			Engine.MathEx.Vec2 posValue = pos.Value;
			Engine.MathEx.Vec2 sizeValue = size.Value;
			posValue.X = a_start;
			sizeValue.X = a_width;
			pos.Value = posValue;
			size.Value = sizeValue;
			control.Position = pos;
			control.Size = size;
		}
	}
}
