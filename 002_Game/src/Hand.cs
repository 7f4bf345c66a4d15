/*
 * Sways a control by Amplitude times the sine of an angle that grows by six per unit of tick
 * delta.
 */
using System.ComponentModel;
using Engine;
using Engine.UISystem;
using Engine.MathEx;
using Engine.Renderer;

namespace Game
{
	public class Hand : Control
	{
		float angle;
		float speed = 6;
		Vec2 amplitude = new Vec2( 6, 0 );

		[DefaultValue( typeof( Vec2 ), "6 0" ), Category( "MySettings" )]
		[Serialize]
		public Vec2 Amplitude
		{
			get { return amplitude; }
			set { amplitude = value; }
		}

		protected override void OnAttach()
		{
			base.OnAttach();
		}

		protected override void OnRenderUI( GuiRenderer renderer )
		{
			ScaleValue position = Position;
			ScaleValue positionNew = Position;
			positionNew.Value = position.Value + amplitude * MathFunctions.Sin( angle );
			Position = positionNew;

			base.OnRenderUI( renderer );

			// Position is shifted only for the base render and then restored, so the stored layout
			// position stays unchanged.
			Position = position;
		}

		protected override void OnTick( float delta )
		{
			base.OnTick( delta );

			angle += delta * speed;
		}
	}
}
