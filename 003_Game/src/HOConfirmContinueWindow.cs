/*
 * Shows a dimmed dialog, loaded from a GUI declaration, that offers to continue from the autosave.
 * OK looks for the "autosave.world" entry among the current profile's slot saves and, if it is
 * found, asks the app to load that world before the dialog closes. Cancel closes the dialog and
 * adds a map window to the same parent. Escape only closes it.
 */
using System.Collections.Generic;

using Engine;
using Engine.UISystem;
using Engine.MathEx;

namespace Game
{
    public class HOConfirmContinueWindow : Control
    {
        Control window;

        public HOConfirmContinueWindow()
        {

        }

        protected override void OnAttach()
        {
            base.OnAttach();

            // The declaration must hold Button children named "OK" and "Cancel", because the casts
            // below expect them to be buttons.
            window = ControlDeclarationManager.Instance.CreateControl("Gui\\MyGUI\\HOConfirmContinue.gui");

            Controls.Add(window);
            // Black at 0.75 alpha over this whole control dims whatever lies beneath the dialog.
            BackColor = new ColorValue(0, 0, 0, 0.75f);
            MouseCover = true;

            ((Button)window.Controls["OK"]).Click += new Button.ClickDelegate(OK_Click);
            ((Button)window.Controls["Cancel"]).Click += new Button.ClickDelegate(Cancel_Click);
        }

        void OK_Click(Button sender)
        {
           
            // If no slot save has this file name, nothing is loaded, but the dialog still closes.
            SaveInfo info = GetSaveInfoByName("autosave.world");
            if (info != null)
            {
                GameEngineApp.Instance.SetNeedWorldLoad(info.SaveFileFullPath);
            }
            SetShouldDetach();
        }
        void Cancel_Click(Button sender)
        {
            SetShouldDetach();
            // The map window goes to this dialog's parent, so it stays on screen after this dialog
            // is removed.
            Parent.Controls.Add(new HOMapWindow());
        }

        /// <summary>
        /// Runs a linear, exact-match search by file name and returns the first hit. It returns
        /// null when the list is empty or nothing matches.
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

        protected override bool OnKeyDown(KeyEvent e)
        {
            // A key that the base class has already handled is not looked at again here.
            if (base.OnKeyDown(e))
                return true;

            if (e.Key == EKeys.Escape)
            {
                SetShouldDetach();
                return true;
            }
            return false;
        }
    }
}
