/*
 * Runs a timing puzzle built on PuzzleTemplate. Start sets an arrow bouncing along a scale, and OK
 * stops it. If the arrow sits inside the target zone shown at that moment, a bubble appears and
 * the next target is set up with a faster arrow; otherwise a retry hint appears. OnTick moves the
 * arrow while it is running and sways the two hand images sideways. After five successful stops,
 * when bubble goes above 4, the puzzle reports completion.
 */
using System;

using Engine;
using Engine.UISystem;
using Engine.MathEx;
using Engine.MapSystem;

namespace Game
{
    public class KislorodWindow : PuzzleTemplate
    {
        /// <summary>
        /// Hand0's position when the puzzle is attached. Both hands sway around its X.
        /// </summary>
        Control.ScaleValue handOrigPos;

        /// <summary>
        /// True between Start and OK. OnTick moves the arrow only while it is set.
        /// </summary>
        bool coocking = false;

        Control arrow = null;
        Control shkala = null;
        Control finish = null;
        Control hand0 = null;
        Control hand1 = null;

        /// <summary>
        /// The X range allowed for the arrow's left edge, so the arrow stays on the scale.
        /// </summary>
        Engine.MathEx.Range big_range;
        /// <summary>
        /// The hit window around the current Finish marker, set by RecalcFinish.
        /// </summary>
        Engine.MathEx.Range small_range;

        /// <summary>
        /// Base arrow speed in position units per second, raised for each new target.
        /// </summary>
        int speed = 300;
        /// <summary>
        /// The arrow's current signed velocity. Its sign flips each time the arrow reaches an end
        /// of the scale.
        /// </summary>
        int dir = 300;

        /// <summary>
        /// Counts successful stops and picks which Finish and Bubble controls are used next.
        /// </summary>
        int bubble = 0;

        /// <summary>
        /// Phase of the hand sway, advanced in OnTick.
        /// </summary>
        float angle = 0;

        public KislorodWindow()
        {
            resourceName = "Gui\\MyGUI\\KislorodPuzzle.gui";
        }

        protected override void OnAttach()
        {
            base.OnAttach();

            ((Button)window.Controls["Start"]).Click += new Button.ClickDelegate(ClickFire);
            ((Button)window.Controls["Ok"]).MouseDown += new Control.MouseButtonDelegate(ClickOK);


            arrow = window.Controls["Strelka"];
            shkala = window.Controls["Shkala"];
            hand0 = window.Controls["Hand0"];
            hand1 = window.Controls["Hand1"];
            if (hand0 != null)
            {
                handOrigPos = hand0.Position;
            }

            if (shkala != null && arrow != null)
            {
                big_range.Minimum = shkala.Position.Value.X;
                // Taking away the arrow width keeps its right edge on the scale. For example, a
                // scale at X 0.2 that is 0.5 wide, with an arrow 0.02 wide, gives a range of 0.2
                // to 0.68.
                big_range.Maximum = big_range.Minimum + shkala.Size.Value.X - arrow.Size.Value.X;
            }

            RecalcFinish(bubble);
            ShowError(false);
        }

        /// <summary>
        /// Hides the old target and shows "Finish&lt;a_value&gt;". The hit window then runs from
        /// half an arrow width left of that marker to the marker's right edge. If no such control
        /// exists, finish becomes null and the previous window is kept. Speed rises by 50 per
        /// target, from 300 for Finish0 up to 500 for Finish4.
        /// </summary>
        void RecalcFinish(int a_value)
        {
            // hide previous finish
            if (finish != null)
            {
                finish.Visible = false;
            }

            finish = window.Controls["Finish" + a_value.ToString()];
            if (finish != null && arrow != null)
            {
                finish.Visible = true;
                small_range.Minimum = finish.Position.Value.X - arrow.Size.Value.X / 2.0f;
                small_range.Maximum = finish.Position.Value.X + finish.Size.Value.X;
            }

            speed = 300 + a_value * 50;
        }

        bool IsBubbleReady()
        {
            if (arrow != null && shkala != null)
            {
                Control.ScaleValue pos = arrow.Position;
                Vec2 v = pos.Value;

                // Both tests are strict, so an arrow exactly on a bound counts as a miss.
                if (v.X > small_range.Minimum && v.X < small_range.Maximum)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Puts the arrow back at the left end of the scale, moving right at the current speed.
        /// </summary>
        protected override void Reset()
        {
            base.Reset();

            Control.ScaleValue pos = arrow.Position;
            Vec2 v = pos.Value;
            v.X = big_range.Minimum;
            dir = speed;
            pos.Value = v;
            arrow.Position = pos;
        }

        void ClickFire(Object sender)
        {
            TestForAvatarDialog();
            if( !enabled )
                return ;
            // Hand1 is shown while the arrow runs, and hand0 is shown at rest.
            hand1.Visible = true;
            hand0.Visible = false;
            coocking = true;
            Reset();
            ShowError(false);
        }

        void ClickOK(Control sender, Engine.EMouseButtons button)
        {
            TestForAvatarDialog();
            if (!enabled)
                return;
            hand1.Visible = false;
            hand0.Visible = true;
            // OK pressed without a running arrow only swaps the hands back.
            if (coocking)
            {
                coocking = false;
                if (IsBubbleReady())
                {
                    // The bubble index is read before it is incremented, so the first success
                    // shows Bubble0 and moves the target to Finish1.
                    ShowControl(window.Controls["Bubble" + bubble.ToString()]);
                    RecalcFinish(++bubble);
                    TestForComplite();
                }
                else
                {
                    ShowError(true);
                }
                // The arrow is reset after a hit or a miss, so the next Start begins from the
                // left.
                Reset();
            }

        }

        protected bool TestForComplite()
        {
            if (bubble > 4)
            {
                hand1.Visible = false;
                hand0.Visible = false;
                PuzzleComplete(1);
                return true;
            }

            return false;
        }

        protected override void OnTick(float delta)
        {
            base.OnTick(delta);
            if (!enabled)
                return;
            if (hand0 != null && hand1 != null)
            {
                // The phase grows by 6 radians per second. Both hands get the same X, within 6
                // units either side of the original position.
                angle += delta * 6;

                Control.ScaleValue hand0pos = hand0.Position;
                Vec2 v = hand0pos.Value; 
                v.X = handOrigPos.Value.X + MathFunctions.Sin(angle) * 6;
                hand0pos.Value = v;
                hand0.Position = hand0pos;

                Control.ScaleValue hand1pos = hand1.Position;
                Vec2 v2 = hand1pos.Value;
                v2.X = handOrigPos.Value.X + MathFunctions.Sin(angle) * 6;
                hand1pos.Value = v2;
                hand1.Position = hand1pos;
            }

            if (coocking)
            {
                if (arrow != null && shkala != null)
                {
                    Control.ScaleValue pos = arrow.Position;
                    Vec2 v = pos.Value; 
                    // The arrow moves by velocity times frame time. For example, at 300 with delta
                    // 0.016 it moves 4.8 units.
                    v.X += delta * dir;
                    // An overshoot is clamped to the end and the direction reverses, so the arrow
                    // bounces between the two ends.
                    if (v.X > big_range.Maximum)
                    {
                        v.X = big_range.Maximum;
                        dir = -speed;
                    }
                    if (v.X < big_range.Minimum)
                    {
                        v.X = big_range.Minimum;
                        dir = speed;
                    }

                    pos.Value = v;
                    arrow.Position = pos;
                }
            }
        }

        /// <summary>
        /// Shows either the "Try" or the "ReTry" hint inside "Quest". Both are skipped silently if
        /// they are missing.
        /// </summary>
        void ShowError(bool showError)
        {
            Control Quest = window.Controls["Quest"];
            if (Quest != null)
            {
                Control Try = Quest.Controls["Try"];
                Control ReTry = Quest.Controls["ReTry"];
                if (Try != null)
                    Try.Visible = !showError;
                if (ReTry != null)
                    ReTry.Visible = showError;
            }
        }
    }
}
