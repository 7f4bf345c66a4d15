using System;
using System.IO;
using System.Reflection;
using Engine;
using Engine.EntitySystem;
using Engine.FileSystem;
using Engine.MapSystem;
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

		/// <summary>
		/// userDirectory: an earlier run's, to start again on its files; extraData: a folder laid out like Data
		/// (the test's own maps), relative to the test's folder.
		/// </summary>
		public GameRun( string userDirectory = null, string extraData = null )
		{
			UserDirectory = userDirectory ?? Path.Combine( Path.GetTempPath(), "GameTests", Guid.NewGuid().ToString( "N" ) );
			VirtualFileSystem.UserDirectoryPath = UserDirectory;
			VirtualFileSystem.ExtraDirectoryPaths.Clear();
			if( extraData != null )
				VirtualFileSystem.ExtraDirectoryPaths.Add( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, extraData ) );
			// The profile manager reads the user directory once, when first used.
			typeof( HOUserProfileManager ).GetField( "_instance", BindingFlags.Static | BindingFlags.NonPublic ).SetValue( null, null );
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
			MapSystemWorld.MapDestroy();
			EntitySystemWorld.Instance.WorldDestroy();
		}
	}
}
