/*
 * Profile chooser drawn on top of other controls over a translucent black backdrop. It lists the
 * profile manager's users with the current one preselected, and opens ProfileAdd, ProfileRename or
 * ProfileDelete as child controls from the matching buttons. When a child detaches,
 * OnControlDetach either closes the chooser or refreshes the list. OK makes the selected name
 * current in both the manager and GameEngineApp, while Cancel and Escape close without changing
 * the current profile.
 */
using System.Collections.Generic;
using Engine.UISystem;
using Engine.MathEx;
using Engine;

namespace Game
{
    public class ProfileSelect : Control
    {
        Control window = null;

        public ProfileSelect()
        {
        }

        protected override void OnAttach()
        {
            base.OnAttach();

            TopMost = true;

            MouseCover = true;

            // The layout is loaded as a child, so all button and list lookups go through
            // window.Controls.
            window = ControlDeclarationManager.Instance.CreateControl("Gui\\MyGUI\\ProfileSelect.gui");
            Controls.Add(window);

            ((Button)window.Controls["AddProfile"]).Click += new Button.ClickDelegate(AddProfile_Click);
            ((Button)window.Controls["RenameProfile"]).Click += new Button.ClickDelegate(RenameProfile_Click);
            ((Button)window.Controls["DeleteProfile"]).Click += new Button.ClickDelegate(DeleteProfile_Click);
            ((Button)window.Controls["OK"]).Click += new Button.ClickDelegate(OK_Click);
            ((Button)window.Controls["Cancel"]).Click += new Button.ClickDelegate(Cancel_Click);

            FillListBox();

            // Alpha 0.75 darkens whatever lies behind the chooser.
            BackColor = new ColorValue(0,0,0,0.75f);
        }

        //=========================================================================================
        void FillListBox()
        {
            List<string> userProfiles = HOUserProfileManager.Instance.UserProfiles;

            ListBox listBox = (ListBox)window.Controls["Profiles"];
            if (listBox != null)
            {
                // The list is rebuilt from scratch on each call, so it shows renames and deletions
                // made by the child dialogs.
                listBox.Items.Clear();
                foreach (string userName in userProfiles)
                {
                    listBox.Items.Add(userName);
                    // The matching entry is selected right after it is added, and Count - 1 is its
                    // index at that point.
                    if (GameEngineApp.CurrentProfileName == userName)
                    {
                        listBox.SelectedIndex = listBox.Items.Count - 1;
                    }
                }
            }
        }

        //=========================================================================================
        private void AddProfile_Click(Button sender)
        {
            Controls.Add(new ProfileAdd());
        }

        //=========================================================================================
        private void RenameProfile_Click(Button sender)
        {
            ListBox listBox = (ListBox)window.Controls["Profiles"];
            if (listBox != null)
            {
                // Rename and Delete need a selected entry. With nothing selected the button does
                // nothing.
                if ((listBox.Items.Count != 0) && (listBox.SelectedIndex != -1))
                {
                    string name = (string)listBox.SelectedItem;

                    ProfileRename profile = new ProfileRename(name);
                    Controls.Add(profile);
                }
            }
        }

        //=========================================================================================
        private void DeleteProfile_Click(Button sender)
        {
            ListBox listBox = (ListBox)window.Controls["Profiles"];
            if (listBox != null)
            {
                if ((listBox.Items.Count != 0) && (listBox.SelectedIndex != -1))
                {
                    string name = (string)listBox.SelectedItem;

                    ProfileDelete profile = new ProfileDelete(name);
                    Controls.Add(profile);
                }
            }
        }

        //=========================================================================================
        private void OK_Click(Button sender)
        {
            ListBox listBox = (ListBox)window.Controls["Profiles"];
            if (listBox != null)
            {
                // Without a selection OK still closes, leaving the current profile as it was.
                if (listBox.SelectedIndex != -1)
                {
                    string name = (string)listBox.SelectedItem;
                    HOUserProfileManager.Instance.SetCurrentUserProfile(name);
                    GameEngineApp.CurrentProfileName = name;
                }
            }
            SetShouldDetach();
        }

        //=========================================================================================
        private void Cancel_Click(Button sender)
        {
            SetShouldDetach();
        }

        //=========================================================================================
        void Click(Control sender, EMouseButtons button)
        {
            SetShouldDetach();
        }

        //=========================================================================================
        protected override void OnControlDetach(Control control)
        {
            base.OnControlDetach(control);

            // Any detach of a ProfileAdd closes the chooser, as does a ProfileDelete that leaves
            // no profiles. Every other child, such as a rename, only refreshes the list.
            if ((control as ProfileAdd) != null)
            {
                SetShouldDetach();
            }
            else if ((control is ProfileDelete) && (HOUserProfileManager.Instance.UserProfiles.Count == 0))
            {
                SetShouldDetach();
            }
            else
                FillListBox();
        }

        //=========================================================================================
        protected override bool OnKeyDown(KeyEvent e)
        {
            if (base.OnKeyDown(e))
                return true;

            // Escape goes through Click, which detaches the chooser the same way Cancel does.
            if (e.Key == EKeys.Escape)
            {
                Click(null, EMouseButtons.Left);
                return true;
            }

            return false;
        }
    }
}
