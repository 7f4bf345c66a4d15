using System;
using System.IO;
using Engine;
using Engine.FileSystem;
using Game;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace Tests
{
	/// <summary>Starts the game as Program does, with a fresh user directory, and drives it with device commands.</summary>
	public class GameRun : IDisposable
	{
		public readonly GameEngineApp App;
		public readonly string UserDirectory;

		public GameRun( string userDirectory = null )
		{
			UserDirectory = userDirectory ?? Path.Combine( Path.GetTempPath(), "GameTests", Guid.NewGuid().ToString( "N" ) );
			VirtualFileSystem.UserDirectoryPath = UserDirectory;
			App = new GameEngineApp();
			Assert.True( App.Create() );
			App.DoFrame();
		}

		public void Do( params string[] commands )
		{
			foreach( string command in commands )
				App.ExecuteCommand( command );
		}

		public string Screen()
		{
			return App.DumpScreen();
		}

		public void Dispose()
		{
			App.Destroy();
		}
	}
}
