/*
 * Runs a sliding gear puzzle on top of the base puzzle window, where controls whose names start
 * with Piece trade places with the PieceHelper control when they are close to it. On attach the
 * layout is shuffled by repeated instant swaps, and then gears are linked outward from PieStart. A
 * click on a nearby piece starts a slide that OnTick animates; when the slide ends, the gear chain
 * is rebuilt and completion is tested. Each tick all enabled gears spin, with linked neighbours
 * turning in opposite directions, and the puzzle completes once every PiecFinish control is
 * enabled.
 */
using System;
using Engine;
using Engine.SoundSystem;
using Engine.UISystem;
using Engine.MathEx;

namespace Game
{
    public class ShesterniWindow : PuzzleTemplate
    {
        public ShesterniWindow()
        {
            resourceName = @"Gui\MyGUI\ShturvalPuzzle.gui";
        }
        public ShesterniWindow(string a_resource)
		{
            resourceName = resourcePath + a_resource;
            Name = a_resource;
		}
        protected override void OnAttach()
        {
            base.OnAttach();

            // Controls[Name] is the loaded layout, because the base OnAttach renamed this control
            // after it.
            helperItem = window.Controls[@"PieceHelper"];
            foreach (Control control in Controls[Name].Controls)
            {
                if (control.Name.StartsWith(@"Piece"))
                {
                    control.MouseDown += (sender, button) =>
                        {
                            Vec2 mousePos = EngineApp.Instance.MousePosition;
                            // The cursor test uses this window's rectangle, and SwapSafe then
                            // decides by distance whether the clicked piece may move.
                            if (GetScreenRectangle().IsContainsPoint(mousePos))
                                if (button == EMouseButtons.Left)
                                {
                                    SwapSafe(helperItem, sender);
                                }
                        };
                }
            }
            // Shuffle: 250 passes, each swapping the helper instantly with every piece within 40
            // units of it at that moment; the helper itself is skipped because it also starts with
            // Piece.
            for (int i = 0; i < 250; ++i)
            {
                foreach (Control control in Controls[Name].Controls)
                {
                    if (control.Name.StartsWith(@"Piece"))
                    {
                        if (control != helperItem)
                        {
                            Swap(helperItem, control);
                        }
                    }
                }
            }
            EnableGears();
        }

        protected void SwapSafe(Control a_control1, Control a_control2)
        {
            if (controlledItem != null)
                return;
            ScaleValue scValueA = a_control1.Position;
            ScaleValue scValueB = a_control2.Position;
            Vec2 valueA = scValueA.Value;
            Vec2 valueB = scValueB.Value;
            // Only a piece closer than 40 units to the helper moves; clicks on pieces farther away
            // do nothing.
            if ((valueB - valueA).Length() < 40.0f)
            {
                srcPos = a_control2.Position.Value;
                destPos = a_control1.Position.Value;
                coef = 0;
                controlledItem = a_control2;
                // The helper jumps to the piece's spot at once, while the piece itself is animated
                // in OnTick from srcPos to the helper's old spot.
                a_control1.Position = a_control2.Position;
            }
        }

        protected void Swap(Control a_control1, Control a_control2)
        {
            if (controlledItem != null)
                return;
            ScaleValue scValueA = a_control1.Position;
            ScaleValue scValueB = a_control2.Position;
            Vec2 valueA = scValueA.Value;
            Vec2 valueB = scValueB.Value;
            if ((valueB - valueA).Length() < 40.0f)
            {
                ScaleValue t = a_control1.Position;
                a_control1.Position = a_control2.Position;
                a_control2.Position = t;
            }
        }

        protected bool TestForComplite()
        {
            // With no PiecFinish controls the result is true, so the puzzle completes.
            bool allFinished = true;
            // A PiecFinish control counts only once EnableGears has enabled it by linking it into
            // the chain from PieStart.
            foreach (Control control in Controls[Name].Controls)
            {
                if (control.Name.StartsWith(@"PiecFinish"))
                {
                    if (!control.Enable)
                    {
                        allFinished = false;
                    }
                }
            }

            if (allFinished)
            {
                PuzzleComplete();
            }
            return allFinished;
        }

        /// <summary>
        /// Two distinct gears mesh when their positions lie less than 49 units apart; a null or
        /// identical pair never does.
        /// </summary>
        protected bool TestGearToEnable(Control a_control1, Control a_control2)
        {
            if (a_control1 == null)
                return false;
            if (a_control2 == null)
                return false;
            if (a_control1 == a_control2)
                return false;

            ScaleValue valueA = a_control1.Position;
            ScaleValue valueB = a_control2.Position;
            Vec2 a = valueA.Value;
            Vec2 b = valueB.Value;
            if ((b - a).Length() < 49.0f)
            {
                return true;
            }

            return false;
        }
        
        protected void EnableGears()
        {
            // ResetGears clears only controls starting with Piec, which excludes PieStart, so the
            // start gear keeps its own Enable and Text.
            ResetGears();
            EnableGears(Controls[Name + @"\PieStart"]);
        }
        /// <summary>
        /// Depth-first spread: a neighbour is enabled only if it was disabled and has children, and
        /// that check also stops the recursion from revisiting gears. A neighbour of a gear not
        /// marked CW gets CW, while a neighbour of a CW gear keeps the empty Text from ResetGears,
        /// so linked gears alternate direction.
        /// </summary>
        protected void EnableGears(Control a_control)
        {
            foreach (Control control in Controls[Name].Controls)
            {
                if (control.Name.StartsWith(@"Pie"))
                {
                    if (TestGearToEnable(a_control, control))
                    {
                        if ((!control.Enable) && (control.Controls.Count > 0))
                        {
                            control.Enable = true;
                            if (a_control.Text != @"CW")
                            {
                                control.Text = @"CW";
                            }
                            EnableGears(control);
                        }
                    }
                }
            }
        }

        protected void ResetGears()
        {
            foreach (Control control in Controls[Name].Controls)
            {
                if (control.Name.StartsWith(@"Piec"))
                {
                    control.Enable = false;
                    control.Text = @"";
                }
            }
        }
        float angle = 0;
        protected void RotateGears(float delta)
        {
            // The angle grows by 50 per unit of delta; for example, at angle 100 a CW gear is
            // drawn at 100 and any other enabled gear at -122.5.
            angle += delta * 50;

            foreach (Control control in Controls[Name].Controls)
            {
                if (control.Name.StartsWith(@"Pie"))
                {
                    if (control.Controls.Count > 0)
                    {
                        // The pivot is the centre of the first child's screen rectangle, and that
                        // child is the part that gets rotated.
                        Rect r = control.Controls[0].GetScreenRectangle();
                        Vec2 pos = 0.5f * (r.Minimum + r.Maximum);
                        // The sliding piece and all disabled gears are held at angle 0.
                        if (control.Enable)
                        {
                            if (control != controlledItem)
                            {
                                if (control.Text == @"CW")
                                {
                                    ((ControlEx)control.Controls[0]).Rotate(angle, pos);
                                }
                                else
                                {
                                    ((ControlEx)control.Controls[0]).Rotate(-angle - 22.5f, pos);
                                }
                            }
                            else
                            {
                                ((ControlEx)control.Controls[0]).Rotate(0, pos);
                            }
                        }
                        else
                        {
                            ((ControlEx)control.Controls[0]).Rotate(0, pos);
                        }
                    }
                }
            }
        }

		protected override void OnTick(float delta)
        {
            base.OnTick(delta);

            RotateGears(delta);

            if (controlledItem != null)
            {
                // coef rises by 2 per unit of delta and is clamped to 1, so a slide lasts 0.5
                // units; at delta 0.1 it takes five ticks.
                coef += delta * 2f;
                if (coef > 1)
                {
                    coef = 1;
                }
                Vec2 pos = Vec2.Lerp(srcPos, destPos, coef);
                Control.ScaleValue position = controlledItem.Position;
                position.Value = pos;
                controlledItem.Position = position;

                // After clamping, coef equals 1 exactly; this ends the slide, allows swaps again,
                // relinks the gears from the new layout and tests for completion.
                if (coef == 1)
                {
                    controlledItem = null;
                    EnableGears();
                    TestForComplite();
                }
            }
        }

        private Vec2 srcPos;
        private Vec2 destPos;

        private Control helperItem = null;
        /// <summary>
        /// Non-null while a piece slides; it blocks Swap and SwapSafe and holds that piece's gear
        /// at angle 0.
        /// </summary>
        private Control controlledItem = null;
        private float coef = 0;
    }
}
