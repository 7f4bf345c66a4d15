/*
 * Runs a lock-picking mini-game of five rotating rings r1 to r5, each turning at its own speed in
 * alternating directions, with a key image drawn beside them. A three-value state moves from
 * Initing to Running when Start is clicked, back to Initing after a missed Ok press, and to
 * Completing once every ring is locked. Each Ok press tests only the first ring not yet locked: if
 * its absolute angle lies in that ring's window from _ringRangeDefines the ring is locked,
 * otherwise the error panel appears and Reset releases all rings. OnTick spins free rings, holds
 * locked ones at their window's midpoint and moves the key further as more rings lock.
 */
using System;
using System.Collections.Generic;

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
	public class ZamokWindow : PuzzleTemplate
	{
		enum State
		{
			Initing,
			Running,
			Completing
		}


		State _state = State.Initing;

		Control hand0 = null;
		Control hand1 = null;

		Control errorMessage = null;
		Control descriptionMessage = null;

		/// <summary>
		/// Parallel lists indexed by ring: the control, its signed speed, its current angle, and
		/// whether Ok has locked it.
		/// </summary>
		List<ControlEx> _rings = new List<ControlEx>();
		List<float> _ringSpeeds = new List<float>();
		List<float> _ringAngles = new List<float>();
		List<bool> _ringState = new List<bool>();

		/// <summary>
		/// Angle windows for rings one to five, matched by index and compared with the absolute
		/// ring angle.
		/// </summary>
		Range[] _ringRangeDefines = new Range[]
		{
			new Range(125, 145),
			new Range(163, 183),
			new Range(125, 145),
			new Range(285, 305),
			new Range(340, 360)

		};

		Control key = null;
		/// <summary>
		/// keyOrigPos is captured in Shown and is the base for every later key placement.
		/// </summary>
		ScaleValue keyOrigPos;
		ScaleValue handOrigPos;

		int _numRings = 5;
		float _period = 0;
		float _baseSpeed = 80;

		public ZamokWindow()
		{
			resourceName = "Gui\\MyGUI\\ZamokPuzzle.gui";
		}

		public ZamokWindow(string a_name)
		{
			 // Loads a layout named by a_name under resourcePath instead of the fixed one.
			 resourceName = resourcePath + a_name;
		}


		protected override void OnAttach()
		{
			base.OnAttach();

			Button start = window.Controls["start"] as Button;
			start.Click += new Button.ClickDelegate(ClickStart);

			Button finishButton = window.Controls["ok"] as Button;
			finishButton.MouseDown += new Control.MouseButtonDelegate(ClickFinish);

			hand0 = window.Controls["hand0"];
			hand1 = window.Controls["hand1"];
			if( hand0 != null )
			{
				handOrigPos = hand0.Position;
				hand0.Visible = true;
			}
			if( hand1 != null )
				hand1.Visible = false;

			errorMessage = window.Controls["Error"];
			if( errorMessage != null )
			{
				// The reset button inside the error panel is kept hidden and disabled.
				errorMessage.Controls["ResetButton"].Visible = false;
				errorMessage.Controls["ResetButton"].Enable = false;
			}

			descriptionMessage = window.Controls["Info"];

			ShowError(false);

			// Collect rings
			float speedFactor = 1;
			if( _numRings > 0 )
			{
				_rings.Clear();
				for( int i = 0; i < _numRings; i++ )
				{
					var newRing = window.Controls[string.Format("r{0}", i + 1)] as ControlEx;
					if( newRing != null )
					{
						_rings.Add( newRing );
						// Even indexes turn positive and odd ones negative, and each found ring is
						// 5% slower; with all five present the speeds are 80, -76, 72, -68 and 64
						// per second.
						_ringSpeeds.Add((i&1) == 1 ? -_baseSpeed * speedFactor : _baseSpeed * speedFactor);
						_ringAngles.Add(0);
						speedFactor -= 0.05f;
						_ringState.Add( false );
					}
				}
			}

			key = window.Controls["key"];
			if( key != null )
			{
				var pos = key.Position;
				// Moves the key 50 units right and down at attach.
				pos.Value += new Vec2(50, 50);
				key.Position = pos;
			}

		}

		void ClickStart( Control sender )
		{
			// Start is ignored unless the game is waiting.
			if( (_state == State.Initing) )
			{
				// Reset key to normal position
				if( key != null )
					key.Position = keyOrigPos;

				ShowError(false);

				TestForAvatarDialog();

				if( enabled == false )
					return;

				hand1.Visible = true;
				hand0.Visible = false;
				_state = State.Running;
			}
		}

		void ClickFinish( Control sender, EMouseButtons button )
		{
			int stoppedCount = 0;
			int stoppedBefore = 0;
			for( int i = 0; i < _ringAngles.Count; i++ )
			{

				// Only the first unlocked ring is tested; the break ends the loop whether or not
				// it hit.
				if( _ringState[i] == false )
				{
					float ang = Math.Abs(_ringAngles[i]);
					if( (_ringRangeDefines[i].Minimum <= ang) && (_ringRangeDefines[i].Maximum >= ang) )
					{
						// Then add ring to result key


						ScaleValue pos = keyOrigPos;
						// The key moves up-left by factor times step: ring 0 gives 1.4, ring 2
						// gives 14, and the last of five rings gives 32.
						float shiftFactor = (i == 0) ? 0.2f : i;
						float shiftStep = ( i == _ringAngles.Count-1 ) ? 8 : 7;
						pos.Value = new Vec2( pos.Value.X - shiftFactor * shiftStep, pos.Value.Y - shiftFactor * shiftStep );
						key.Position = pos;


						_ringState[i] = true;
						stoppedCount++;
					}
					break;
				}
				else
					stoppedCount++;
					// This runs after the if/else, but the first branch always breaks. So
					// stoppedBefore counts rings stopped earlier, while stoppedCount also counts one
					// stopped now, and they are equal exactly when this click stopped nothing.
					stoppedBefore++;
			}

			// A miss calls ShowError(true), whose Reset unlocks all rings; ring angles keep their
			// values.
			if( TestForComplite() == false && stoppedBefore == stoppedCount )
			{
				ShowError(true);

				TestForAvatarDialog();

				if( enabled == false )
					return;

				hand1.Visible = false;
				hand0.Visible = true;	

				if( _state == State.Running )
				{
					// Back to Initing, so Start must be clicked again before the rings spin.
					_state = State.Initing;
				}
			}
		}

		/// <summary>
		/// Besides testing, this closes the window as soon as every ring is stopped; the end of its
		/// fade reports Name+"Complete" to the map.
		/// </summary>
		protected bool TestForComplite()
		{
			int result = 0;
			for( int i = 0; i < _ringState.Count; i++ )
			{
				if( _ringState[i] )
					result++;
			}
			// With an empty ring list both counts are zero, so this completes at once.
			if( result == _ringState.Count )
				_state = State.Completing;

			if( _state == State.Completing )
			{
				hand1.Visible = false;
				hand0.Visible = false;

				// Reset
				for(int i = 0; i < _rings.Count; i++ )
				{
					_rings[i].ResetRotate();
					_rings[i].Visible = false;
				}

				complited = true;
				ClickClose( this.window );

			}

			return (_state == State.Completing);
		}

		protected override void OnTick(float delta)
		{
			base.OnTick (delta);

			if( enabled == false )
				return;

			// The phase advances 6 radians per second; dif drives the hand sway and, scaled by 3,
			// the key jiggle.
			_period += delta * 6;
			float dif = (MathFunctions.Sin(_period));
			if( (hand0 != null)&&(hand0.Visible) )
			{
				ScaleValue pos = hand0.Position;
				Vec2 value = pos.Value;
				value.X = handOrigPos.Value.X + dif * 6;
				pos.Value = value;
				hand0.Position = pos;
			}

			if( (hand1 != null)&&(hand1.Visible) )
			{
				ScaleValue pos = hand1.Position;
				Vec2 value = pos.Value;
				value.X = handOrigPos.Value.X + dif * 6;
				pos.Value = value;
				hand1.Position = pos;
			}




			
			if( _state == State.Running )
			{
				int stoppedCount = 0;
				for( int i = 0; i < _rings.Count; i++ )
				{
					if( _ringState[i] == false )
					{
						_ringAngles[i] = _ringAngles[i] + _ringSpeeds[i] * delta;
						// Wraps one full turn past ±360; e.g. -359 plus -76·0.05 gives -362.8,
						// which becomes -2.8.
						if( _ringSpeeds[i] < 0 )
						{
							if( _ringAngles[i] < -360 )
								_ringAngles[i] += 360;
						}
						else
						{
							if( _ringAngles[i] > 360 )
								_ringAngles[i] -= 360;
						}
						Rect rect = _rings[i].GetScreenRectangle();
						_rings[i].Rotate( _ringAngles[i], (rect.Minimum + rect.Maximum) * 0.5f );
					}
					else
					{
						// Locked rings are held at their window's midpoint, e.g. ring four at 295,
						// negated for rings with negative speed so they keep the direction they
						// turned.
						_ringAngles[i] = ( _ringRangeDefines[i].Minimum + _ringRangeDefines[i].Maximum ) * 0.5F;
						Rect rect = _rings[i].GetScreenRectangle();
						_rings[i].Rotate( ( _ringSpeeds[i] < 0 ) ? -_ringAngles[i] : _ringAngles[i], (rect.Minimum + rect.Maximum) * 0.5f );
						stoppedCount++;
					}

				}

				if( key != null )
				{
					// Move key
					ScaleValue pos = key.Position;
					// Same offset rule as ClickFinish but driven by the locked count, plus dif in
					// both axes: two locked rings give 14 units up-left plus up to 3 units of
					// jiggle.
					float shiftFactor = (stoppedCount == 0) ? 0.2f : stoppedCount;
					dif *= 3;
					float shiftStep = ( stoppedCount == _ringAngles.Count-1 ) ? 8 : 7;
					pos.Value = new Vec2( keyOrigPos.Value.X - shiftStep * shiftFactor + dif, keyOrigPos.Value.Y - shiftStep * shiftFactor + dif );
					key.Position = pos;
				}

			}



		}

		protected override void Shown()
		{
			base.Shown();
			
			if( key != null )
			{
				// Records the key's current placement as the base used by ClickStart, ClickFinish
				// and OnTick.
				keyOrigPos = key.Position;
			}
		}

		protected override void Reset()
		{
			base.Reset();

			// Only the lock flags are cleared; angles and state are left as they are.
			for( int i = 0; i < _ringState.Count; i++ )
			{
				_ringState[i] = false;
			}

		}

		void ShowError(bool showError)
		{
			if( showError )
			{
				// Showing the error first resets the puzzle, which clears every ring lock.
				Reset();
			}

			if( errorMessage != null )
				errorMessage.Visible = showError;

			// The error and info panels are never shown together.
			if( descriptionMessage != null )
				descriptionMessage.Visible = !showError;

		}



	}
}
