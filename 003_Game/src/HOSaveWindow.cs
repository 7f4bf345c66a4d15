/*
 * Shows a dimmed save-slot screen. Each Button whose name starts with "Slot" is a slot, and its
 * file name is the button name plus ".world". Slots that match an existing save show that level's
 * preview image and a caption with the completion percent, the level info and a translated level
 * description. Clicking a slot whose preview texture is still the default "Preview.jpg" saves at
 * once and closes the screen. Otherwise a confirmation window is added as a child, and
 * OnControlDetach closes this screen once that child detaches with a true Result.
 */
using System;
using System.Collections.Generic;

using Engine;
using Engine.UISystem;
using Engine.MathEx;

namespace Game
{
    public class HOSaveWindow : Control
    {
        Control window;
        protected override void OnAttach()
        {
            base.OnAttach();

            window = ControlDeclarationManager.Instance.CreateControl("Gui\\MyGUI\\HOSaveLevel.gui");

            Controls.Add(window);
            BackColor = new ColorValue(0, 0, 0, 0.75f);
            MouseCover = true;

            // display saves list
            foreach (Control control in window.Controls)
            {
                if (control.Name.StartsWith("Slot"))
                {
                    Button button = control as Button;
                    if (button != null)
                    {
                        // The texture name is read when the click happens, so a slot that got a
                        // level preview below counts as occupied and asks before it is
                        // overwritten.
                        button.Click += new Button.ClickDelegate((Button sender) =>
                            {
                                if (sender.Controls["Preview"].BackTexture.Name.Contains("Preview.jpg"))
                                {
                                    // The button name is the save name, so for example "Slot2"
                                    // writes "Slot2.world".
                                    HOUserProfileManager.Instance.CurentUserProfile.SaveGame(sender.Name + ".world");
                                    SetShouldDetach();
                                }
                                else
                                {
                                    // The confirmation window is a child of this control, so its
                                    // detach is seen in OnControlDetach below.
                                    Controls.Add(new HOConfirmSaveWindow(sender.Name + ".world"));
                                }
                            });

                        SaveInfo info = GetSaveInfoByName(control.Name + ".world");
                        if (info != null)
                        {
                            string levelPreviewName = "GUI\\MyGUI\\LevelPreview\\" + info.LevelName + ".jpg";
                            // The preview path is built from the save's level name, so each level
                            // needs a matching .jpg in the LevelPreview folder.
                            button.Controls["Preview"].BackTexture = Engine.Renderer.TextureManager.Instance.Load(levelPreviewName, Engine.Renderer.Texture.Type.Type2D);


                            int completeness = 0;
                            // Skipping a zero total avoids dividing by zero. Integer math
                            // truncates: 7 of 9 gives 700 / 9 = 77.
                            if (info.ProgressTotal != 0)
                            {
                                completeness = info.ProgressCurrent * 100 / info.ProgressTotal;
                            }
   
                        
                            string levelDesc = LanguageManager.Instance.Translate("LevelsDesc", info.LevelName);
                            // The caption reads, for example, "77%, <level info>" followed by the
                            // translated description on the next line.
                            button.Text = completeness + "%, " + info.LevelInfo + "\n\r" + levelDesc;
                        }
                    }
                }
            }

            ((Button)window.Controls["Quit"]).Click += new Button.ClickDelegate((Button sender) =>
                {
                    SetShouldDetach();
                });
        }

        /// <summary>
        /// Does the same linear, exact-name search as the continue dialog and returns null when
        /// nothing matches.
        /// </summary>
        SaveInfo GetSaveInfoByName(string a_name)
        {
            List<SaveInfo> currentSaves = HOUserProfileManager.Instance.CurentUserProfile.SavesForSlots;

            foreach (SaveInfo s in currentSaves)
            {
                if (s.SaveFile == a_name)
                {
                    return s;
                }
            }

            return null;
        }


        protected override void OnControlDetach(Control control)
        {
            base.OnControlDetach(control);
            // Only confirmation children count here. When Result is false, the slot list stays
            // open so another slot can be chosen.
            if ((control as HOConfirmSaveWindow) !=null)
            {
              HOConfirmSaveWindow child = control as HOConfirmSaveWindow;
              if (child.Result)
                  SetShouldDetach();
            }
        }
    }
}
