/*
 * Drifts a control around the 0..1 area with a pulsing texture. OnAttach seeds each instance's
 * phase, heading and speed from one shared Random. OnTick advances the phase and the position, and
 * OnRenderUI turns the phase into a stretched texture rectangle.
 */
using System;
using Engine;
using Engine.UISystem;
using Engine.MathEx;
using Engine.Renderer;

namespace Game
{
	public class Bubble : Control
	{
		float localTime = 0;
		Vec2 dir = new Vec2();
		float speed = 0.01f;

		static Random random = new Random();

		protected override void OnAttach()
		{
			base.OnAttach();

			localTime = (float)random.NextDouble() * 3.14159f;
			// X is scaled to a quarter before normalizing, so the drift is mostly vertical.
			dir.X = ( (float)random.NextDouble() - 0.5f ) * 0.25f;
			dir.Y = (float)random.NextDouble() - 0.5f;
			dir.Normalize();
			speed = ( random.Next( 5 ) + 5 ) * 0.001f;
		}

		protected override void OnRenderUI( GuiRenderer renderer )
		{
			base.OnRenderUI( renderer );

			float sin = (float)Math.Sin( localTime );

			float pulseWidth = ( sin + 1 ) * 0.05f;
			float pulseHeight = ( 1 - sin ) * 0.05f;

			Rect backCoord = BackTextureCoord;
			backCoord.Left = 0 - pulseWidth;
			backCoord.Right = 1 + pulseWidth;
			backCoord.Top = 0 - pulseHeight;
			backCoord.Bottom = 1 + pulseHeight;
			BackTextureCoord = backCoord;
		}

		protected override void OnTick( float delta )
		{
			base.OnTick( delta );

			localTime += delta * speed * 1000;

			ScaleValue position = base.Position;
			Vec2 vPos = position.Value;
			vPos += ( dir * delta * speed * 50 );
			// Setting the sign with Abs rather than negating keeps the heading pointed inward on
			// every tick spent past an edge.
			if( vPos.X < 0 )
				dir.X = Math.Abs( dir.X );
			if( vPos.X > 1 )
				dir.X = -Math.Abs( dir.X );
			if( vPos.Y < 0 )
				dir.Y = Math.Abs( dir.Y );
			if( vPos.Y > 1 )
				dir.Y = -Math.Abs( dir.Y );
			position.Value = vPos;
			base.Position = position;
		}
	}
}
