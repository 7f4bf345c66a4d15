/*
 * Drag-and-drop code puzzle. A left press on an enabled "Number" control picks it up, OnRenderUI
 * keeps it centred on the cursor, and releasing the left button drops it. A drop inside the zone
 * around the matching "z"-prefixed target snaps it there, disables it and sets the matching
 * "c"-prefixed control's colour multiplier to white. Any other drop returns it to where it was
 * picked up. The puzzle completes once no Number control is still enabled.
 */
namespace Game
{
	using System;
	using Engine;
	using Engine.Renderer;
	using Engine.UISystem;
	using Engine.Utils;
	using Engine.MapSystem;
	using Engine.MathEx;

	public class RobotCodeWindow : PuzzleTemplate
	{
		public RobotCodeWindow()
		{
			resourceName = "Gui\\MyGUI\\RobotCodePuzzle.gui";
		}

		/// <summary>
		/// Position of the item at pickup, restored when the drop misses its target.
		/// </summary>
		Control.ScaleValue memPos;

		Control attachedItem = null;

		protected override void OnAttach() 
		{
			base.OnAttach();
			foreach (Control ctrl in base.Controls[Name].Controls)
			{
				if (ctrl.Name.StartsWith("Number"))
				{
					ctrl.MouseDown += delegate (Control sender, EMouseButtons button)
					{
						if (MouseLeftClickTest(sender, button))
						{
							if (attachedItem == null)
							{
								// Placed numbers are disabled, so they cannot be picked up again.
								if (sender.Enable)
								{
									attachedItem = sender;
									// Bringing the item to front and setting TopMost make it draw
									// above the other controls while it is dragged.
									base.Controls[Name].Controls.BringToFront(attachedItem);
									attachedItem.TopMost = true;
									memPos = attachedItem.Position;
								}
							}
						}

					};
				}
			}
		}

		protected void TestForPlacement()
		{
			if (attachedItem != null)
			{
				string nameZ = "z" + attachedItem.Name;
				string nameC = "c" + attachedItem.Name;
				Control ctrlZ = base.Controls[Name + "\\" + nameZ];
				Control ctrlC = base.Controls[Name + "\\" + nameC];
				Control ctrlH = base.Controls[Name + "\\Helper"];
				Vec2 dropPoint = attachedItem.Position.Value;
				bool allow = false;
				// If Helper or the target control is missing, neither branch runs and the item
				// stays where it was released.
				if (ctrlH != null && ctrlZ != null)
				{
					// Helper is moved to the target's position, switched to percent units and
					// shifted back by half its size. Its screen rectangle then serves as the
					// tolerance zone for the drop point.
					ctrlH.Position = ctrlZ.Position;
					Control.ScaleValue helperPos = ctrlH.Position;
					var helperSize = ctrlH.Size;
					helperPos.Type = Control.ScaleType.Percents;
					helperPos.Value = helperPos.Value - helperSize.Value * 0.5f;
					ctrlH.Position = helperPos;
					if (ctrlH.GetScreenRectangle().IsContainsPoint(dropPoint))
					{
						attachedItem.Position = ctrlZ.Position;
						attachedItem.Enable = false;
						attachedItem.TopMost = false;
						// The just-placed item was disabled one line earlier, so it already counts
						// toward completion.
						if (TestForComplite())
						{
							PuzzleComplete();
						}
						if (ctrlC != null)
						{
							ctrlC.ColorMultiplier = new ColorValue(1, 1, 1);
						}
					}else
					{
						attachedItem.Position = memPos;
					}
				}
			}
		}

		protected override void OnRenderUI(GuiRenderer renderer)
		{
			base.OnRenderUI(renderer);
			if (attachedItem != null)
			{
				// Runs every frame while dragging and places the item in pixels so that its centre
				// sits under the cursor.
				Vec2 size = attachedItem.GetScreenSize();
				Vec2 destPos = EngineApp.Instance.MousePosition;
				Control.ScaleValue newPos = default(Control.ScaleValue);
				newPos.Value = destPos - size * 0.5f;
				newPos.Type = Control.ScaleType.Pixels;
				attachedItem.Position = newPos;
			}
		}
		protected override bool OnMouseUp(EMouseButtons button)
		{
			switch (button)
			{
			case EMouseButtons.Left:
				if (attachedItem != null)
				{
					// Placement is tested before attachedItem is cleared, because TestForPlacement
					// reads it.
					TestForPlacement();
					attachedItem.TopMost = false;
					attachedItem = null;
				}
				break;

			case EMouseButtons.Right:
				break;
			}
			return base.OnMouseUp(button);
		}

		/// <summary>
		/// True when every Number control is disabled, which includes the case where there are no
		/// Number controls.
		/// </summary>
		protected bool TestForComplite()
		{
			bool complete = true;
			foreach (Control ctrl in base.Controls[Name].Controls)
			{
				if (ctrl.Name.StartsWith("Number"))
				{
					if (ctrl.Enable)
					{
						complete = false;
					}
				}
			}
			return complete;
		}

		protected override void OnTick(float delta)
		{
			base.OnTick(delta);
			if (!enabled)
			{
			}
		}
	}
}
