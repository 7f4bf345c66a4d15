/*
 * Profile dialog using the ProfileDelete layout; its OK action deletes the user profile named by
 * ProfileName and reports success.
 */
using Engine;
using Engine.MathEx;
using Engine.FileSystem;
using Engine.Renderer;

namespace Game
{
	public class ProfileDelete : Profile
	{
		public ProfileDelete()
		{
			resource = "Gui\\MyGUI\\ProfileDelete.gui";
		}

		public ProfileDelete(string a_name) : base(a_name)
		{
			resource = "Gui\\MyGUI\\ProfileDelete.gui";
		}

		protected override bool OK()
		{
			HOUserProfileManager.Instance.DeleteUserProfile( ProfileName );
			return true;
		}
	}
}
