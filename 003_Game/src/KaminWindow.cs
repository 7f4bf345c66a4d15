/*
 * A timing puzzle in which "buttonFire" starts a round and OnTick then moves an arrow back and
 * forth across a scale until "buttonOk" stops it. If the arrow is inside the current finish zone,
 * the next bun control is shown, the counter advances, and RecalcFinish picks the next zone with a
 * faster arrow. Otherwise the info text gives way to a reset button. The two hand controls swap
 * visibility between the buttons and sway each tick, and the pot jitters while the arrow is in the
 * zone. OnAttach must run first, because it looks up every control, measures the scale and picks
 * the first zone.
 */
using System;
using System.Drawing.Design;
using Engine.EntitySystem;
using Engine.FileSystem;
using Engine.MapSystem;
using Engine.Utils;
using Engine.Renderer;
using Engine.MathEx;
using Engine.UISystem;

using Engine;
using Engine.MathEx;
using GameEntities;

namespace Game
{
    public class KaminWindow : PuzzleTemplate
    {
        /// <summary>
        /// True from a Fire click until the next OK. It gates arrow movement, the pot jitter and
        /// the evaluation done on OK.
        /// </summary>
        private bool coocking = false;

        /// <summary>
        /// Both hands sway around this X, taken from hand0 only.
        /// </summary>
        private Control.ScaleValue handOrigPos;
        /// <summary>
        /// Base point for the pot jitter. Offsets are recomputed from it each tick, so they never
        /// accumulate.
        /// </summary>
        private Vec2 origKastrulaPos;

        private Control arrow = null;
        private Control shkala = null;
        private Control finish = null;
        private Control kastrula = null;
        private Control hand0 = null;
        private Control hand1 = null;

        /// <summary>
        /// big_range is the X span the arrow's left edge may travel; small_range is the success
        /// zone tested by IsBulkaReady.
        /// </summary>
        private Range big_range;
        private Range small_range;

        /// <summary>
        /// speed is the arrow's speed for the current zone; dir is its signed velocity in units per
        /// second, flipped at each end of big_range.
        /// </summary>
        private int speed = 300;
        private int dir = 300;

        /// <summary>
        /// Count of successful rounds, also used as the suffix of the "Bulka" and "Finish" control
        /// names.
        /// </summary>
        private int bulka = 0;

        private float angle = 0;
        private float swayAngle = 0;

        public KaminWindow()
        {
            resourceName = @"Gui\MyGUI\KaminPuzzle.gui";
        }

        protected override void OnAttach()
        {
            base.OnAttach();

            ((Button)window.Controls["buttonFire"]).Click += new Button.ClickDelegate(ClickFire);
            ((Button)window.Controls["buttonOk"]).MouseDown += new Control.MouseButtonDelegate(ClickOK);

            arrow = window.Controls["Strelka"];
            shkala = window.Controls["Shkala"];
            kastrula = window.Controls["Kastrula"];
            hand0 = window.Controls["Hand0"];
            hand1 = window.Controls["Hand1"];

            if (hand0 != null)
            {
                handOrigPos = hand0.Position;
            }

            if (shkala != null && arrow != null)
            {
                // With the scale at X 100 and width 400 and an arrow of width 20, the range is
                // 100..480, so the arrow's right edge stops at the scale's end.
                big_range.Minimum = shkala.Position.Value.X ;
                big_range.Maximum = big_range.Minimum + shkala.Size.Value.X - arrow.Size.Value.X;

            }

            // Starts with zone "Finish0", since bulka is still 0.
            RecalcFinish(bulka);

            if (kastrula!=null)
            {
                origKastrulaPos = kastrula.Position.Value;
            }
        }

        /// <summary>
        /// Hides the previous zone, shows "Finish" + a_value, and derives its range. With the zone
        /// at X 200 and width 40 and an arrow of width 20, the range is 190..240. If the control is
        /// missing, small_range keeps its old values. The speed goes 300, 350, 400 for zones 0, 1,
        /// 2.
        /// </summary>
        private void RecalcFinish(int a_value)
        {
            if (finish != null)
            {
                finish.Visible = false;
            }

            finish = window.Controls["Finish" + a_value.ToString()];
            if (finish!=null && arrow!=null)
            {
                finish.Visible = true;
                small_range.Minimum = finish.Position.Value.X - arrow.Size.Value.X/2;
                small_range.Maximum = finish.Position.Value.X + finish.Size.Value.X;
            }


            speed = 300 + a_value * 50;
            
        }

        private bool IsBulkaReady()
        {
            if (arrow != null && shkala != null)
            {
                Control.ScaleValue pos = arrow.Position;
                Vec2 vec = pos.Value;

                // Strict bounds, so an arrow exactly on either edge does not count.
                if (vec.X > small_range.Minimum && vec.X < small_range.Maximum)
                {
                    return true;
                }
            }
            return false;
        }

        protected override void Reset()
        {
            base.Reset();
            SetShouldDetach();
            // Closes the window and posts the screen message "wnd:Kamin".
            GameMap.Instance.AddScreenMessage("wnd:Kamin");
        }

        /// <summary>
        /// Puts the arrow at the left end of the scale, moving right at the current zone's speed;
        /// it assumes the arrow exists.
        /// </summary>
        protected void ResetArrow()
        {
            Control.ScaleValue pos = arrow.Position;

            Vec2 vec = pos.Value;
            vec.X = big_range.Minimum;
            dir = speed;
           
            pos.Value = vec;
            arrow.Position = pos;
            
        }

        private void ClickFire(object sender)
        {
            // TestForAvatarDialog runs first and may leave the window disabled, in which case the
            // click does nothing more.
            TestForAvatarDialog();
            if (!enabled) return;
            hand1.Visible = true;
            hand0.Visible = false;
            coocking = true;
            ResetArrow();
        }

        /// <summary>
        /// Wired to MouseDown rather than Click, so any mouse button counts.
        /// </summary>
        private void ClickOK(Control sender, EMouseButtons button)
        {
            TestForAvatarDialog();
            if (!enabled) return;
            hand1.Visible = false;
            hand0.Visible = true;
            
            // Only the first OK after a Fire is judged; later presses just show hand0.
            if (coocking == true)
            {
                coocking = false;

                if (IsBulkaReady())
                {
                    // The bun is shown before the increment, so successes reveal Bulka0, Bulka1,
                    // Bulka2 in order.
                    ShowControl(window.Controls["Bulka" + bulka.ToString()]);
                    bulka++;
                    RecalcFinish(bulka);
                    TestForComplite();
                }
                else
                {
                    // On a miss the round ends, and the info text is replaced with the reset
                    // button.
                    HideControl(Name + "\\Info");
                    ShowControl(Name + "\\ResetButton");
                }
            }
        }

        protected bool TestForComplite()
        {
            // Three successes are needed, since bulka reaches 3 only after Bulka2.
            if (bulka > 2)
            {
                hand1.Visible = false;
                hand0.Visible = false;
                PuzzleComplete(1f);
                return true;
            }
            return false;
        }

        protected override void OnTick(float delta)
        {
            base.OnTick(delta);

            if (!enabled) return;

            if (hand0 != null && hand1 != null)
            {
                // The phase grows 6 radians per second, so both hands swing 6 units either side of
                // handOrigPos about once per second (2π/6 ≈ 1.05 s).
                swayAngle += delta * 6;

                Control.ScaleValue pos0 = hand0.Position;
                Vec2 v0 = pos0.Value;
                v0.X = handOrigPos.Value.X + MathFunctions.Sin(swayAngle)*6;
                pos0.Value = v0;
                hand0.Position = pos0;

                Control.ScaleValue pos1 = hand1.Position;
                Vec2 v1 = pos1.Value;
                v1.X = handOrigPos.Value.X + MathFunctions.Sin(swayAngle) * 6;
                pos1.Value = v1;
                hand1.Position = pos1;
            }

            if (coocking)
            {

                if (arrow != null && shkala != null)
                {
                    Control.ScaleValue pos = arrow.Position;
                    Vec2 vec = pos.Value;
                    
                    vec.X += delta * dir;
                    // An overshoot is clamped to the end, and the direction is reversed at the
                    // current speed.
                    if (vec.X > big_range.Maximum)
                    {
                        vec.X = big_range.Maximum;
                        dir = -speed;
                    }

                    if (vec.X < big_range.Minimum)
                    {
                        vec.X = big_range.Minimum;
                        dir = speed;
                    }
                    pos.Value = vec;
                    arrow.Position = pos;
                }

                if (IsBulkaReady())
                {
                    angle += delta * 20;
                    if (kastrula != null)
                    {
                        Control.ScaleValue pos = kastrula.Position;
                        Vec2 vec = pos.Value;
                        
                        // A new random offset from the stored base each tick makes the pot shake
                        // for as long as the arrow is in the zone.
                        vec.X = origKastrulaPos.X + World.Instance.Random.NextFloatCenter();
                        vec.Y = origKastrulaPos.Y + World.Instance.Random.NextFloatCenter();

                        pos.Value = vec;
                        kastrula.Position = pos;

                    }
                }
            }
        }

    }
}
