/*
 * Runs a balance-scale puzzle. Six weight controls are dragged from a basket onto a left or right
 * bowl, each bowl having three slots. Every tick, TestWeigths sums the digits in the names of the
 * placed weights to get a target tilt. OnTick then rotates the beam, bowls and placed weights
 * toward that tilt about a shared pivot. With no weights placed, the beam swings idly. The puzzle
 * completes when all six weights are placed and both sides weigh the same. Home positions recorded
 * in Shown let any weight snap back when it is dropped elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Engine;
using Engine.Renderer;
using Engine.FileSystem;
using Engine.UISystem;
using Engine.MathEx;
using Engine.EntitySystem;

namespace Game
{
	public class VesiWindow : PuzzleTemplate
	{
		/// <summary>
		/// Rotation speed of the beam in degrees per second, used both for the idle swing and for
		/// easing toward the target tilt.
		/// </summary>
		private const float _speed			= 10.0f;

		/// <summary>
		/// Bound of the idle swing, in degrees.
		/// </summary>
		private const float _angleLimit		= 20.0f;

		/// <summary>
		/// Degrees of tilt per unit of weight difference.
		/// </summary>
		private const float _weightCoeff	= 1.25f;

		private ControlEx _vesi				= null;
		private ControlEx _chasha1			= null;
		private ControlEx _chasha2			= null;
		private Control _seif				= null;

		/// <summary>
		/// Digits in these names are the weights: 1+2+3+4+5+7 = 22, so a solution needs 11 on each
		/// side, for example g1, g3, g7 against g2, g4, g5.
		/// </summary>
		private string[] _giriNames			= { "g1", "g2", "g3", "g4", "g5", "g7" };
		private ControlEx[] _giri			= null;
		/// <summary>
		/// Each bowl has half as many slots as there are weights, that is 3. A null entry is an
		/// empty slot.
		/// </summary>
		private ControlEx[] _giriLeft		= null;
		private ControlEx[] _giriRight		= null;


		private bool _completePuzzle		= false;


		/// <summary>
		/// Home screen position of each weight, filled in Shown and used to return weights to the
		/// basket.
		/// </summary>
		private Dictionary<ControlEx, Vec2> _giriPositions	= new Dictionary<ControlEx, Vec2>();

		
		/// <summary>
		/// Moves a control with the mouse while keeping the grab point under the cursor, and can
		/// snap it back to where the drag began.
		/// </summary>
		public class ControlDragData
		{
			public ControlEx Control { get; set; }
			private Vec2 Offset { get; set; }
			private Vec2 OldPosition { get; set; }


			public void DragStart(ControlEx ctrl, Vec2 oldPosition)
			{
				Control = ctrl;
				OldPosition = oldPosition;
				if (Control != null)
				{
					// The offset between the control's corner and the mouse keeps the control from
					// jumping to the cursor when the drag starts.
					Offset = Control.GetScreenPosition() - EngineApp.Instance.MousePosition;
				}
			}

			public void Drag()
			{
				if (Control != null)
				{
					Control.Position = new Engine.UISystem.Control.ScaleValue(Engine.UISystem.Control.ScaleType.Screen, Offset + EngineApp.Instance.MousePosition);
				}
			}

			/// <summary>
			/// When restore is true, the control is put back at the recorded position. Either way,
			/// the drag ends.
			/// </summary>
			public void DragStop(bool restore)
			{
				if (Control != null && restore)
				{
					Control.Position = new Engine.UISystem.Control.ScaleValue(Engine.UISystem.Control.ScaleType.Screen, OldPosition);
				}
				Control = null;
			}
		}

		private ControlDragData _dragData	= new ControlDragData();

		private float _angle				= 0.0f;
		private float _speedDir				= _speed;

		public VesiWindow()
		{
			closeOnResize = true;
			resourceName = "Gui\\MyGUI\\VesiPuzzle.gui";

			// A random start in [-20, 20]. A positive value is replaced by 0 with the swing
			// reversed, so the idle motion begins level and heads negative.
			_angle = Utilites.GetRandomNumber(-_angleLimit, _angleLimit);
			if (_angle > 0.0f)
			{
				_speedDir = -_speedDir;
				_angle = 0.0f;
			}
		}

		protected override void OnAttach()
		{
			base.OnAttach();

			_vesi = window.Controls["ves2"] as ControlEx;
			_chasha1 = window.Controls["chasha1"] as ControlEx;
			_chasha2 = window.Controls["chasha2"] as ControlEx;
			_seif = window.Controls["seif"];

			_giri = new ControlEx[_giriNames.Length];
			// Arrays are sized by a shift, 6 >> 1 = 3 slots per bowl.
			_giriLeft = new ControlEx[_giriNames.Length >> 1];
			_giriRight = new ControlEx[_giriNames.Length >> 1];
			for (int i = 0; i < _giriNames.Length; i++)
			{
				_giri[i] = window.Controls[_giriNames[i]] as ControlEx;
				_giri[i].MouseUp += OnMouseUp;
				_giri[i].MouseDown += OnMouseDown;
			}

			_completePuzzle = false;
		}

		bool TestWeigths(out float angle)
		{
			angle = 0.0f;
			int leftWeight = 0;
			int rightWeight = 0;

			int weight = 0;
			int weightCount = 0;

			// Takes the first run of digits in a weight's name. For example, "g7" gives 7.
			Regex weightReg = new Regex(@"([\d]+)", RegexOptions.Compiled);

			for (int i = 0; i < _giriLeft.Length; i++)
			{
				if (_giriLeft[i] != null)
				{
					Match m = weightReg.Match(_giriLeft[i].Name);
					if (m.Success)
					{
						if (int.TryParse(m.Value, out weight))
						{
							leftWeight += weight;
							weightCount++;
						}
					}

				}
				if (_giriRight[i] != null)
				{
					Match m = weightReg.Match(_giriRight[i].Name);
					if (m.Success)
					{
						if (int.TryParse(m.Value, out weight))
						{
							rightWeight += weight;
							weightCount++;
						}
					}

				}
			}

			if (weightCount > 0)
			{
				// For example, g3 alone on the left gives (0 - 3) * 1.25 = -3.75 degrees.
				// Completion additionally needs all six weights placed.
				angle = (rightWeight - leftWeight) * _weightCoeff;
				_completePuzzle = angle == 0.0f && weightCount == 6;
				return true;
			}
			else
				return false;
		}

		protected override void OnTick(float delta)
		{
			
			base.OnTick(delta);

			if (!enabled)
				return;

			float angle;
			// With no weights placed, the beam swings between the limits and reverses direction
			// when it reaches one.
			if (!TestWeigths(out angle))
			{
				_angle += _speedDir * delta;
				if (Math.Abs(_angle) >= _angleLimit)
				{
					_angle = _angle < 0.0f ? -_angleLimit : _angleLimit;
					_speedDir = -_speedDir;
				}
			}
			else
			{
				// The beam eases toward the target at _speed. On the tick it would pass the
				// target, it snaps to it, and that is when a balanced, full scale completes the
				// puzzle.
				if (_angle > angle)
				{
					_angle -= _speed * delta;
					if (_angle < angle)
					{
						if (_completePuzzle)
						{
							HideGiri();
							PuzzleComplete();
						}
						_angle = angle;
					}
				}
				else if (_angle < angle)
				{
					_angle += _speed * delta;
					if (_angle > angle)
					{
						if (_completePuzzle)
						{
							HideGiri();
							PuzzleComplete();
						}
						_angle = angle;
					}
				}
				
			}

			Rect r = _vesi.GetScreenRectangle();

			// The pivot sits 30% of the beam's height below its centre, and every part rotates
			// about this same point so the bowls follow the beam.
			Vec2 center = 0.5f * (r.Minimum + r.Maximum) + new Vec2(0.0f, r.GetSize().Y * 0.30f);

			_vesi.Rotate(_angle, center);
			_chasha1.Rotate(_angle, center);
			_chasha2.Rotate(_angle, center);

			for (int i = 0; i < _giriLeft.Length; i++)
			{
				if (_giriLeft[i] != null)
				{
					_giriLeft[i].Rotate(_angle, center);
				}

				if (_giriRight[i] != null)
				{
					_giriRight[i].Rotate(_angle, center);
				}
			}
		}


		void HideGiri()
		{
			// Rotation is reset to 0 so that hidden weights and the scale are drawn upright the
			// next time the window is shown.
			Vec2 center = new Vec2(0.0f, 0.0f);

			for (int i = 0; i < _giri.Length; i++)
			{
				if (_giri[i] != null)
				{
					_giri[i].Rotate(0.0f, center);
					_giri[i].Visible = false;
				}
			}
			_vesi.Rotate(0.0f, center);
			_chasha1.Rotate(0.0f, center);
			_chasha2.Rotate(0.0f, center);
		}

		protected void OnMouseDown(Control sender, EMouseButtons button)
		{
			ControlEx ctrl = sender as ControlEx;

			if (ctrl != null)
			{
				if (!ctrl.GetScreenRectangle().IsContainsPoint(EngineApp.Instance.MousePosition))
				{
					return;
				}

				Vec2 oldPos;
				// Only weights with a recorded home position can be dragged. Any weight already
				// being dragged is sent home before the new drag starts.
				if (_giriPositions.TryGetValue(ctrl, out oldPos))
				{
					RemoveFromChasha(ctrl);
					RemoveFromChasha(_dragData.Control);
					_dragData.DragStop(true);
					_dragData.DragStart(ctrl, oldPos);
				}
			}
		}

		protected void OnMouseUp(Control sender, EMouseButtons button)
		{
			ControlEx ctrl = sender as ControlEx;

			if (ctrl != null)
			{
				if (_dragData.Control != null && _dragData.Control == ctrl)
				{
					Rect seifRect = _seif.GetScreenRectangle();
					Vec2 giriPosition = _dragData.Control.GetScreenPosition();
					// The drop is judged by the weight's top-left screen position against the
					// "seif" area.
					if(seifRect.IsContainsPoint(giriPosition))
					{
						// The area is split horizontally: the first 25% is the basket, 25% to
						// 62.5% is the left bowl, and 62.5% to 100% is the right bowl.
						Rect basketRect = new Rect(seifRect);
						basketRect.Right = seifRect.Left + seifRect.Size.X * 0.25f;

						Rect leftBowlRect = new Rect(seifRect);
						leftBowlRect.Left = seifRect.Left + seifRect.Size.X * 0.25f;
						leftBowlRect.Right = leftBowlRect.Left + seifRect.Size.X * (0.375f);

						Rect rightBowlRect = new Rect(seifRect);
						rightBowlRect.Left = seifRect.Left + seifRect.Size.X * 0.625f;

						if (basketRect.IsContainsPoint(giriPosition))
						{
							// Back in basket somethere
							_dragData.DragStop(true);
						}

						// DragStop(true) first returns the weight home, then the slot placement
						// below overwrites its position.
						if (leftBowlRect.IsContainsPoint(giriPosition))
						{
							RemoveFromChasha(_dragData.Control);
							_dragData.DragStop(true);

							// Find empty place
							Rect chashaRect = _chasha1.GetScreenRectangle();
							// The bowl width is cut into three slot cells. The cell is advanced
							// until a free slot is found, and the weight is centred in that cell
							// and raised 80% of its height above the bowl top.
							float itemSize = chashaRect.GetSize().X / 3.0f; // 6 items left + right from scales center -> 6/2 = 3
							chashaRect.Right = chashaRect.Left + itemSize;

							for (int i = 0; i < _giriLeft.Length; i++)
							{
								if (_giriLeft[i] == null)
								{
									_giriLeft[i] = ctrl;
									_giriLeft[i].Position = new Control.ScaleValue(Control.ScaleType.Screen, new Vec2((chashaRect.Minimum.X + chashaRect.Maximum.X) * 0.5f, chashaRect.Top - ctrl.GetScreenSize().Y * 0.8f));
									break;
								}
								else
								{
									chashaRect.Left = chashaRect.Right;
									chashaRect.Right = chashaRect.Left + itemSize;
								}
							}

							_dragData.DragStop(true);
						}
						else if (rightBowlRect.IsContainsPoint(giriPosition))
						{
							_dragData.DragStop(true);

							// Find empty place
							Rect chashaRect = _chasha2.GetScreenRectangle();
							float itemSize = chashaRect.GetSize().X / 3.0f; // 6 items left + right from scales center -> 6/2 = 3
							chashaRect.Right = chashaRect.Left + itemSize;

							for (int i = 0; i < _giriRight.Length; i++)
							{
								if (_giriRight[i] == null)
								{
									_giriRight[i] = ctrl;
									_giriRight[i].Position = new Control.ScaleValue(Control.ScaleType.Screen, new Vec2((chashaRect.Minimum.X + chashaRect.Maximum.X) * 0.5f, chashaRect.Top - ctrl.GetScreenSize().Y * 0.8f));
									break;
								}
								else
								{
									chashaRect.Left = chashaRect.Right;
									chashaRect.Right = chashaRect.Left + itemSize;
								}
							}

							_dragData.DragStop(true);
						}
					}
					else
					{
						// A drop outside the area takes the weight off any bowl and returns it
						// home.
						RemoveFromChasha(_dragData.Control);
						_dragData.DragStop(true);
					}
				}
			}
		}

		void RemoveFromChasha(ControlEx control)
		{
			if (control != null)
			{
				for (int i = 0; i < _giriLeft.Length; i++)
				{
					if (_giriLeft[i] == control)
					{
						// The weight's rotation is cleared before it leaves the slot, so it no
						// longer follows the beam's tilt.
						_giriLeft[i].Rotate(0.0f, new Vec2(0.0f, 0.0f));
						_giriLeft[i] = null;
						break;
					}

					if (_giriRight[i] == control)
					{
						_giriRight[i].Rotate(0.0f, new Vec2(0.0f, 0.0f));
						_giriRight[i] = null;
						break;
					}
				}
			}
		}

		protected override void OnMouseMove()
		{
			_dragData.Drag();
			base.OnMouseMove();
		}

		protected override void Shown()
		{
			base.Shown();

			// Home positions are re-recorded each time the window is shown.
			_giriPositions.Clear();
			for (int i = 0; i < _giri.Length; i++)
			{
				if (_giri[i] != null)
				{
					_giriPositions[_giri[i]] = _giri[i].GetScreenPosition();
				}
			}
		}

		protected override void ClickClose(Object sender)
		{
			// HideGiri levels and hides the parts before the base closes the window.
			HideGiri();

			base.ClickClose(sender);
		}
	}
}
