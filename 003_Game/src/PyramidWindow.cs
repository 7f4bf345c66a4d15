/*
 * Drag-and-drop puzzle over a shown background. Clicking a Block control hides it and reveals the
 * icon named by the block's Text. A left click on an icon picks it up, and OnMouseMove keeps it
 * centred under the pointer. A right click returns it to where it was taken from, and a left click
 * on the Place whose Text equals the icon's Name accepts it. The handlers share the held icon in
 * cursor, its saved position in origPos and the count of accepted icons in items, and five
 * accepted icons complete the puzzle.
 */
#region Using Directives

using System;
using Engine;
using Engine.Utils;
using Engine.MathEx;
using Engine.EntitySystem;
using Engine.UISystem;

#endregion

namespace Game
{
    public class PyramidWindow : PuzzleTemplate
    {
        Control.ScaleValue origPos;
        int items = 0;
        Control cursor = null;

        //=========================================================================================
        public PyramidWindow()
        {
            resourceName = "Gui\\MyGUI\\PyramidPuzzle.gui";

            MouseCover = true;
        }

        //=========================================================================================
        protected override void OnAttach()
        {
            base.OnAttach();

            ShowBG();

            m_extraPos = m_origPos;
            MoveWindow(0.0f);

            foreach (Control control in Controls[Name].Controls)
            {
                // Names are matched with Contains in this order, so a name containing more than
                // one of Block, Icon and Place gets only the first matching handler.
                if (control.Name.Contains("Block"))
                {
                    control.MouseDown += delegate(Control sender, EMouseButtons button)
                    {
                        Vec2 point = EngineApp.Instance.MousePosition;

                        if (GetScreenRectangle().IsContainsPoint(point))
                        {
                            if (button == EMouseButtons.Left)
                            {
                                if (sender.Enable)
                                {
                                    // Each block can be opened once: it is hidden and disabled,
                                    // then the control named by its Text is shown.
                                    HideControl(sender);
                                    sender.Enable = false;

                                    Control icon = Controls[Name].Controls[sender.Text];
                                    if (icon != null)
                                    {
                                        ShowControl(icon);
                                    }
                                }
                            }
                        }
                    };
                }
                else if (control.Name.Contains("Icon"))
                {
                    control.MouseDown += delegate(Control sender, EMouseButtons button)
                    {
                        Vec2 point = EngineApp.Instance.MousePosition;

                        if (GetScreenRectangle().IsContainsPoint(point))
                        {
                            if (button == EMouseButtons.Left)
                            {
                                // Only one icon can be held at a time. A left click on any icon
                                // while one is carried is ignored.
                                if (sender == cursor)
                                {
                                    return;
                                }

                                if (cursor != null)
                                {
                                    return;
                                }

                                cursor = sender;

                                // The start position is saved so that a right click can put the
                                // icon back. TopMost keeps it drawn over other controls while
                                // dragged.
                                origPos = sender.Position;
                                sender.TopMost = true;
                            }

                            // A right click on any icon returns whichever icon is held, not
                            // necessarily the one clicked.
                            if (button == EMouseButtons.Right)
                            {
                                if (cursor != null)
                                {
                                    cursor.Position = origPos;
                                    cursor.TopMost = false;
                                }
                                cursor = null;
                            }
                        }
                    };
                }
                else if (control.Name.Contains("Place"))
                {
                    control.MouseDown += delegate(Control sender, EMouseButtons button)
                    {
                        Vec2 point = EngineApp.Instance.MousePosition;

                        if (GetScreenRectangle().IsContainsPoint(point))
                        {
                            if ((button == EMouseButtons.Left)&&(sender.Enable))
                            {
                                if (cursor != null)
                                {
                                    string id = sender.Text;
                                    // A place accepts only the icon whose Name equals the place's
                                    // Text. Any other icon stays held.
                                    if(id == cursor.Name)
                                    {
                                        // The place has been transparent since Shown, and full
                                        // alpha reveals it as filled while the accepted icon is
                                        // hidden and released.
                                        sender.ColorMultiplier = new ColorValue(1, 1, 1);
                                        cursor.UserData = WindowStatus.Manual;
                                        cursor.Visible = false;
                                        cursor = null;
                                        items++;

                                        TestForComplite();
                                    }
                                }
                            }
                        }
                    };
                }
            }
        }

        //=========================================================================================
        protected override void Shown()
        {
            // Places are made visible but fully transparent, so their click handlers can fire
            // while they are not seen.
            foreach (Control control in Controls[Name].Controls)
            {
                if (control.Name.Contains("Place"))
                {
                    control.Visible = true;
                    control.ColorMultiplier = new ColorValue(1, 1, 1, 0);
                }
            }
        }

        //=========================================================================================
        protected override void Closed()
        {
            base.Closed();

            HideBG();
        }

        //=========================================================================================
        protected override void OnMouseMove()
        {
            Vec2 point = EngineApp.Instance.MousePosition;

            if (cursor != null)
            {
                // Centres the held icon under the pointer in pixels: a 64×64 icon with the pointer
                // at (300, 200) goes to (268, 168).
                Vec2 size = cursor.GetScreenSize();
                size *= 0.5f;
                cursor.Position = new Control.ScaleValue(Control.ScaleType.Pixel, point - size);
            }

            base.OnMouseMove();
        }

        //=========================================================================================
        protected bool TestForComplite()
        {
            // Exactly five accepted placements complete the puzzle, and items grows only in the
            // Place handler. The return value is false in every case.
            if (items == 5)
            {
                PuzzleComplete(1.0f);
            }

            return false;
        }

        //=========================================================================================
        protected override void OnTick(float delta)
        {
            base.OnTick(delta);
        }
    }
}
