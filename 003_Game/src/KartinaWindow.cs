/*
 * A picture puzzle in which controls whose names contain "_ico" are icons the player picks up with
 * a left click, and OnMouseMove then keeps the held icon centred on the mouse. A left click on the
 * picture control whose name plus "_ico" equals the held icon's name reveals that control, which
 * starts fully transparent, hides the icon and counts a match. The cursor field is the hand shared
 * by the icon handlers, the target handlers and OnMouseMove. Ten matches complete the puzzle, and
 * completing, skipping or closing also fades out the sibling window "KartinaBG". Help, and the H
 * key, flash stars over the first unrevealed target.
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
    public class KartinaWindow : PuzzleTemplate
    {
        /// <summary>
        /// Position of the held icon when it was picked up; a right click restores it.
        /// </summary>
        private Control.ScaleValue origPos;
        /// <summary>
        /// Number of targets matched so far; TestForComplite compares it with 10.
        /// </summary>
        private int items = 0;

        /// <summary>
        /// The icon currently following the mouse, or null.
        /// </summary>
        private Control cursor = null;

        public KartinaWindow()
        {
            resourceName = @"Gui\MyGUI\KartinaPuzzle.gui";
            MouseCover = true;
        }

        protected override void OnAttach()
        {
            base.OnAttach();
            // Opens already at its original position with status shown.
            m_extraPos = m_origPos;
            MoveWindow(0);
            m_status = WindowStatus.WindowShown;

            ColorMultiplier = new ColorValue(1, 1, 1);

            foreach (var c in Controls["KartinaPuzzle"].Controls)
            {
                if (c.Name.Contains("_ico"))
                {
                    ColorMultiplier = new ColorValue(1, 1, 1);

                    c.MouseDown += delegate(Control sender, EMouseButtons button)
                    {
                        Vec2 mouse = EngineApp.Instance.MousePosition;
                        if (GetScreenRectangle().IsContainsPoint(mouse)==true)
                        if (EMouseButtons.Left == button)
                        {
                            // A left click is ignored while any icon is held, including a click on
                            // the held icon itself.
                            if (sender == cursor) return;
                            if (cursor != null) return;
                            cursor = sender;
                            origPos = sender.Position;
                            sender.TopMost = true;
                        }
                        // This test lies outside the rectangle check above, so a right click drops
                        // the held icon back wherever the mouse is.
                        if (EMouseButtons.Right == button)
                        {
                            if (cursor != null)
                            {
                                cursor.Position = origPos;
                                cursor.TopMost = false;
                            }
                            cursor = null;
                        }
                    };
                } else
                {
                    // The picture, skip button and background stay visible and get no handler.
                    if (c.Name == "Kartina") continue;
                    if (c.Name == "SkipButton") continue;
                    if (c.Name == "BG") continue;
                    // Zero alpha hides each target until it is matched.
                    c.ColorMultiplier = new ColorValue(1, 1, 1, 0);
                    c.MouseDown += delegate(Control sender, EMouseButtons button)
                    {
                        Vec2 mouse = EngineApp.Instance.MousePosition;
                        if (GetScreenRectangle().IsContainsPoint(mouse) == true) 
                        if (button == EMouseButtons.Left)
                        {
                            if (cursor != null)
                            {
                                // Matching is by name only: a target "Vase" accepts only the icon
                                // "Vase_ico". A wrong icon stays held.
                                string name = sender.Name + "_ico";
                                if (name == cursor.Name)
                                {
                                    sender.ColorMultiplier = new ColorValue(1,1,1);
                                    cursor.Visible = false;
                                    cursor = null;
                                    items++;
                                    TestForComplite();
                                }
                            }
                        }
                    };
                }
            }
            Button but = (Button)window.Controls["Close"];
            if (but != null)
            {
                but.Click += new Button.ClickDelegate(ClickClose);
            }

            Button help = (Button)window.Controls["Help"];
            if (help != null)
            {
                help.Click += new Button.ClickDelegate(ClickHelp);
            }
        }


        protected override void OnMouseMove()
        {
            Vec2 mouse = EngineApp.Instance.MousePosition;
            if (cursor != null)
            {
                // The held icon's top-left corner goes half its screen size away from the mouse,
                // in screen coordinates, so it is centred on the cursor.
                Vec2 size = cursor.GetScreenSize();
                size *= 0.5f;
                cursor.Position = new Control.ScaleValue(Control.ScaleType.Screen, mouse - size);
            }
            base.OnMouseMove();

        }


        protected override void Skip()
        {
            base.Skip();
            // The background window is looked up as the sibling "KartinaBG"; if it is absent or
            // not a PuzzleTemplate, only this window fades.
            PuzzleTemplate parent = Parent.Controls["KartinaBG"] as PuzzleTemplate;
            if (parent != null)
            {
                parent.Status = WindowStatus.WindowFadeOff;
                parent.enabled = false;
            }
            m_status = WindowStatus.WindowFadeOff;
            enabled = false;

        }

        /// <summary>
        /// Escape also routes here with a null sender. Unlike Skip, this reports Name to GameMap as
        /// a closed dialog.
        /// </summary>
        protected override void ClickClose(object sender)
        {
            PuzzleTemplate parent = Parent.Controls["KartinaBG"] as PuzzleTemplate;
            if (parent != null)
            {
                parent.Status = WindowStatus.WindowFadeOff;
                parent.enabled = false;
            }
            m_status = WindowStatus.WindowFadeOff;
            enabled = false;
            GameMap.Instance.OnDialogClosed(Name);
        }
        protected bool TestForComplite()
        {
            // Exactly ten matches are needed. Each target can match only once, because its icon is
            // hidden afterwards.
            if (items == 10)
            {
                PuzzleComplete();
                enabled = false;
                PuzzleTemplate parent = Parent.Controls["KartinaBG"] as PuzzleTemplate;
                if (parent != null)
                {
                    parent.Status = WindowStatus.WindowFadeOff;
                    parent.enabled = false;
                }

            }
            return false;
        }

        protected virtual void ClickHelp(object sender)
        {
            DoHelp();
        }

        /// <summary>
        /// Finds the first control, other than icons, the background and the picture, whose color
        /// multiplier is not (1,1,1), which includes the still-transparent targets.
        /// </summary>
        protected void DoHelp()
        {
            foreach (Control c in Controls["KartinaPuzzle"].Controls)
            {
                if (c.Name.Contains("_ico")) continue;
                if (c.Name == "BG") continue;
                if (c.Name == "Kartina") continue;
                if (c.ColorMultiplier != new ColorValue(1, 1, 1))
                {
                    ColorValue myColor = new ColorValue(1, 1, 1);
                    Vec2 starPos = c.Position.Value;
                    Vec2 halfSize = c.Size.Value;
                    halfSize *= 0.5f;
                    // This makes X = X + halfSize.X - 0.5: with X 0.3 and width 0.2, the result is
                    // 0.3 + 0.1 - 0.5 = -0.1.
                    starPos.X -= 0.5f - halfSize.X;
                    starPos.Y -= 0.5f - halfSize.Y;

                    Control.ScaleValue pos = c.Position;
                    pos.Value = starPos;
                    float t = 0;
                    // Five stars are added with local times 0, -0.25, -0.5, -0.75 and -1, so they
                    // start one after another; each gets a random value from Next(6).
                    for (int i = 0; i < 5; i++)
                    {
                        EffectStar star = new EffectStar(pos, World.Instance.Random.Next(6), myColor);
                        star.localTime = t;
                        star.TopMost = true;
                        t -= 0.25f;
                        window.Controls.Add(star);
                    }
                    // Only one target is highlighted per request.
                    return;
                }
            }
        }

        protected override bool OnKeyDown(KeyEvent e)
        {
            // Escape is handled before the base class, so the base never sees it.
            if (e.Key == EKeys.Escape)
            {
                ClickClose(null);
                return true;
            }

            if (base.OnKeyDown(e)) return true;

            // H is handled only when the base class has not consumed the key.
            if (e.Key == EKeys.H)
            {
                DoHelp();
                return true;
            }
            return false;
        }

        protected override void OnTick(float delta)
        {
            base.OnTick(delta);

            if (!enabled) return;
        }

    }
}
