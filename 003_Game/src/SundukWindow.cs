/*
 * Ring puzzle of pieces named Piece1 to Piece6. Each piece carries a three-letter edge code in its
 * Text and a RotateCenter child whose Text stores the piece's total rotation in degrees. A click
 * turns a piece by ±120 degrees: Rotate updates both texts at once and marks the piece as
 * controlledItem, and OnTick animates the turn over half a unit of delta. Further clicks are
 * ignored until the animation ends, and completion is checked afterwards. Shown scrambles the ring
 * with random instant turns. The puzzle is solved when each piece's last letter equals the next
 * piece's first, wrapping from Piece6 back to Piece1.
 */
#region Using Directives

using System;
using Engine;
using Engine.MathEx;
using Engine.EntitySystem;
using Engine.UISystem;

#endregion

namespace Game
{
    public class SundukWindow : PuzzleTemplate
    {
        /// <summary>
        /// controlledItem is the piece being animated, and while it is set, clicks are ignored.
        /// coef is the animation progress from 0 to 1 between oldAngle and newAngle.
        /// </summary>
        Control controlledItem = null;
        float coef = 0.0f;
        float oldAngle = 0.0f;
        float newAngle = 0.0f;

        //=========================================================================================
        public SundukWindow()
        {
            resourceName = "Gui\\MyGUI\\SundukPuzzle.gui";
        }

        //=========================================================================================
        public SundukWindow(string a_resource)
        {
            resourceName = resourcePath + a_resource;
            // Name is set to the resource string, and the rest of the class finds its layout
            // through Controls[Name].
            Name = a_resource;
        }

        //=========================================================================================
        protected override void OnAttach()
        {
            base.OnAttach();

            foreach (Control control in Controls[Name].Controls)
            {
                if (control.Name.StartsWith("Piece") == true)
                {
                    control.MouseDown += delegate(Control sender, EMouseButtons button)
                    {
                        Vec2 point = EngineApp.Instance.MousePosition;

                        if (GetScreenRectangle().IsContainsPoint(point))
                        {
                            if (controlledItem == null)
                            {
                                if (button == EMouseButtons.Left)
                                {
                                    Rotate(sender, 120.0f);
                                }
                                else if (button == EMouseButtons.Right)
                                {
                                    Rotate(sender, -120.0f);
                                }
                            }
                        }
                    };
                }
            }

            Button closeButton = (Button)window.Controls["Close"];
            if (closeButton != null)
            {
                closeButton.Click += delegate(Button sender)
                {
                    // Closing turns every piece back to zero degrees instantly, which also cancels
                    // any running animation.
                    BeforeClose();
                };
            }
        }

        //=========================================================================================
        protected override void Shown()
        {
            // 250 passes each turn every piece instantly by +120 or -120 at random. Letter codes
            // and stored angles change together, so the scramble can be undone by turning pieces.
            for (int i = 0; i < 250; i++ )
            {
                foreach (Control control in Controls[Name].Controls)
                {
                    if (control.Name.StartsWith("Piece") == true)
                    {
                        if (Utilites.GetRandomNumber(-1.0f, 1.0f) > 0.0f)
                        {
                            FastRotate(control, 120.0f);
                        }
                        else
                        {
                            FastRotate(control, -120.0f);
                        }
                    }
                }
            }

            // If the scramble happens to leave the ring solved, the puzzle completes immediately.
            TestForComplite();
        }

        //=========================================================================================
        protected void BeforeClose()
        {
            foreach (Control control in Controls[Name].Controls)
            {
                if (control.Name.StartsWith("Piece") == true)
                {
                    Control rotateCenter = control.Controls["RotateCenter"];
                    if (rotateCenter == null)
                    {
                        // A piece without RotateCenter stops the loop, so later pieces are left as
                        // they are.
                        break;
                    }

                    oldAngle = float.Parse(rotateCenter.Text);
                    // Turning by minus the stored total brings the stored angle back to 0, and
                    // Rotate's modulo keeps the letter code in step. A stored 240 gives a -240
                    // turn, which permutes like +120.
                    FastRotate(control, -1.0f * oldAngle);
                }
            }
        }

        //=========================================================================================
        protected void Rotate(Control a_control, float a_angle)
        {
            Control rotateCenter = a_control.Controls["RotateCenter"];
            if (rotateCenter == null)
            {
                return;
            }

            // The stored total is unbounded, for example 120, then 240, then 360. Only the turn
            // itself, a_angle % 360, decides the letter permutation.
            oldAngle = float.Parse(rotateCenter.Text);
            newAngle = oldAngle + a_angle;
            coef = 0.0f;

            rotateCenter.Text = newAngle.ToString();

            //swap data: one place per 120 degrees, so a whole turn leaves it as it is
            float turn = a_angle % 360.0f;
            // The code "abc" becomes "cab" here and "bca" in the opposite branch, and a turn that
            // is a multiple of 360 leaves it as it is. The Text must have at least three
            // characters.
            if (turn == 120.0f || turn == -240.0f)
            {
                string data = a_control.Text;
                a_control.Text = new string(new char[]{data[2], data[0], data[1]});
            }
            else if (turn == -120.0f || turn == 240.0f)
            {
                string data = a_control.Text;
                a_control.Text = new string(new char[] { data[1], data[2], data[0] });
            }
            // Marking the piece starts OnTick's animation, and FastRotate clears it again straight
            // away.
            controlledItem = a_control;
        }

        //=========================================================================================
        protected void FastRotate(Control a_control, float a_angle)
        {
            Rotate(a_control, a_angle);
            // Rotate has just set controlledItem to a_control, so the final angle is drawn at once
            // around RotateCenter's screen position. Clearing controlledItem afterwards keeps
            // OnTick from animating it.
            Control rotateCenter = controlledItem.Controls["RotateCenter"];
            if (rotateCenter != null)
            {
                Vec2 position = rotateCenter.GetScreenPosition();
                (controlledItem as ControlEx).Rotate(newAngle, position);
            }
            controlledItem = null;
        }

        //=========================================================================================
        protected bool TestForComplite()
        {
            bool complete = true;
            int i = 1;
            // The loop compares Piece1 with Piece2 up to Piece5 with Piece6 and leaves i at 6. The
            // block after it then closes the ring with Piece6 and Piece1, and missing pieces are
            // skipped by the null checks.
            for (; i <= 5; i++)
            {
                Control a = Controls[Name].Controls["Piece" + i];
                Control b = Controls[Name].Controls["Piece" + (i+1)];
                if ((a != null)&&(b != null))
                {
                    if (a.Text[2] != b.Text[0])
                    {
                        complete = false;
                    }
                }
            }
            {
                Control a = Controls[Name].Controls["Piece" + i];
                Control b = Controls[Name].Controls["Piece" + 1];
                if ((a != null) && (b != null))
                {
                    if (a.Text[2] != b.Text[0])
                    {
                        complete = false;
                    }
                }
            }

            if (complete)
            {
                // Pieces are turned back to zero degrees before completion is reported.
                BeforeClose();
                PuzzleComplete();
            }

            return complete;
        }

        //=========================================================================================
        protected override void OnTick(float delta)
        {
            base.OnTick(delta);

            if (controlledItem != null)
            {
                // coef rises by twice the delta, so a turn lasts half a unit of delta. With
                // oldAngle 120, newAngle 240 and coef 0.25, the piece is drawn at 150.
                coef += delta * 2.0f;
                if (coef > 1.0f)
                {
                    coef = 1.0f;
                }

                float angle = oldAngle + (newAngle - oldAngle) * coef;

                Control rotateCenter = controlledItem.Controls["RotateCenter"];
                if (rotateCenter != null)
                {
                    Vec2 position = rotateCenter.GetScreenPosition();
                    (controlledItem as ControlEx).Rotate(angle, position);
                }

                // The clamp above makes coef exactly 1.0 on the last step, so this comparison ends
                // each animation once and then checks for completion.
                if (coef == 1.0f)
                {
                    controlledItem = null;
                    TestForComplite();
                }
            }
        }
    }
}
