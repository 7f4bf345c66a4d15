/*
 * Runs a drag-and-drop puzzle. Pressing the left mouse button on an enabled control whose name
 * starts with "Oskolok" picks that control up. OnRenderUI then keeps it centred under the cursor
 * each frame, and releasing the button calls TestForPlacement. A piece dropped over its slot (the
 * control named "z" plus the piece's name) is snapped there, greyed, disabled and hidden, and the
 * slot is shown. attachedItem is the one shared held piece, and the puzzle reports completion once
 * no piece stays enabled.
 */
using System;

using Engine;
using Engine.MapSystem;
using Engine.UISystem;
using Engine.MathEx;

namespace Game
{
	public class DoorWindow : PuzzleTemplate
	{
		/// <summary>
		/// The piece being dragged, or null. At most one piece is held, because a new press is
		/// ignored while this is set.
		/// </summary>
		private Control attachedItem = null;

		public DoorWindow()
		{
			resourceName = "Gui\\MyGUI\\DoorPuzzle.gui";
		}

		public DoorWindow( string a_resource )
		{
			resourceName = resourcePath + a_resource;
		}

		protected override void OnAttach()
		{
			base.OnAttach();
			foreach( Control s in Controls[ Name ].Controls )
			{
				if( s.Name.StartsWith( "Oskolok" ) == true )
				{
					s.MouseDown += delegate( Control sender, EMouseButtons button )
					{
						if( MouseLeftClickTest( sender, button ) == true )
						{
							// Disabled pieces have already been placed, so they cannot be picked
							// up again.
							if( ( attachedItem == null ) && ( sender.Enable == true ) )
							{
								attachedItem = sender;
								Controls[ Name ].Controls.BringToFront( attachedItem );
								attachedItem.TopMost = true;
							}
						}
					};
				}
			}
		}

		protected void TestForPlacement()
		{
			if( attachedItem != null )
			{
				// A piece named "Oskolok3" is matched to the slot "zOskolok3". If that slot or the
				// "Helper" control is missing, nothing happens and the piece stays where it was
				// dropped.
				string slotName = "z" + attachedItem.Name;

				Control placing = Controls[ Name + "\\" + slotName ];
				Control helper = Controls[ Name + "\\Helper" ];

				Vec2 size = GameEngineApp.Instance.ControlManager.GetScreenSize();
				Control.ScaleValue pos = attachedItem.Position;

				// This is the piece's top-left as last written by OnRenderUI, not a fresh cursor
				// reading.
				Vec2 mousePos = pos.Value;

				if( ( helper != null ) && ( placing != null ) )
				{
					helper.Position = placing.Position;

					Control.ScaleValue helpPos, helpSize;
					helpPos = helper.Position;
					helpSize = helper.Size;
					// Helper becomes the hit area for the drop. It is moved to the slot's position
					// and shifted back by half its own size in pixel-centre units, and its screen
					// rectangle is then tested against the piece position.
					helpPos.Type = Control.ScaleType.InPixelCenter;
					helpPos.Value = helpPos.Value - helpSize.Value * 0.5f;

					helper.Position = helpPos;

					if( helper.GetScreenRectangle().IsContainsPoint( mousePos ) == true )
					{
						attachedItem.Position = placing.Position;
						attachedItem.ColorMultiplier = new ColorValue( 0.75f, 0.75f, 0.75f );
						attachedItem.Enable = false;
						placing.Visible = true;
						attachedItem.Visible = false;

						// Completion is checked only after a successful placement.
						if( TestForComplite() == true )
						{
							PuzzleComplete( 1f );
						}
					}
				}
			}
		}

		protected override void OnRenderUI( Engine.Renderer.GuiRenderer renderer )
		{
			base.OnRenderUI( renderer );
			if( attachedItem != null )
			{
				Vec2 pos = attachedItem.GetScreenPosition();
				Vec2 size = attachedItem.GetScreenSize();

				Vec2 mousePos = EngineApp.Instance.MousePosition;
				Control.ScaleValue newPos = new Control.ScaleValue();
				// Subtracting half the size centres the piece on the cursor. For example, a 0.1 by
				// 0.2 piece with the mouse at (0.5, 0.5) gets position (0.45, 0.4).
				newPos.Value = mousePos - size * 0.5f;
				newPos.Type = Control.ScaleType.ViewPort;

				attachedItem.Position = newPos;
			}
		}

		protected override bool OnMouseUp( EMouseButtons button )
		{
			switch( button )
			{
			case EMouseButtons.Left:
				{
					if( attachedItem != null )
					{
						// Placement is tested before the reference is cleared, and the piece is
						// released whether or not it landed on its slot.
						TestForPlacement();
						attachedItem.TopMost = false;
						attachedItem = null;
					}
					break;
				}
			case EMouseButtons.Right:
				{ 
				}
				break;
			}
			return base.OnMouseUp( button );
		}

		protected virtual bool TestForComplite()
		{
			// Stays true unless some "Oskolok" child is still enabled, so it is also true when
			// there are no such children.
			bool res = true;
			foreach( Control s in Controls[ Name ].Controls )
			{
				if( s.Name.StartsWith( "Oskolok" ) == true )
				{
					if( s.Enable == true )
					{
						res = false;
					}
				}
			}
			return res;
		}

		protected override void OnTick( float delta )
		{
			base.OnTick( delta );
			if( !enabled )
			{
			}
		}
	}
}
