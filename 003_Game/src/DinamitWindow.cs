// Dynamite puzzle (console DinamitPuzzle <layout under Gui\MyGUI\>): played as the gold coins are, with
// "Dinamit..." controls: a left click takes a stick; the puzzle is solved when every stick is taken.
namespace Game
{
	public class DinamitWindow : GoldCoinsWindow
	{
		public DinamitWindow(string a_resource)
		{
			resourceName = resourcePath + a_resource;
			pieceName = "Dinamit";
		}
	}
}
