/*
 * Gear puzzle on a grid of 4 rows by 5 slots. Eight draggable gears ("sh1"–"sh8") can be dropped
 * onto eight "shr" sockets, two per row, and _gearSetNames records which gear name fills each
 * slot. A gear dropped on a socket snaps to the socket's centre and starts rocking back and forth
 * in OnTick. Each placement runs CheckGears. A row is solved when all five slots are filled and no
 * two of its gears share a back texture; gears in solved rows spin freely. Once all slots are
 * filled, four solved rows complete the puzzle; otherwise an error shows and the gears in unsolved
 * rows go back home.
 */
namespace Game
{
	using System;
	using System.Collections.Generic;
	using Engine;
	using Engine.Renderer;
	using Engine.UISystem;
	using Engine.Utils;
	using Engine.MapSystem;
	using Engine.EntitySystem;
	using Engine.MathEx;
	using TextBox = Engine.UISystem.EditBox;

	public class SawGearsWindow : PuzzleTemplate
	{
		/// <summary>
		/// Per-gear rotation state. Direction is +1 or -1, and NoLimit lets the gear turn past
		/// _angleLimit without bouncing back.
		/// </summary>
		public class RotateData
		{
			public float Angle {get; set;}
			public float Direction {get; set;}
			public bool NoLimit{get; set;}
		}

		/// <summary>
		/// Drag helper. The offset between the control and the mouse is kept so the control does
		/// not jump under the cursor. DragStop(true) restores the start position and the TopMost
		/// flag; with false, the caller positions the control and TopMost stays set.
		/// </summary>
		public class ControlDragData
		{
			public Control Control{get; set;}
			private Vec2 Offset{get; set;}
			private Vec2 OldPosition{get; set;}
			private bool TopMost{get; set;}

			public void DragStart(Control ctrl, Vec2 oldPosition)
			{
				Control = ctrl;
				OldPosition = oldPosition;
				if (Control != null)
					Offset = Control.GetScreenPosition() - EngineApp.Instance.MousePosition;
				TopMost = ctrl.TopMost;
				ctrl.TopMost = true;
			}

			public void Drag()
			{
				if (Control != null)
				{
					Control.Position = new Control.ScaleValue(Control.ScaleType.Pixels, Offset + EngineApp.Instance.MousePosition);
				}
			}

			public void DragStop(bool restore)
			{
				if (Control != null && restore)
				{
					Control.Position = new Control.ScaleValue(Control.ScaleType.Pixels, OldPosition);
					Control.TopMost = TopMost;
				}
				Control = null;
			}
		}

		private const float _speed = 90f;

		/// <summary>
		/// One pair per grid row, giving the zero-based columns of that row's two sockets. Row 0
		/// uses columns 2 and 4, so its sockets are "shr13" and "shr15".
		/// </summary>
		int[] _gearPlaceIndexes = new int[] 
		{
			2, 4,
			1, 3,
			2, 3,
			1, 4,
		};

		string[] _gearNames = new string[]
		{
			"sh1", "sh2", "sh3", "sh4", "sh5", "sh6", "sh7", "sh8"
		};

		/// <summary>
		/// Slot for row r and column c is at index 5*r+c. Empty strings mark the open slots, and
		/// they match the socket columns in _gearPlaceIndexes.
		/// </summary>
		string[] _gearSetNames = new string[]
		{
			"sh7", "sh6", "", "sh5", "",
			"sh1", "", "sh4", "", "sh6", 
			"sh5", "sh1", "", "", "sh7", 
			"sh6", "", "sh5", "sh4", "",
		};

		/// <summary>
		/// Home screen position of each gear, where it returns after a rejected drop.
		/// </summary>
		Dictionary<ControlEx, Vec2> _gearPositions = new Dictionary<ControlEx, Vec2>();
		/// <summary>
		/// Socket controls. The keys serve as the set of drop targets, and the values are refreshed
		/// in Shown.
		/// </summary>
		Dictionary<ControlEx, Vec2> _gearPlacePositions = new Dictionary<ControlEx, Vec2>();
		/// <summary>
		/// Rotation state exists only for gears currently placed on a socket, and _gearsToRotate
		/// lists the same gears.
		/// </summary>
		Dictionary<ControlEx, RotateData> _gearAngles = new Dictionary<ControlEx, RotateData>();
		List<ControlEx> _gearsToRotate = new List<ControlEx>();
		float _angleLimit = 90f;
		ControlDragData _dragData = new ControlDragData();

		public SawGearsWindow()
		{
			closeOnResize = true;
			resourceName = "Gui\\MyGUI\\SawGearsPuzzle.gui";
		}

		protected override void OnAttach() 
		{
			base.OnAttach();

			int i = 0, k = 0;
			for ( ; i < _gearPlaceIndexes.Length; ++i )
			{
				var ctrl = window.Controls[string.Format("shr{0}{1}", k + 1, _gearPlaceIndexes[i] + 1)] as ControlEx;
				if (ctrl != null)
				{
					ctrl.MouseUp += OnMouseUp;
					ctrl.MouseDown += OnMouseDown;
					_gearPlacePositions[ctrl] = ctrl.GetScreenPosition();
				}
				// The row counter advances after every second index, because each row owns two
				// sockets.
				if ((i & 1) == 1)
					k++;
			}

			for ( i = 0; i < _gearNames.Length; ++i )
			{
				var ctrl = window.Controls[_gearNames[i]] as ControlEx;
				if (ctrl != null)
				{
					ctrl.MouseUp += OnMouseUp;
					ctrl.MouseDown += OnMouseDown;
					_gearPositions[ctrl] = ctrl.GetScreenPosition();
				}
			}
		}

		protected override void OnTick(float delta)
		{
			base.OnTick(delta);
			if (!enabled)
				return;


			foreach (var g in _gearsToRotate)
			{
				// Speed is 90 per second. Example: Angle 80, Direction 1 and delta 0.2 give 98,
				// which exceeds 90, so Angle is clamped to 90 and Direction becomes -1.
				_gearAngles[g].Angle += delta * _speed * _gearAngles[g].Direction;
				if (!_gearAngles[g].NoLimit)
				{
					if (Math.Abs(_gearAngles[g].Angle) > _angleLimit)
					{
						_gearAngles[g].Angle = _angleLimit * _gearAngles[g].Direction;
						_gearAngles[g].Direction = -_gearAngles[g].Direction;
					}
				}

				var screenPos = g.GetScreenRectangle();
				// Rotates about the centre of the gear's screen rectangle.
				g.Rotate(_gearAngles[g].Angle, 0.5f * (screenPos.Minimum + screenPos.Maximum));
			}
		}

		/// <summary>
		/// A press on a gear first clears the grid slot of any socket its rectangle overlaps. If
		/// the control is a known gear, its rotation state is dropped and the drag starts with the
		/// Info message shown.
		/// </summary>
		protected void OnMouseDown(Control sender, EMouseButtons button)
		{
			if (sender.GetScreenRectangle().IsContainsPoint(EngineApp.Instance.MousePosition))
			{
				if (_dragData.Control == null)
				{
					foreach (var ctrl in _gearPlacePositions.Keys)
					{
						if (ctrl.GetScreenRectangle().IsIntersectsRect(sender.GetScreenRectangle()))
						{
							PlaceGear(ctrl, null);
						}
					}
					var g = sender as ControlEx;
					if (g != null)
					{
						Vec2 oldPosition;
						if (_gearPositions.TryGetValue(g, out oldPosition))
						{
							if (_gearAngles.ContainsKey(g))
							{
								g.ResetRotate();
								_gearAngles.Remove(g);
								_gearsToRotate.Remove(g);
							}
							_dragData.DragStart(sender, oldPosition);
							ShowMessage(true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Handles only the control being dragged. An overlap with another gear sends the dragged
		/// gear home. An overlap with a socket snaps it there, starts its rotation and records it
		/// in the grid. Otherwise the gear goes home.
		/// </summary>
		protected void OnMouseUp(Control sender, EMouseButtons button)
		{
			if (_dragData.Control != null && _dragData.Control == sender)
			{
				foreach (var gear in _gearPositions.Keys)
				{
					if (gear == _dragData.Control)
						continue;
					if (gear.GetScreenRectangle().IsIntersectsRect(_dragData.Control.GetScreenRectangle()))
					{
						_dragData.DragStop(true);
						return;
					}
				}
				foreach (var place in _gearPlacePositions.Keys)
				{
					if (place.GetScreenRectangle().IsIntersectsRect(_dragData.Control.GetScreenRectangle()))
					{
						var gear = _dragData.Control as ControlEx;
						_dragData.DragStop(false);
						// Centres the gear on the socket. For a 64 px gear on a 48 px socket the
						// offset is 8, so the gear sits 8 px up and left of the socket.
						Vec2 offset = gear.Size.Value * 0.5f - place.Size.Value * 0.5f;
						gear.Position = new Control.ScaleValue(place.Position.Type, place.Position.Value - offset);
						if (!_gearAngles.ContainsKey(gear))
						{
							// Picks a random initial direction. A value of exactly 0 gives -1.
							float dir = Utilites.GetRandomNumber(-0.1f, 0.1f);
							_gearAngles[gear] = new RotateData()
							{
								Angle = 0.0f,
								Direction = dir > 0 ? 1 : -1,
								NoLimit = false
							};
							_gearsToRotate.Add(gear);
							PlaceGear(place, gear);
						}
						return;
					}
				}
				_dragData.DragStop(true);
			}
		}

		/// <summary>
		/// Reads the row and column digits that follow the name's non-digit prefix. For "shr24" the
		/// slot is 5*1+3 = 8. A null gear empties the slot and shows the Info message.
		/// </summary>
		private void PlaceGear(Control ctrl, Control gear)
		{
			var reg = new System.Text.RegularExpressions.Regex("[^\\d]+(\\d){1,1}(\\d){1,1}");
			var match = reg.Match(ctrl.Name);
			if (match.Success && match.Groups.Count == 3)
			{
				int i = -1, j = -1;
				if (int.TryParse(match.Groups[1].Value, out i) && int.TryParse(match.Groups[2].Value, out j))
				{
					if (gear != null)
					{
						_gearSetNames[5 * (--i) + (--j)] = gear.Name;
						CheckGears();
					}
					else
					{
						_gearSetNames[5 * (--i) + (--j)] = string.Empty;
						ShowMessage(true);
					}
				}
			}
		}

		protected override void OnMouseMove()
		{
			_dragData.Drag();
			base.OnMouseMove();
		}

		/// <summary>
		/// Rebuilds both position maps from current screen positions. The keys are copied to an
		/// array first, because a dictionary cannot be changed while its keys are being enumerated.
		/// </summary>
		protected override void Shown()
		{
			base.Shown();
			if (_gearPositions.Count > 0)
			{
				var gears = new ControlEx[_gearPositions.Count];
				_gearPositions.Keys.CopyTo(gears, 0);
				_gearPositions.Clear();
				for (int i = 0; i < gears.Length; ++i)
				{
					_gearPositions[gears[i]] = gears[i].GetScreenPosition();
				}

				gears = new ControlEx[_gearPlacePositions.Count];
				_gearPlacePositions.Keys.CopyTo(gears, 0);
				_gearPlacePositions.Clear();
				for (int i = 0; i < gears.Length; ++i)
				{
					_gearPlacePositions[gears[i]] = gears[i].GetScreenPosition();
				}
			}
		}

		protected override void ClickClose(object sender)
		{
			base.ClickClose(sender);
			HideGears();
		}

		/// <summary>
		/// The slot-emptiness checks set incomplete, and the texture comparisons decide rowSolved.
		/// Gears sitting on the row's two sockets get NoLimit equal to rowSolved. Those in unsolved
		/// rows are collected with their slot index so they can be returned.
		/// </summary>
		protected void CheckGears()
		{
			bool incomplete = false;
			int complete = 0;
			Dictionary<ControlEx, int> wrongGears = new Dictionary<ControlEx, int>();
			for (int i = 0, k = 0; i < _gearSetNames.Length; i += 5, k++)
			{
				bool rowSolved = true;
				for (int j = 0; j < 5; ++j)
				{
					if (!string.IsNullOrEmpty(_gearSetNames[i + j]))
					{
						var baseCtrl = window.Controls[_gearSetNames[i + j]];
						// Each filled slot is compared with every later slot in the row. The first
						// empty later slot ends the scan and marks both the row and the board
						// incomplete.
						for (int m = j + 1; m < 5; ++m)
						{
							if (!string.IsNullOrEmpty(_gearSetNames[i + m]))
							{
								var ctrl = window.Controls[_gearSetNames[i + m]];
								if (baseCtrl != null && ctrl != null && 
									string.Compare(baseCtrl.BackTexture.Name, ctrl.BackTexture.Name, true) == 0)
								{
									rowSolved = false;
									break;
								}
							}
							else
							{
								if (!incomplete)
									incomplete = true;
								rowSolved = false;
								break;
							}
						}   
					}
					else
					{
						if (!incomplete)
							incomplete = true;
						rowSolved = false;
					}
				}

				RotateData data = null;
				// k*2 and k*2+1 select the two socket columns of row k.
				var gearName = _gearSetNames[i + _gearPlaceIndexes[k * 2]];
				if (!string.IsNullOrEmpty(gearName))
				{
					var g = window.Controls[gearName] as ControlEx;
					if (g != null && _gearAngles.TryGetValue(g, out data))
					{
						data.NoLimit = rowSolved;
						if (!rowSolved)
							wrongGears[g] = i + _gearPlaceIndexes[k * 2];
					}
				}

				gearName = _gearSetNames[i + _gearPlaceIndexes[k * 2 + 1]];
				if (!string.IsNullOrEmpty(gearName))
				{
					var g = window.Controls[gearName] as ControlEx;
					if (g != null && _gearAngles.TryGetValue(g, out data))
					{
						data.NoLimit = rowSolved;
						if (!rowSolved)
							wrongGears[g] = i + _gearPlaceIndexes[k * 2 + 1];
					}
				}

				if (rowSolved)
					complete++;
			}

			// The result is judged only when no slot is empty. A partly filled board just keeps
			// the current rotation states.
			if (!incomplete)
			{
				if (complete == 4)
				{
					HideGears();
					PuzzleComplete();
				}else
				{
					ShowMessage(false);
					ReturnWrongGears(wrongGears);
				}
			}
		}

		/// <summary>
		/// Only gears that still have rotation state are returned. Each one's slot is emptied, its
		/// rotation is reset and it moves back to its home position.
		/// </summary>
		protected void ReturnWrongGears(Dictionary<ControlEx, int> ctrls)
		{
			if (ctrls != null && ctrls.Count > 0)
			{
				Vec2 oldPosition;
				foreach (var g in ctrls.Keys)
				{
					_gearPositions.TryGetValue(g, out oldPosition);
					if (_gearAngles.ContainsKey(g))
					{
						g.ResetRotate();
						_gearAngles.Remove(g);
						_gearsToRotate.Remove(g);
						_gearSetNames[ctrls[g]] = string.Empty;
						g.Position = new Control.ScaleValue(Control.ScaleType.Pixels, oldPosition);
					}
				}
			}
		}

		/// <summary>
		/// True shows Info and hides Error, and false does the reverse. ResetButton inside Error is
		/// hidden and disabled in both cases.
		/// </summary>
		protected void ShowMessage(bool showInfo)
		{
			var ctrl = window.Controls["Error"];
			if (ctrl != null)
			{
				ctrl.Controls["ResetButton"].Visible = false;
				ctrl.Controls["ResetButton"].Enable = false;
				ctrl.Visible = !showInfo;
			}

			ctrl = window.Controls["Info"];
			if (ctrl != null)
			{
				ctrl.Visible = showInfo;
			}
		}

		/// <summary>
		/// Hides every gear tracked in _gearPositions.
		/// </summary>
		protected void HideGears()
		{
			foreach (var ctrl in _gearPositions.Keys)
			{
				ctrl.Visible = false;
			}
		}
	}
}
