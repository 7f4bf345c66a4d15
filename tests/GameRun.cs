using System;
using System.IO;
using System.Reflection;
using Engine;
using Engine.EntitySystem;
using Engine.FileSystem;
using Engine.MapSystem;
using Game;
using GameEntities;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace Tests
{
	/// <summary>Starts the game as Program does, with a fresh user directory, and drives it with device commands.</summary>
	public class GameRun : IDisposable
	{
		public readonly GameEngineApp App;
		public readonly string UserDirectory;
		readonly StringWriter log = new StringWriter();
		readonly TextWriter stdout = Console.Out;

		/// <summary>
		/// userDirectory: an earlier run's, to start again on its files; extraData: a folder laid out like Data
		/// (the test's own maps), relative to the test's folder.
		/// </summary>
		public GameRun( string userDirectory = null, string extraData = null )
		{
			Console.SetOut( log );
			UserDirectory = userDirectory ?? Path.Combine( Path.GetTempPath(), "GameTests", Guid.NewGuid().ToString( "N" ) );
			VirtualFileSystem.UserDirectoryPath = UserDirectory;
			VirtualFileSystem.ExtraDirectoryPaths.Clear();
			if( extraData != null )
				VirtualFileSystem.ExtraDirectoryPaths.Add( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, extraData ) );
			// The profile manager reads the user directory once, when first used: a new one for this run.
			typeof( HOUserProfileManager ).GetField( "_instance", BindingFlags.Static | BindingFlags.NonPublic ).SetValue( null, null );
			// So are the functors: a delayed command of an earlier run must not fire in this one.
			typeof( HOFunctorMgr ).GetField( "instance", BindingFlags.Static | BindingFlags.NonPublic ).SetValue( null, new HOFunctorMgr() );
			App = new GameEngineApp();
			Assert.True( App.Create() );
			App.DoFrame();
		}

		/// <summary>New game, the newspaper, then easy or normal mode: Level1 of tests/Levels, as a player starts it.</summary>
		public static GameRun StartLevel( bool easy = true )
		{
			GameRun run = new GameRun( extraData: "Levels" );
			run.AddFirstProfile( "Alice" );
			run.Do( @"click HOMainMenuWindow\HOMainMenu\NewGame", "click 0.5 0.5", easy ? "click 0.3 0.5" : "click 0.65 0.5" );
			Assert.NotNull( HiddenObjectGameWindow.Instance );
			return run;
		}

		/// <summary>Answers the first run's new-profile dialog, which comes filled with the system user's name.</summary>
		public void AddFirstProfile( string name )
		{
			foreach( char c in Environment.UserName )
				Do( "key Back" );
			Do( "type " + name, @"click HOMainMenuWindow\ProfileAdd\ProfileAdd\OK" );
		}

		/// <summary>What the program printed: log lines and console prints.</summary>
		public string Log
		{
			get { return log.ToString(); }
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

		/// <summary>Whether the program has ended: its device reads no more commands.</summary>
		public bool Ended
		{
			get
			{
				StringReader input = new StringReader( "wait 0" );
				App.Run( input );
				return input.Peek() != -1;
			}
		}

		public void Dispose()
		{
			App.Destroy();
			MapSystemWorld.MapDestroy();
			EntitySystemWorld.Instance.WorldDestroy();
			Console.SetOut( stdout );
		}
	}
}
