/*
 * A matching puzzle in which the player picks up a control whose name starts with "Geisha" and
 * drops it on a control whose name starts with "Samurai". A left click picks the item up,
 * OnRenderUI then keeps it centred on the mouse every frame, and a right click returns it to where
 * it was picked up. A left click on a Samurai places the held item centred over the control named
 * by that Samurai's Text, and disables both. After each drop, TestForComplite either shows the
 * error panel with its reset button or completes the puzzle. The attachedItem field is the single
 * shared hand, so at most one item is held at a time.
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
    public class GirlWindow : PuzzleTemplate
    {
        /// <summary>
        /// Position of the held item at the moment it was picked up; a right click restores it.
        /// </summary>
        private Control.ScaleValue origPos;
        /// <summary>
        /// The Geisha currently following the mouse, or null. It is set by a Geisha left click and
        /// cleared by a drop or a right click.
        /// </summary>
        private Control attachedItem = null;

        public GirlWindow()
        {
            resourceName = @"Gui\MyGUI\GirlPuzzle.gui";
        }

        protected override void OnAttach()
        {
            base.OnAttach();
            // Because of the as-cast, a missing control or one that is not a Button leaves this
            // null, and no reset handler is wired.
            Button resetButton = Controls[Name].Controls["Error\\ResetButton"] as Button;
            if (resetButton != null)
            {
                resetButton.Click += delegate(Button sender)
                {
                    // The reset button is enabled only by TestForComplite once every item is
                    // placed with at least one mismatch; the click closes the window and reports
                    // Name + "Reset".
                    if (sender.Enable)
                    {
                        SetShouldDetach();
                        GameMap.Instance.OnDialogClosed(Name + "Reset");
                    }
                };
            }
            foreach (Control c in Controls[Name].Controls)
            {
                if (c.Name.StartsWith("Geisha"))
                {
                    c.MouseDown += delegate(Control sender, EMouseButtons button)
                    {
                        
                        Vec2 mouse = EngineApp.Instance.MousePosition;
                        // The else below binds to the inner button test, so a right click is also
                        // ignored unless the mouse lies inside this window's screen rectangle.
                        if (GetScreenRectangle().IsContainsPoint(mouse) == true)
                        if (button == EMouseButtons.Left)
                        {
                           
                            // Pickup is refused while another item is held or after this item has
                            // been placed and disabled.
                            if ((attachedItem == null) && (sender.Enable))
                            {
                                attachedItem = sender;
                                origPos = attachedItem.Position;
                                Controls[Name].Controls.BringToFront(attachedItem);
                                attachedItem.TopMost = true;
                            }
                        } else if (button == EMouseButtons.Right)
                        {
                                if (attachedItem != null)
                                {
                                    attachedItem.Position = origPos;
                                    attachedItem = null;
                                }
                        }
                    };
                }
            }


            foreach (Control c in Controls[Name].Controls)
            {
                if (c.Name.StartsWith("Samurai"))
                {
                    c.MouseDown += delegate(Control sender, EMouseButtons button)
                    {
                        Vec2 mouse = EngineApp.Instance.MousePosition;
                        if (GetScreenRectangle().IsContainsPoint(mouse) == true)
                        if (button == EMouseButtons.Left)
                        {
                            if ((attachedItem != null) && (sender.Enable))
                            {
                                // The drop target is the control named by the Samurai's Text. If
                                // no such control exists, nothing happens and the item stays held.
                                Control partner = Controls[Name].Controls[sender.Text];
                                if (partner!=null)
                                {
                                    Control.ScaleValue pos = attachedItem.Position;
                                    Vec2 itemSize = attachedItem.Size.Value;
                                    Control.ScaleValue partnerPos = partner.Position;
                                    Vec2 partnerSize = partner.Size.Value;
                                    // Centres the item over the partner: with the partner at
                                    // (100,50) and size (80,120) and an item of size (40,40), this
                                    // gives 100+40-20 = 120 and 50+60-20 = 90, so (120,90).
                                    Vec2 centred = partnerPos.Value + partnerSize * 0.5f - itemSize * 0.5f;
                                    // Copying the partner's ScaleValue takes its scale type,
                                    // replacing the Screen type that OnRenderUI set while
                                    // dragging; only the value is then overwritten.
                                    pos = partnerPos;
                                    pos.Value = centred;
                                    attachedItem.Position = pos;
                                    // A disabled Geisha cannot be picked up again, and
                                    // TestForComplite counts it as placed.
                                    attachedItem.Enable = false;
                                    // A match is judged by identical back textures, and the result
                                    // is recorded in the item's Text for TestForComplite.
                                    if (attachedItem.BackTexture == partner.BackTexture)
                                    {
                                        attachedItem.Text = "true";
                                    }
                                    attachedItem = null;
                                    // Each Samurai accepts only one item.
                                    sender.Enable = false;
                                    TestForComplite();
                                }
                            }
                        }
                    };
                }
            }
        }

        protected override void OnRenderUI(GuiRenderer renderer)
        {
            base.OnRenderUI(renderer);
            if (attachedItem != null)
            {
                // Each frame, the held item's top-left corner is set half its screen size away
                // from the mouse, so the item is centred on the cursor.
                Vec2 sz = attachedItem.GetScreenSize();

                Vec2 mouse = EngineApp.Instance.MousePosition;


                Control.ScaleValue followPos = new Control.ScaleValue();
                followPos.Value = mouse - sz*0.5f;
                // Screen type lets raw mouse coordinates be used regardless of the parent's scale.
                followPos.Type = Control.ScaleType.Screen;


                attachedItem.Position = followPos;
            }
        }

        /// <summary>
        /// A Geisha counts as placed when it is disabled and as correct when its Text is "true".
        /// With no Geisha controls at all, both flags stay true and the puzzle completes at once.
        /// The return value is always false.
        /// </summary>
        protected bool TestForComplite()
        {
            bool allCorrect = true;
            bool allPlaced = true;
            foreach (Control c in Controls[Name].Controls)
            {
                if (c.Name.StartsWith("Geisha"))
                {
                    if (c.Text != "true")
                    {
                        allCorrect = false;
                    }
                    if (c.Enable)
                    {
                        allPlaced = false;
                    }
                }
            }

            // Every item is placed but at least one is wrong: the info panel is swapped for the
            // error panel, and the reset button is enabled so its click handler will act.
            if ((allPlaced)&&(allCorrect==false))
            {
                HideControl(Controls[Name+"\\Info"]);
                ShowControl(Controls[Name + "\\Error"]);

                Controls[Name + "\\Error"].Enable = true;
                Controls[Name + "\\Error\\ResetButton"].Enable = true;

            }
            // Items are marked "true" only during a drop, so all-correct means all were dropped on
            // matching partners.
            if (allCorrect)
            {
                PuzzleComplete(1f);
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
