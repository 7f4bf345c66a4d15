/*
 * Draws a control rotated about a point by turning its background texture into two rotated
 * triangles. Any non-zero angle is held in a RotateData, which keeps the sine and cosine of that
 * angle for later draws; with no angle set, the control draws normally. Each corner is rotated by
 * the static Rotate, which corrects for the camera's aspect ratio so the shape is not skewed.
 */
using System;
using System.Collections.Generic;
using Engine.MathEx;
using Engine.UISystem;

namespace Game
{
	public class ControlEx : Control
	{
		/// <summary>
		/// Null means not rotated, and OnRenderUI then uses the base drawing.
		/// </summary>
		protected RotateData _rotateData = null;

		public class RotateData
		{
			protected float _angle = 0;
			protected float _sinAngle = 0;
			protected float _cosAngle = 1;
			protected Vec2 _rotationCenter = new Vec2( 0, 0 );

			protected Control _control = null;
			protected bool _useRotationCentre = true;

			public RotateData( Control control )
			{
				_control = control;
			}

			public float Angle
			{
				get { return _angle; }
				set
				{
					// An unchanged angle keeps the sine and cosine already worked out.
					if( _angle == value )
						return;

					_angle = value;

					float radians = MathFunctions.DegToRad( _angle );

					// A zero angle gets an exact 0 and 1, not values rounded by the trig calls.
					if( radians != 0 )
					{
						_sinAngle = (float)Math.Sin( radians );
						_cosAngle = (float)Math.Cos( radians );
					}
					else
					{
						_sinAngle = 0.0f;
						_cosAngle = 1.0f;
					}
				}
			}

			public Vec2 RotationCenter
			{
				get
				{
					// When false, the centre follows the control's current screen rectangle, so it
					// moves if the control moves.
					if( _useRotationCentre )
						return _rotationCenter;
					else
						return _control.GetScreenRectangle().GetCenter();
				}
				set { _rotationCenter = value; }
			}

			public Control Control
			{
				get { return _control; }
				set { _control = value; }
			}

			public Vec2 Rotate( Vec2 vec )
			{
				return ControlEx.Rotate( Control, vec, _sinAngle, _cosAngle, _angle );
			}

			public bool UseRotationCentre
			{
				get { return _useRotationCentre; }
				set { _useRotationCentre = value; }
			}
		}

		//calculation of rotate animation
		public void ResetRotate()
		{
			_rotateData = null;
		}

		public void Rotate( float angleDegree, Vec2 center )
		{
			if( angleDegree != 0 )
			{
				if( _rotateData == null )
					_rotateData = new RotateData( this );

				_rotateData.RotationCenter = center;
				_rotateData.Angle = angleDegree;

				// A centre equal to the rectangle's centre is not stored but tracked live. Any
				// other centre stays fixed in screen space.
				_rotateData.UseRotationCentre = GetScreenRectangle().GetCenter() != center;
			}
			else
				ResetRotate();
		}

		protected override void OnRenderUI( Engine.Renderer.GuiRenderer renderer )
		{
			// Each corner is moved so the centre is the origin, rotated, then moved back.
			if( _rotateData != null )
			{
				// (0,0)--(1,0)   1--2
				//   |      |     |\ |
				// (0,1)--(1,1)   0--3

				Rect rect = GetScreenRectangle();

				Vec2 point0 = _rotateData.Rotate( rect.LeftTop - _rotateData.RotationCenter ) + _rotateData.RotationCenter;
				Vec2 point1 = _rotateData.Rotate( rect.LeftBottom - _rotateData.RotationCenter ) + _rotateData.RotationCenter;
				Vec2 point2 = _rotateData.Rotate( rect.RightTop - _rotateData.RotationCenter ) + _rotateData.RotationCenter;
				Vec2 point3 = _rotateData.Rotate( rect.RightBottom - _rotateData.RotationCenter ) + _rotateData.RotationCenter;

				// The triangles are corners 0-2-1 and 3-1-2. They share the edge from left-bottom
				// to right-top, and the texture coordinates match each corner of the rectangle.
				var vertices = new List<Engine.Renderer.GuiRenderer.TriangleVertex>( 6 );
				vertices.Add( new Engine.Renderer.GuiRenderer.TriangleVertex( point0, ColorMultiplier, new Vec2( 0, 0 ) ) );
				vertices.Add( new Engine.Renderer.GuiRenderer.TriangleVertex( point2, ColorMultiplier, new Vec2( 1, 0 ) ) );
				vertices.Add( new Engine.Renderer.GuiRenderer.TriangleVertex( point1, ColorMultiplier, new Vec2( 0, 1 ) ) );
				vertices.Add( new Engine.Renderer.GuiRenderer.TriangleVertex( point3, ColorMultiplier, new Vec2( 1, 1 ) ) );
				vertices.Add( new Engine.Renderer.GuiRenderer.TriangleVertex( point1, ColorMultiplier, new Vec2( 0, 1 ) ) );
				vertices.Add( new Engine.Renderer.GuiRenderer.TriangleVertex( point2, ColorMultiplier, new Vec2( 1, 0 ) ) );

				renderer.AddTriangles( vertices, BackTexture, false );
			}
			else
				base.OnRenderUI( renderer );
		}

		public static Vec2 Rotate( Control control, Vec2 vector, float sinA, float cosA, float angleDegree )
		{
			Vec2 point = new Vec2();
			// Screen coordinates run from 0 to 1 on both axes, so X is scaled by the aspect ratio
			// before rotating and divided back after. For example, with aspect ratio 2 at 90
			// degrees, (0.1, 0) becomes (0, 0.2), which is the same length on screen.
			point.X = ( ( vector.X * cosA ) * ( ( Engine.Renderer.RendererWorld.Instance.DefaultCamera as Engine.Renderer.RenderFrustum ).AspectRatio ) - vector.Y * sinA ) / ( ( Engine.Renderer.RendererWorld.Instance.DefaultCamera as Engine.Renderer.RenderFrustum ).AspectRatio );
			point.Y = ( vector.X * sinA + vector.Y * cosA / ( ( Engine.Renderer.RendererWorld.Instance.DefaultCamera as Engine.Renderer.RenderFrustum ).AspectRatio ) ) * ( ( Engine.Renderer.RendererWorld.Instance.DefaultCamera as Engine.Renderer.RenderFrustum ).AspectRatio );
			return point;
		}
	}
}
