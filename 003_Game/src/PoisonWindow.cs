/*
 * Runs a timing mini-game: after Start, an arrow slides back and forth along a scale, and pressing
 * Ok stops it. A stop inside a hit window around a randomly placed target counts as one success.
 * OnAttach measures the scale, arrow and target controls to derive the arrow's travel limits and
 * where the target may be placed, then places the first target. OnTick moves the arrow while
 * coocking is set, and ClickOK clears that flag and tests the arrow against the hit window. A hit
 * reveals the next Zmeia control, moves the target and speeds the arrow up, and the seventh hit
 * completes the puzzle; a miss shows the reset button instead.
 */
using System;

using Engine;
using Engine.EntitySystem;
using Engine.UISystem;
using Engine.Renderer;
using Engine.MapSystem;
using Engine.Utils;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Networking;
using Engine.SoundSystem;

namespace Game
{
	/// <summary>
	/// Постройка яда.
	/// </summary>
	public class PoisonWindow : PuzzleTemplate
	{
		/// <summary>
		/// True between Start and Ok; only then does OnTick move the arrow and ClickOK judge the
		/// stop.
		/// </summary>
		bool coocking = false;
		Control arrow = null;
		Control shkala = null;
		Control hand0 = null;
		Control hand1 = null;
		Control target = null;
		/// <summary>
		/// big_range holds the arrow's X travel limits, valid_range bounds where the target may be
		/// placed, and small_range is the hit window around the current target.
		/// </summary>
		Range big_range = new Range();
		Range small_range = new Range();
		Range valid_range = new Range();
		/// <summary>
		/// Hand0's position at attach; both hands sway around its X, so hand1 follows the same
		/// track.
		/// </summary>
		ScaleValue handOrigPos;

		int speed = 250;
		/// <summary>
		/// Signed arrow velocity in units per second; ResetArrow sets it to +speed and OnTick flips
		/// its sign at either end.
		/// </summary>
		int dir = 250;
		/// <summary>
		/// Count of successes so far; it picks the next Zmeia control and raises the speed.
		/// </summary>
		int snake = 0;

		float angle = 0;
		float handPhase = 0;

		public PoisonWindow()
		{
			// gui
			resourceName = "Gui\\MyGUI\\PoisonPuzzle.gui";
		}

		protected override void OnAttach()
		{
			base.OnAttach();

			Button start = window.Controls["Start"] as Button;
			start.Click += new Button.ClickDelegate(ClickStart);

			Button finisBut = window.Controls["Ok"] as Button;
			finisBut.MouseDown += new Control.MouseButtonDelegate(ClickOK);

			arrow = window.Controls["Strelka"];
			shkala = window.Controls["Shkala"];
			hand0 = window.Controls["Hand0"];
			hand1 = window.Controls["Hand1"];
			if( hand0 != null )
			{
				handOrigPos = hand0.Position;
			}
			if( shkala != null && arrow != null )
			{
				big_range.Minimum = shkala.Position.Value.X;
				// The maximum subtracts the arrow width so the arrow stays inside the scale at the
				// right end.
				big_range.Maximum = big_range.Minimum + shkala.Size.Value.X - arrow.Size.Value.X;
			}

			target = window.Controls["FinishTarget"];
			if( target != null )
			{
				target.Visible = false;
				// Keeps the target at least one target width from the scale's left edge and one
				// and a half widths from its right edge.
				valid_range.Minimum = shkala.Position.Value.X + target.Size.Value.X;
				valid_range.Maximum = shkala.Position.Value.X + shkala.Size.Value.X - target.Size.Value.X * 1.5f;
			}

			ResetArrow();
			RecalcFinish();
		}

		void RecalcFinish()
		{
			ScaleValue pos = target.Position;
			Vec2 coord = target.Position.Value;
			coord.X = Utilites.GetRandomNumber( valid_range.Minimum, valid_range.Maximum );
			pos.Value = coord;
			target.Position = pos;

			if( target != null )
			{
				// The hit window runs from 20% of a target width before its left edge to 20% past
				// its right edge; e.g. a target at X 100 with width 50 gives 90 to 160.
				small_range.Minimum = target.Position.Value.X - target.Size.Value.X * 0.2f;
				small_range.Maximum = target.Position.Value.X + target.Size.Value.X * 1.2f;
			}

			// Uses snake before TestForComplite increments it, so the first success keeps speed at
			// 250 and the second sets 260.
			speed = 250 + snake*10;
		}

		bool IsSnakeReady()
		{
			if( arrow != null && shkala != null )
			{
				ScaleValue arrow_pos = arrow.Position;
				Vec2 coord = arrow_pos.Value;
				if( coord.X >= small_range.Minimum && coord.X <= small_range.Maximum )
				{
					return true;
				}
			}
			return false;
		}

		protected override void Reset()
		{
			Button resetBut = Controls[Name + "\\ResetButton\\ResetButton"] as Button;
			if (resetBut != null)
				resetBut.Enable = false;

			base.Reset();
			ResetArrow();

			HideControl(Name + "\\ResetButton");

		}

		protected void ResetArrow()
		{
			ScaleValue arrow_pos = arrow.Position;
			Vec2 coord = arrow_pos.Value;
			coord.X = big_range.Minimum;
			// Restarting always sends the arrow rightward from the left end.
			dir = speed;
			arrow_pos.Value = coord;
			arrow.Position = arrow_pos;
		}

		void ClickStart( object sender )
		{
			TestForAvatarDialog();
			if( enabled == false )
				return;

			hand1.Visible = true;
			hand0.Visible = false;

			coocking = true;
			target.Visible = true;
			ResetArrow();

			HideControl(Name + "\\ResetButton");

		}

		void ClickOK( Control sender, EMouseButtons button )
		{
			TestForAvatarDialog();
			if( enabled == false )
				return;

			hand1.Visible = false;
			hand0.Visible = true;
			target.Visible = false;

			// Ok outside a run only swaps the hands back and hides the target.
			if( coocking )
			{
				coocking = false;

				if( IsSnakeReady() )
				{
					// Shows Zmeia0 on the first success, Zmeia1 on the second, and so on up to
					// Zmeia6.
					ShowControl( window.Controls["Zmeia"+snake.ToString()] );

					RecalcFinish();
					TestForComplite();
				}
				else
				{
					// A miss enables and shows the reset button; Reset disables and hides it
					// again.
					Button resetBut = Controls[Name + "\\ResetButton\\ResetButton"] as Button;
					if (resetBut != null)
						resetBut.Enable = true;
					ShowControl(Name + "\\ResetButton");
				}

				ResetArrow();
			}
		}

		protected bool TestForComplite()
		{
			snake++;
			// snake reaches 7 on the seventh success; it is clamped back to 6 and both hands are
			// hidden before completing.
			if( snake > 6 )
			{
				snake = 6;
				hand1.Visible = false;
				hand0.Visible = false;

				PuzzleComplete( 1 );
				return true;
			}
			return false;
		}

		protected override void OnTick(float delta)
		{
			base.OnTick(delta);

			if( enabled == false )
				return;

			// top hands mask
			if( hand0 != null && hand1 != null )
			{
				// The phase advances 6 radians per second, so the hands sway up to 6 units either
				// side of the original X.
				handPhase += delta * 6;
				ScaleValue pos = hand0.Position;
				Vec2 coord = pos.Value;
				coord.X = handOrigPos.Value.X + MathFunctions.Sin(handPhase) * 6;
				pos.Value = coord;
				hand0.Position = pos;

				ScaleValue pos2 = hand1.Position;
				Vec2 coord2 = pos2.Value;
				coord2.X = handOrigPos.Value.X + MathFunctions.Sin(handPhase) * 6;
				pos2.Value = coord2;
				hand1.Position = pos2;
			}

			// move arrow
			if( coocking )
			{
				if( arrow != null && shkala != null )
				{
					ScaleValue arrow_pos = arrow.Position;
					Vec2 coord = arrow_pos.Value;
					coord.X += delta * dir;
					// Clamping at each end and flipping dir makes the arrow bounce; e.g. at speed
					// 250 and delta 0.02 it moves 5 units per tick.
					if( coord.X > big_range.Maximum )
					{
						coord.X = big_range.Maximum;
						dir = -speed;
					}
					if( coord.X < big_range.Minimum )
					{
						coord.X = big_range.Minimum;
						dir = speed;
					}
					arrow_pos.Value = coord;
					arrow.Position = arrow_pos;
				}
				if( IsSnakeReady() )
				{
					// angle grows by 20 per second while the arrow is inside the hit window.
					angle += delta * 20;
				}
			}

		}

	}
}
