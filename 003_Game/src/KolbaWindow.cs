/*
 * Runs a puzzle of seven flask buttons, shuffled into a random order that the player restores by
 * clicking a flask to pick it up, carrying it with the mouse and clicking another slot. _order
 * maps each slot, counted by screen position, to the button shown there. Dropping on a different
 * slot queues the slots between the two, and OnTick slides those flasks one slot toward the
 * vacated place over MOVE_TIME, then rotates _order. Each ResetMoving checks whether _order is
 * back to 0..6, which completes the puzzle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Engine;
using Engine.MathEx;
using Engine.UISystem;

namespace Game
{
	public class KolbaWindow : PuzzleTemplate
	{
		private const string BUTTON_NAME = "Kolba";
		private const string SELECT_BUTTON_POSTFIX = "-select";
		private const float MOVE_TIME = 0.2f;
		/// <summary>
		/// Index in this array is the button index, so button "Kolba3" gets the "Green" texture and
		/// a "Green-select" hover texture.
		/// </summary>
		private static string[] _textureNames = { "Red", "Orange", "Yellow", "Green", "Blue", "Siniy", "Fiolet" };
		/// <summary>
		/// Slot-to-button map: _order[slot] is the index of the button drawn at that slot.
		/// </summary>
		private List<int> _order = new List<int> { 0, 1, 2, 3, 4, 5, 6 };
		private Button[] _buttons = new Button[_textureNames.Length];
		private Vec2[] _buttonPositions = new Vec2[_textureNames.Length];
		/// <summary>
		/// Entry a holds the vector from slot a to slot a+1, used to interpolate a one-slot slide.
		/// </summary>
		private Vec2[] _buttonDistancies = new Vec2[_textureNames.Length - 1];
		private Rect[] _buttonRects = new Rect[_textureNames.Length];
		/// <summary>
		/// Ascending slot indices from the lower to the higher end of a pending move, including the
		/// dragged flask's own slot.
		/// </summary>
		private List<int> _buttonsToMove = new List<int>();

		/// <summary>
		/// Slot of the flask being carried, or -1 when nothing is picked up.
		/// </summary>
		private int _indexDragButton = -1;
		private int _moveDirection = 0;
		private float _moveTime = 0;
		private Vec2 _offsetVal;
		/// <summary>
		/// Constructor for creating window.
		/// </summary>
		public KolbaWindow()
		{
			closeOnResize = true;
			resourceName = @"Gui\MyGUI\KolbaPuzzle.gui";
			GenerateOrder();
		}

		protected override void OnAttach()
		{
			base.OnAttach();
			// A fresh shuffle on every attach, so reopening the window restarts the puzzle.
			GenerateOrder();
			HiddenObjectGameWindow gameWindow = GameEngineApp.Instance.GetGameWindow<HiddenObjectGameWindow>();
			if (gameWindow != null)
			{
				for (int a = 0; a < _order.Count; a++)
				{
					Control control = window.Controls[string.Format("{0}{1}", BUTTON_NAME, a)];

					if (control != null)
					{
						_buttons[a] = control as Button;
						if (_buttons[a] != null)
						{
							_buttons[a].BackTexture = Engine.Renderer.TextureManager.Instance.Load( Path.ChangeExtension( "Gui\\MyGUI\\Kolba\\" + _textureNames[a], "png" ), Engine.Renderer.Texture.Type.Type2D );
							_buttons[a].OverControl.BackTexture = Engine.Renderer.TextureManager.Instance.Load( Path.ChangeExtension( "Gui\\MyGUI\\Kolba\\" + _textureNames[a] + SELECT_BUTTON_POSTFIX, "png" ), Engine.Renderer.Texture.Type.Type2D );
							_buttonPositions[a] = _buttons[a].GetScreenPosition();
						}
						control.MouseUp += OnMouseUp;
					}
				}
			}
		}

		protected override void OnDetach()
		{
			ResetMoving();
			base.OnDetach();
		}

		protected override void ClickClose(object sender)
		{
			for (int a = 0; a < _buttons.Length; a++)
			{
				if (_buttons[a] != null)
					_buttons[a].Visible = false;
			}
			base.ClickClose(sender);
		}

		protected override void Shown()
		{
			for (int a = 0; a < _buttons.Length; a++)
			{
				if (_buttons[a] != null)
				{
					// Slot rectangles and positions come from the layout before any button is
					// moved, so they stay fixed slot coordinates afterwards.
					_buttonRects[a] = _buttons[a].GetScreenRectangle();
					_buttonPositions[a] = _buttons[a].GetScreenPosition();
					if(a > 0)
						_buttonDistancies[a-1] = _buttonPositions[a] - _buttonPositions[a-1];
				}
			}
			// Places button _order[a] at slot a's position, which applies the shuffle on screen.
			for (int a = 0; a < _order.Count; a++)
			{
				if (_buttons[_order[a]] != null)
				{
					_buttons[_order[a]].Position = new Control.ScaleValue(Control.ScaleType.Pixel, _buttonPositions[a]);
					_buttons[a].Visible = true;
				}
			}

			base.Shown();
		}

		protected override void OnTick(float delta)
		{
			base.OnTick(delta);
			if (!enabled)
				return;

			if (_buttonsToMove.Count > 0)
			{
				_moveTime -= delta;
				if (_moveTime < 0)
				{
					_moveTime = 0;
				}
				// With direction -1 the loop skips the first entry, the dragged slot, and with +1
				// it skips the last, so only the flasks in between slide.
				int indexStart = _moveDirection > 0 ? 1 : 0;
				int offset = _moveDirection < 0 ? -1 : 0;
				for (int a = 1 - indexStart; a < _buttonsToMove.Count - indexStart; a++)
				{
					if (_moveTime == 0)
					{
						_buttons[_order[_buttonsToMove[a]]].Position = new Control.ScaleValue(Control.ScaleType.Pixel, _buttonPositions[_buttonsToMove[a] + _moveDirection]);
					}
					else
					{
						// Fraction done is 1 - _moveTime / MOVE_TIME, so with 0.05 left it is
						// 0.75; with direction -1 the distance index is slot-1, giving the vector
						// back to the previous slot.
						_buttons[_order[_buttonsToMove[a]]].Position = new Control.ScaleValue(Control.ScaleType.Pixel, _buttonPositions[_buttonsToMove[a]] + _moveDirection * (1- _moveTime / MOVE_TIME ) * _buttonDistancies[_buttonsToMove[a] + offset]);
					}
				}

				if (_moveTime == 0)
				{
					int draggedFlask;
					// Rotates _order to match the slide; for example, dragging slot 4 to slot 1
					// shifts entries 1..3 into 2..4 and puts the dragged button at slot 1.
					if (_moveDirection > 0)
					{
						draggedFlask = _order[_indexDragButton];
						for (int a = _buttonsToMove.Count - 1; a > 0; a--)
						{
							_order[_buttonsToMove[a]] = _order[_buttonsToMove[a - 1]];
						}
						_order[_buttonsToMove[0]] = draggedFlask;
						_indexDragButton = _buttonsToMove[0];
					}
					else
					{
						draggedFlask = _order[_indexDragButton];
						for (int a = 0; a < _buttonsToMove.Count - 1; a++)
						{
							_order[_buttonsToMove[a]] = _order[_buttonsToMove[a + 1]];
						}
						_order[_buttonsToMove[_buttonsToMove.Count - 1]] = draggedFlask;
						_indexDragButton = _buttonsToMove[_buttonsToMove.Count - 1];
					}
					_buttonsToMove.Clear();
					// The drag index now points at the target slot, so ResetMoving snaps the
					// dragged flask there, drops it and checks for completion.
					ResetMoving();
				}
			}
		}

		protected bool TestForComplite()
		{
			List<int> rightOrder = new List<int> { 0, 1, 2, 3, 4, 5, 6 };
			if (Utilites.IsEqual<int>(rightOrder, _order))
			{
				PuzzleComplete();
				return true;
			}
			return false;
		}

		protected int GetIndex(Control a_ctrl)
		{
			if (a_ctrl != null)
			{
				if (a_ctrl.Name.StartsWith(BUTTON_NAME))
				{
					// The lambda receives each _order entry, a button index, so FindIndex returns
					// the slot whose button has the sender's name.
					return _order.FindIndex( (int i) => { return String.Compare(_buttons[i].Name, a_ctrl.Name) == 0; });
				}
			}
			return -1;
		}

		private void GenerateOrder()
		{
			List<int> tmpOrderList = new List<int> { 0, 1, 2, 3, 4, 5, 6 };
			// Reshuffles until the order differs from the solved one, so the puzzle never starts
			// solved.
			do
			{
				_order.Clear();
				_order.AddRange(Utilites.RandomizeOrder(tmpOrderList));
			}
			while (Utilites.IsEqual<int>(tmpOrderList, _order));
			
		}
		protected void OnMouseUp(Control sender, EMouseButtons button)
		{
			// Clicks are ignored while a slide is animating.
			if (_buttonsToMove.Count == 0)
			{
				if (sender.GetScreenRectangle().IsContainsPoint(EngineApp.Instance.MousePosition))
				{
					if (_indexDragButton < 0)
					{
						_indexDragButton = GetIndex(sender);
						if (_indexDragButton >= 0)
						{
							// Keeps the point where the flask was grabbed under the cursor while
							// OnMouseMove drags it.
							_offsetVal = _buttonPositions[_indexDragButton] - MousePosition;
							_buttons[_order[_indexDragButton]].TopMost = true;
						}
					}
					else
					{
						int index = GetOrderByMouseCursor();
						// Dropping outside every slot or back on its own slot just returns the
						// flask.
						if (_indexDragButton >= 0 && (index < 0 || index == _indexDragButton))
						{
							ResetMoving();
						}
						else if (index >= 0)
						{
							FreePlace(index);
						}
					}
				}
			}
		}

		protected override void OnMouseMove()
		{
			if (_indexDragButton >= 0)
			{
				_buttons[_order[_indexDragButton]].Position = new Control.ScaleValue(Control.ScaleType.Pixel, _offsetVal + MousePosition);
			}
			base.OnMouseMove();
		}

		private void FreePlace(int index)
		{
			if (_indexDragButton >= 0 && index >= 0 && index != _indexDragButton && _buttonsToMove.Count == 0)
			{
				if (_indexDragButton < index)
				{
					// Dragging slot 1 to slot 4 queues 1,2,3,4 and direction -1, so flasks at
					// slots 2..4 slide left.
					for (int a = _indexDragButton; a <= index; a++)
						_buttonsToMove.Add(a);
					_moveDirection = -1;
				}
				else
				{
					for (int a = index; a <= _indexDragButton; a++)
						_buttonsToMove.Add(a);
					_moveDirection = 1;
				}
				_moveTime = MOVE_TIME;
			}
		}

		private int GetOrderByMouseCursor()
		{
			// Tests the fixed slot rectangles, not the buttons' current positions.
			for(int a = 0; a < _buttonRects.Length; a++)
			{
				if(_buttonRects[a].IsContainsPoint(MousePosition))
				{
					return a;
				}
			}
			return -1;
		}

		private void ResetMoving()
		{
			if (_indexDragButton >= 0)
			{
					_buttons[_order[_indexDragButton]].Position = new Control.ScaleValue(Control.ScaleType.Pixel, _buttonPositions[_indexDragButton]);
					_buttons[_order[_indexDragButton]].TopMost = false;
					_indexDragButton = -1;
			}
			// Runs only when a slide is interrupted mid-way, putting every queued flask back in
			// its unshifted slot.
			if (_buttonsToMove.Count > 0 && _moveTime > 0)
			{
				foreach (int index in _buttonsToMove)
				{
					_buttons[_order[index]].Position = new Control.ScaleValue(Control.ScaleType.Pixel, _buttonPositions[index]);
				}
				_buttonsToMove.Clear();
				_moveTime = 0;
			}
			TestForComplite();
		}
	}
}
