/*
 * Runs a sliding puzzle in which the player selects an Ice piece and swaps it with a neighbouring
 * Water piece. OnAttach wires mouse handlers that select a piece and start a swap. OnTick pulses
 * the size of the selected piece and animates the swap. When a swap ends, it floods a red
 * "connected" marking outward from the Exit control through nearby Ice and Olen controls. The
 * puzzle completes once every Olen control is marked. The fields controlledItem, srcItem and
 * destItem carry state between the handlers and the tick.
 */
using System;
using Engine;
using Engine.UISystem;
using Engine.MathEx;

namespace Game
{
	public class OleniWindow : PuzzleTemplate
	{
        /// <summary>
        /// Start positions captured when a swap begins; they stay fixed as the lerp endpoints while
        /// the two controls move.
        /// </summary>
        private Vec2 srcPos;
        private Vec2 destPos;

        private Control helperItem = null;
        /// <summary>
        /// The currently selected Ice piece, or null when nothing is selected.
        /// </summary>
        private Control controlledItem = null;
        /// <summary>
        /// Both are non-null only while a swap animation runs; during that time a left click on Ice
        /// does not change the selection.
        /// </summary>
        private Control srcItem = null;
        private Control destItem = null;

        /// <summary>
        /// Swap animation progress, from 0 at the start to 1 when done.
        /// </summary>
        private float coef = 0;
        /// <summary>
        /// Seconds since the current piece was selected, feeding the cosine pulse in OnTick.
        /// </summary>
        private float angle = 0;

        public OleniWindow()
        {
            resourceName = "Gui\\MyGUI\\OleniPuzzle.gui";
        }

        protected override void OnAttach()
        {
            base.OnAttach();

            helperItem = window.Controls["PieceHelper"];

            foreach (Control control in Controls[Name].Controls)
            {
                if (control.Name.StartsWith("Ice"))
                {
                    control.MouseDown += delegate(Control sender, EMouseButtons button)
                    {
                        Vec2 mPos = EngineApp.Instance.MousePosition;
                        // Clicks count only when the mouse lies inside this window's screen
                        // rectangle.
                        if (GetScreenRectangle().IsContainsPoint(mPos))
                        {
                            if (button == EMouseButtons.Left)
                            {
                                if (srcItem == null &&  destItem == null)
                                {
                                    // The previous selection loses its active look before the new
                                    // piece takes over, so at most one piece pulses.
                                    if (controlledItem != null)
                                    {
                                       Button controlled = (controlledItem as Button);
                                       if(controlled != null)
                                       {
                                           controlled.Active = false;
                                       }
                                    }
                                    
                                    controlledItem = sender;
                                    angle = 0;

                                    Button btn = (controlledItem as Button);
                                    if (btn != null)
                                    {
                                        btn.Active = true;
                                    }
                                }
                            }
                            else if (button == EMouseButtons.Right)
                            {
                                // A right click on any Ice piece clears the selection.
                                Button btn = (controlledItem as Button);
                                if (btn != null)
                                {
                                    btn.Active = false;
                                }

                                controlledItem = null;
                            }
                        }
                    };
                }

                if (control.Name.StartsWith("Water"))
                {
                    control.MouseDown += delegate(Control sender, EMouseButtons button)
                    {
                        Vec2 mPos = EngineApp.Instance.MousePosition;
                        if (GetScreenRectangle().IsContainsPoint(mPos))
                        {
                            if (button == EMouseButtons.Left)
                            {
                                // A click on Water does nothing without a selection; SwapSafe then
                                // checks that the two pieces are adjacent.
                                if (controlledItem != null)
                                {
                                    SwapSafe(controlledItem, sender);
                                }
                            }
                        }
                    };
                }
            }
        }

        protected void EnableIces()
        {
            // Every mark is cleared first, so pieces that lost their connection to Exit go back to
            // white.
            ResetIce();
            EnableIce(Controls[Name + "\\Exit"]);
        }

        protected bool TestIceToEnable(Control a_control1, Control a_control2)
        {
            if (a_control1 == null)
                return false;
            if (a_control2 == null)
                return false;

            if (a_control1 == a_control2)
                return false;

            Control.ScaleValue value1 = a_control1.Position;
            Control.ScaleValue value2 = a_control2.Position;

            Vec2 v1 = value1.Value;
            Vec2 v2 = value2.Value;

            // The 40-unit reach is wider than the 35-unit swap reach. Pieces at (100,100) and
            // (138,100) are 38 apart, so they connect but cannot swap.
            if ((v2 - v1).Length() < 40.0f)
            {
                return true;
            }

            return false;
        }

        protected void EnableIce(Control a_control)
        {
            foreach (Control control in Controls[Name].Controls)
            {
                if (control.Name.StartsWith("Ice") || control.Name.StartsWith("Olen"))
                {
                    if (TestIceToEnable(a_control, control))
                    {
                        // Text doubles as a visited flag. Marked controls are skipped, so the
                        // recursive flood fill visits each control at most once and ends.
                        if (control.Text == "")
                        {
                            control.Text = "1";
                            control.ColorMultiplier = new ColorValue(1, 0, 0);

                            EnableIce(control);
                        }
                    }
                }
            }
        }

        protected void ResetIce()
        {
            // Every Ice and Olen control gets white colour and empty Text, which EnableIce reads
            // as unmarked.
            foreach (Control control in Controls[Name].Controls)
            {
                if (control.Name.StartsWith("Ice") || control.Name.StartsWith("Olen"))
                {
                    control.ColorMultiplier = new ColorValue(1, 1, 1);
                    control.Text = "";
                }
            }
        }

        protected void SwapSafe(Control a_control1, Control a_control2)
        {
            Control.ScaleValue value1 = a_control1.Position;
            Control.ScaleValue value2 = a_control2.Position;

            Vec2 v1 = value1.Value;
            Vec2 v2 = value2.Value;

            // Pieces at (100,100) and (130,100) are 30 apart, so they swap; farther pairs are
            // ignored silently.
            if ((v2 - v1).Length() < 35.0f)
            {
                srcPos = a_control1.Position.Value;
                destPos = a_control2.Position.Value;
                coef = 0;

                srcItem = a_control1;
                destItem = a_control2;

                Button controlled = (controlledItem as Button);
                if (controlled != null)
                {
                    controlled.Active = false;
                }

                // Clearing the selection here also blocks a second Water click, because SwapSafe
                // is only called while controlledItem is set.
                controlledItem = null;
            }
        }

        protected bool TestForComplite()
        {
            bool allReached = true;
            foreach (Control control in Controls[Name].Controls)
            {
                // Only Olen controls decide completion. With no Olen controls at all, allReached
                // stays true and the puzzle completes.
                if (control.Name.StartsWith("Olen"))
                {
                    if (control.Text == "")
                    {
                        allReached = false;
                    }
                }
            }

            if (allReached)
            {
                PuzzleComplete();
                return true;
            }
            else
                return false;
        }

		protected override void OnTick(float delta)
		{
            base.OnTick(delta);

            if (enabled == false)
                return;
            
            Button controlledBtn = (controlledItem as Button);

            if (controlledBtn != null)
            {
                angle += delta;

                // The size is rebuilt each tick from the button's own Size, so the offset does not
                // build up. Cos(3*angle)*3 swings between -3 and +3 units, with a period of about
                // 2.09 seconds.
                float pulse = (float)Math.Cos(3 * angle);

                Control.ScaleValue scale = controlledBtn.Size;
                Vec2 vScale = scale.Value;
                vScale.X += pulse * 3;
                vScale.Y += pulse * 3;
                scale.Value = vScale;

                controlledBtn.ActiveControl.Size = scale;
            }

            if (srcItem != null && destItem != null)
            {
                // Progress advances at twice the frame time, so a swap takes 0.5 seconds. The
                // clamp to 1.0 makes the exact equality check below reliable.
                coef += delta * 2;
                if (coef > 1.0f)
                {
                    coef = 1.0f;
                }

                // The two items move in opposite directions between the same endpoints, so at coef
                // 1 they have traded places.
                Vec2 pos = Vec2.Lerp(srcPos, destPos, coef);
                Control.ScaleValue position = srcItem.Position;
                position.Value = pos;
                srcItem.Position = position;

                pos = Vec2.Lerp(destPos, srcPos, coef);
                position = destItem.Position;
                position.Value = pos;
                destItem.Position = position;

                if (coef == 1.0f)
                {
                    srcItem = null;
                    destItem = null;
                    // The connection marking and the completion check run only after the pieces
                    // reach their final positions, because both read the controls' current
                    // positions.
                    EnableIces();
                    TestForComplite();
                }
            }
		}
	}
}
