// Stand-in for the absent GameCommon library: game-control key state. The hidden-object game has
// no avatar controls, so there is no key state to release.
namespace GameCommon
{
	public class GamControlsManager
	{
		static readonly GamControlsManager instance = new GamControlsManager();

		public static GamControlsManager Instance
		{
			get { return instance; }
		}

		// Releases every held game-control key (none are tracked headless).
		public void DoKeyUpAll()
		{
		}
	}
}
