/*
 * Runs a timing puzzle in a PuzzleTemplate window. The Kletka and Volk controls slide back and
 * forth along the Verevka control at different speeds until the player presses Ok. The Kletka
 * control then drops, and the puzzle succeeds if it lands nearly centred over Volk. States advance
 * from Initing to Running on Start, from Running to Falling on Ok, and from Falling to Completing
 * at the floor, where TestForComplite judges the result. Two hand controls wobble sideways each
 * tick and swap visibility between presses.
 */
using System;
using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.Renderer;
using Engine.Sound;
using Engine.UISystem;
using Engine.MathEx;
using GameEntities;

namespace Game
{
	public class VolkTrapWindow : PuzzleTemplate
	{
		Control hand0 = null;
		Control hand1 = null;

		Control volk = null;
		Control kletka = null;
		Control verevka = null;

		float period = 0;

		/// <summary>
		/// The sign encodes direction: positive moves right and negative moves left, while the
		/// magnitude is the X coordinate.
		/// </summary>
		float posKletka = 0;
		float posVolk = 0;
		Control.ScaleValue handOrigPos;
		Range limitsKletka;
		Range limitsVolk;

		float speed = 120.0f;
		float speedVolk = 100.0f;
		float fallSpeed = 120.0f;
		float fallY;
		float bottomLimit;

		enum State
		{
			Initing,
			Running,
			Falling,
			Completing
		};

		State state = State.Initing;

		public VolkTrapWindow()
		{
			resourceName = "Gui\\MyGUI\\VolkTrapPuzzle.gui";
		}

		protected override void OnAttach()
		{
			base.OnAttach();

			( ( Button )window.Controls[ "Start" ] ).Click += ClickStart;
			( ( Button )window.Controls[ "Ok" ] ).MouseDown += ClickFinish;

			hand0 = window.Controls[ "Hand0" ];
			hand1 = window.Controls[ "Hand1" ];

			if( hand0 != null )
			{
				handOrigPos = hand0.Position;
			}

			volk = Utilites.FindCtrl( window, "Volk" );
			kletka = Utilites.FindCtrl( window, "Kletka" );
			verevka = Utilites.FindCtrl( window, "Verevka" );

			if( verevka != null && kletka != null )
			{
				// Travel runs from half a control width inside Verevka's left edge to 1.5 widths
				// short of its right edge. For example, a rope at X 100 that is 400 wide, with a
				// 40-wide Kletka, gives 120..440.
				limitsKletka.Minimum = verevka.Position.Value.X + kletka.Size.Value.X * .5f;
				limitsKletka.Maximum = verevka.Position.Value.X + ( verevka.Size.Value.X - 1.5f * kletka.Size.Value.X );

				limitsVolk.Minimum = verevka.Position.Value.X + volk.Size.Value.X * .5f;
				limitsVolk.Maximum = verevka.Position.Value.X + ( verevka.Size.Value.X - 1.5f * volk.Size.Value.X );
			}

			if( kletka != null )
			{
				Control.ScaleValue pos = kletka.Position;
				Vec2 kletkaPoint = pos.Value;
				posVolk = volk.Position.Value.X;
				float volkSize = volk.Size.Value.X;
				// Kletka's X is redrawn until it lies at least one Volk width away from Volk.
				do
				{
					kletkaPoint.X = Utilites.GetRandomNumber( limitsKletka.Minimum, limitsKletka.Maximum );
				}
				while( Math.Abs( kletkaPoint.X - posVolk ) < volkSize );

				posKletka = kletkaPoint.X;

				// The left-hand control gets a negative value, so the two start moving apart.
				if( kletkaPoint.X < posVolk )
				{
					posKletka = -posKletka;
				}
				else
				{
					posVolk = -posVolk;
				}

				pos.Value = kletkaPoint;
				kletka.Position = pos;
			}

			if( volk != null && kletka != null )
			{
				// The falling Kletka stops a quarter of Volk's height above Volk's top Y.
				bottomLimit = volk.Position.Value.Y - volk.Size.Value.Y * .25f;
			}

			state = State.Initing;
		}

		void ClickStart( Control sender )
		{
			if( state == State.Initing )
			{
				TestForAvatarDialog();
				// TestForAvatarDialog may clear enabled, in which case the click is ignored.
				if( enabled == false )
					return;

				hand1.Visible = true;
				hand0.Visible = false;

				state = State.Running;
			}
		}

		void ClickFinish( Control sender, EMouseButtons button )
		{
			TestForAvatarDialog();
			if( enabled == false )
				return;

			// The hands swap on every Ok click, but only Running moves on to Falling.
			hand1.Visible = false;
			hand0.Visible = true;
			if( state == State.Running )
			{
				state = State.Falling;

				if( volk != null && kletka != null )
				{
					fallY = kletka.Position.Value.Y;
				}
			}
		}

		protected override void Reset()
		{
			base.Reset();
			SetShouldDetach();
			GameMap.Instance.AddScreenMessage( "wnd:VolkTrap" );
		}

		protected bool TestForComplite()
		{
			if( state == State.Completing )
			{
				hand1.Visible = false;
				hand0.Visible = false;
			}

			Vec2 intersect;
			//если объекты пересекаются
			if( Utilites.IsControlsIntersects( kletka, volk, out intersect ) )
			{
				// Success needs intersect.X under 20% of Kletka's width; a 50-wide Kletka allows
				// less than 10. Otherwise the reset button is shown.
				if( Math.Abs( intersect.X ) < kletka.Size.Value.X * 0.2f )
				{
					PuzzleComplete( 1.0f );
					return true;
				}
			}
			ShowControl( Name + "\\ResetButton" );
			return false;
		}

		protected override void OnTick( float delta )
		{
			base.OnTick( delta );
			if( enabled == false )
				return;
			if( hand0 != null && hand1 != null )
			{
				// Both hands share one phase and swing ±6 about hand0's original X.
				period += delta * 6;
				Control.ScaleValue pos = hand0.Position;
				Vec2 handPoint = pos.Value;
				handPoint.X = handOrigPos.Value.X + MathFunctions.Sin( period ) * 6;
				pos.Value = handPoint;
				hand0.Position = pos;

				pos = hand1.Position;
				handPoint = pos.Value;
				handPoint.X = handOrigPos.Value.X + MathFunctions.Sin( period ) * 6;
				pos.Value = handPoint;
				hand1.Position = pos;
			}

			if( state == State.Running )
			{
				float offset = speed * delta;
				posKletka += offset;

				// Reaching either limit flips the sign, so the control turns around at that edge
				// on the next tick.
				if( posKletka < 0 )
				{
					if( -posKletka < limitsKletka.Minimum )
					{
						posKletka = limitsKletka.Minimum;
					}
				}
				else
				{
					if( posKletka > limitsKletka.Maximum )
					{
						posKletka = -limitsKletka.Maximum;
					}
				}

				Control.ScaleValue kletkaPos = kletka.Position;
				Vec2 kletkaPoint = kletkaPos.Value;
				kletkaPoint.X = ( posKletka < 0 ? -posKletka : posKletka );
				kletkaPos.Value = kletkaPoint;
				kletka.Position = kletkaPos;

				offset = speedVolk * delta;
				posVolk += offset;
				if( posVolk < 0 )
				{
					if( -posVolk < limitsVolk.Minimum )
					{
						posVolk = limitsVolk.Minimum;
					}
				}
				else
				{
					if( posVolk > limitsVolk.Maximum )
					{
						posVolk = -limitsVolk.Maximum;
					}
				}

				kletkaPos = volk.Position;
				kletkaPoint = kletkaPos.Value;
				kletkaPoint.X = ( posVolk < 0 ? -posVolk : posVolk );
				kletkaPos.Value = kletkaPoint;
				volk.Position = kletkaPos;
			}
			else if( state == State.Falling )
			{
				// fallY grows from Kletka's Y at the Ok click. On passing bottomLimit it clamps,
				// enters Completing and is tested once.
				float offset = fallSpeed * delta;
				Control.ScaleValue kletkaPos = kletka.Position;
				Vec2 kletkaPoint = kletkaPos.Value;
				fallY += offset;
				kletkaPoint.Y = fallY;
				if( kletkaPoint.Y > bottomLimit )
				{
					kletkaPoint.Y = bottomLimit;
					state = State.Completing;
					TestForComplite();
				}
				kletkaPos.Value = kletkaPoint;
				kletka.Position = kletkaPos;
			}

		}
	}
}
