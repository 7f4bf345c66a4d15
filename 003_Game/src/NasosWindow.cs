/*
 * Runs a sliding-tile pipe puzzle. A clicked "Piece…" control slides into the empty "PieceHelper"
 * slot if it lies within 41 units of it. OnAttach first scrambles the board with 250 passes of
 * instant swaps between the helper and each adjacent piece. A click starts a half-second animation
 * kept in srcPos, destPos, coef and controlledItem, and further clicks are ignored while it runs.
 * When the animation ends, connectivity is rebuilt by flooding outward from "PieStart" through
 * pieces whose direction bits join up, reached pieces are tinted red, and the puzzle completes
 * once every "PiecFinish…" control is reached.
 */
using System;
using Engine;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.SoundSystem;
using Engine.UISystem;
using Engine.Renderer;
using Engine.MapSystem;

namespace Game
{
	/// <summary>
	/// Defines a GUI control.
	/// </summary>
	public class NasosWindow : PuzzleTemplate
    {
        Vec2 srcPos;
        Vec2 destPos;


        /// <summary>
        /// Direction bits, combined in each piece's Text as a decimal number; for example, "5"
        /// means Up plus Right.
        /// </summary>
        int Up = 1;
        int Left = 2;
        int Right = 4;
        int Down = 8;
        


        Control helperItem = null;
        Control controlledItem = null;
        float coef = 0;

		/////////////////////////////////////////
		//Control methods and properties

		public NasosWindow()
        {
            resourceName = "Gui\\MyGUI\\NasosPuzzle.gui";
		}
        /// <summary>
        /// Name is set to the resource string, and the Controls[Name] lookups depend on it.
        /// </summary>
        public NasosWindow(string a_resource)
        {
            resourceName = resourcePath + a_resource;
            Name = a_resource;
        }

		protected override void OnAttach()
		{
			base.OnAttach();

            helperItem = window.Controls["PieceHelper"];

            foreach(Control control in Controls[Name].Controls)
			{
				if (control.Name.StartsWith("Piece"))
				{
					control.MouseDown += delegate(Control sender, EMouseButtons button) {
						Engine.MathEx.Vec2 pos = Engine.EngineApp.Instance.MousePosition;
						if (GetScreenRectangle().IsContainsPoint(pos))
							if (button == EMouseButtons.Left)
						{
							SwapSafe(helperItem, sender);
						}
						
					
					};
				}

			}



            

            // Each pass tries the helper against every piece in child order, but Swap acts only on
            // pieces within 41 units. The helper therefore moves one neighbour at a time, and the
            // scramble depends on child order, not on chance.
            for (int i =0 ;i < 250; i++)
            {
				foreach (Control control in Controls[Name].Controls)
				{
					if (control.Name.StartsWith("Piece"))
                    {
                    if (control == helperItem)
                            continue;
                        Swap(helperItem, control);
                    }
                }
            }


            EnableGears();
		}


        /// <summary>
        /// The helper jumps at once to the clicked piece's old spot. OnTick then animates the piece
        /// from there (srcPos) to the helper's old spot (destPos).
        /// </summary>
        protected void SwapSafe(Control a_control1, Control a_control2)
        {
            if (controlledItem != null)
                return;
			Control.ScaleValue p1 = a_control1.Position;
			Control.ScaleValue p2 = a_control2.Position;
			Vec2 vc1 = p1.Value; Vec2 vc2 = p2.Value;
			if ((vc2 - vc1).Length() < 41f)
			{
                srcPos = a_control2.Position.Value;
                destPos = a_control1.Position.Value;
                coef = 0;
                controlledItem = a_control2;
				a_control1.Position = a_control2.Position;
			}
		}
        /// <summary>
        /// Swaps instantly, with no animation; the scramble uses it while controlledItem is still
        /// null.
        /// </summary>
        protected void Swap(Control a_control1, Control a_control2)
        {
			if (controlledItem != null)
				return;
			Control.ScaleValue p1 = a_control1.Position;
			Control.ScaleValue p2 = a_control2.Position;
			Vec2 vc1 = p1.Value; Vec2 vc2 = p2.Value;
			if ((vc2 - vc1).Length() < 41f)
			{
				a_control1.Position = a_control2.Position;
                a_control2.Position = p1;
			}
		}
        protected bool TestForComplite()
        {

            bool complite = true;
            foreach (Control control in Controls[Name].Controls)
            {
                if (control.Name.StartsWith("PiecFinish"))
                {
                    if (!control.Enable)
                    {
                        complite = false;
                    }
                }
            }

            if (complite)
            {
                PuzzleComplete();
            }
            return complite;
        }

        /// <summary>
        /// Two pieces connect only when they are within 41 units and control1 opens towards
        /// control2 while control2 opens back towards control1. Text must be empty or an integer,
        /// since int.Parse throws otherwise. For example, typeA 4 (Right) at X 100 and typeB 2
        /// (Left) at X 140 are 40 apart and connect through the third test.
        /// </summary>
        protected bool TestGearToEnable(Control control1, Control control2)
        {
			if (control1 == null)
				return false;
			if (control2 == null)
				return false;
			
            if(control1 == control2)
            
                return false;

             Control.ScaleValue p1 = control1.Position;
			Control.ScaleValue p2 = control2.Position;
			Vec2 vc1 = p1.Value; Vec2 vc2 = p2.Value;
			if ((vc2 - vc1).Length() < 41f)
            {
                if (control1.Text.Length == 0)
                    return false;
                if (control2.Text.Length == 0)
                    return false;

                int typeA = int.Parse(control1.Text);
                int typeB = int.Parse(control2.Text);

                if( ((typeA & Up) == Up) && (vc1.Y > vc2.Y) && ((typeB & Down) == Down))
                {
                    return true;
                }
                if( ((typeA & Left) == Left) && (vc1.X > vc2.X) && ((typeB & Right) == Right))
                {
                    return true;
                }
                if( ((typeA & Right) == Right) && (vc1.X < vc2.X) && ((typeB & Left) == Left))
                {
                    return true;
                }
                if( ((typeA & Down) == Down) && (vc1.Y < vc2.Y) && ((typeB & Up) == Up))
                {
                   
                    return true;
                }

            
            }
            return false;

        }


        /// <summary>
        /// Clears every enabled flag before flooding, so pieces cut off by the last move lose their
        /// enabled state.
        /// </summary>
        protected void EnableGears()
        {
            ResetGears();
            EnableGears(Controls[Name + "\\PieStart"]);
        }

        protected void EnableGears(Control control)
        {
            foreach (Control neighbour in Controls[Name].Controls)
            {

                // "Pie" matches PieStart, Piece and PiecFinish controls alike. The Enable check
                // below stops the depth-first recursion from visiting a piece twice.
                if (neighbour.Name.StartsWith("Pie"))
                {
                    if (TestGearToEnable(control,neighbour))
                    {
                        if(neighbour.Enable == false)
                        {
                            neighbour.Enable = true;

                            neighbour.ColorMultiplier = new ColorValue(1, 0, 0);
                            EnableGears(neighbour);
                        }
                    }
                }

            }
        }

        protected void ResetGears()
        {
            foreach (Control control in Controls[Name].Controls)
            {
                // "Piec" excludes PieStart, the source of the flood, which is never reset here.
                if (control.Name.StartsWith("Piec"))
                {
                    control.Enable = false;
                    control.ColorMultiplier = new ColorValue(1, 1, 1);
                }

            }
        }

		protected override void OnTick(float delta)
		{
            base.OnTick(delta);

            if(controlledItem != null)
            {
                // coef climbs at 2 per second and is clamped to exactly 1, so the == 1 test below
                // ends the move after about half a second.
                coef += delta*2;
                if(coef > 1)
                {
                    coef = 1;
                }
                Vec2 newPos = Vec2.Lerp(srcPos, destPos, coef);


                Control.ScaleValue p = controlledItem.Position;
                p.Value = newPos;
                controlledItem.Position = p;


                // Gears and completion are checked only once the piece has landed, so the result
                // reflects its final position.
                if(coef==1)
                {
                    controlledItem = null;
                    EnableGears();
                    TestForComplite();
                }
            }

		}		

	}
}
