using System;

namespace Game
{
	/// <summary>Starts the game: creates the application, runs it on the standard input, and saves the config.</summary>
	public static class Program
	{
		[STAThread]
		public static void Main( string[] args )
		{
			GameEngineApp app = new GameEngineApp();
			if( app.Create() )
				app.Run( Console.In );
			app.Destroy();
		}
	}
}
