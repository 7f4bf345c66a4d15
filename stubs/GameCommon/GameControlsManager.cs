// Stand-in for the absent GameCommon library: game-control key state. The hidden-object game has
// no avatar controls, so there is no key state to release.
namespace GameCommon
{
	public class GameControlsManager
	{
		static readonly GameControlsManager instance = new GameControlsManager();

		public static GameControlsManager Instance
		{
			get { return instance; }
		}

		// Releases every held game-control key (none are tracked headless).
		public void DoKeyUpAll()
		{
		}
	}
}
