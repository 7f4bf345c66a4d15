/*
 * Rename dialog on top of Profile that loads its own layout and remembers the name it was opened
 * with. On OK it renames that profile through the profile manager, unless another profile already
 * has the new name, in which case a ProfileExist notice is added and false is returned.
 */
using Engine.UISystem;

namespace Game
{
    public class ProfileRename : Profile
    {
        string oldName = string.Empty;
        public ProfileRename()
        {
            resource = "Gui\\MyGUI\\ProfileRename.gui";
        }

        public ProfileRename(string a_name)
            :base(a_name)
        {
            resource = "Gui\\MyGUI\\ProfileRename.gui";
            oldName = a_name; 
        }

        protected override bool OK()
        {


            // An unchanged name returns true without touching the profile manager.
            if (string.Compare(oldName, ProfileName) != 0)
            {
                if (HOUserProfileManager.Instance.GetUserProfile(ProfileName) != null)
                {
                    Controls.Add(new ProfileExist(ProfileName));
                    return false;
                }

                HOUserProfileManager.Instance.ChangeUserName(oldName , ProfileName);
                // The current profile name follows the manager's current profile, renamed or not.
                GameEngineApp.CurrentProfileName = HOUserProfileManager.CurrentUserName;
            }

            return true;
        }
    }
}
