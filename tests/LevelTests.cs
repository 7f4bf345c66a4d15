using System;
using System.Collections.Generic;
using System.IO;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Renderer;
using Game;
using GameEntities;
using Xunit;

namespace Tests
{
	/// <summary>The hidden-object level (tests/Levels/Maps/Level1): HUD jobs and the GameEntities rules under them.</summary>
	public class LevelTests
	{
		const string Hud = @"HiddenObjectGameWindow\HUD\";

		// The object's projected screen point (the camera comes from the curve).
		static string At( string objectName )
		{
			Vec2 point;
			RendererWorld.Instance.DefaultCamera.ProjectToScreenCoordinates( ( (MapObject)Entities.Instance.GetByName( objectName ) ).Position, out point );
			return string.Format( System.Globalization.CultureInfo.InvariantCulture, "{0} {1}", point.X, point.Y );
		}

		static GameMap.ScreenNote Note( string key )
		{
			return GameMap.Instance.notesList[ key ] as GameMap.ScreenNote;
		}

		[Fact]
		public void CheatKeysWorkOnlyAfterAShiftClickOnCheat()
		{
			using( GameRun run = new GameRun( extraData: "Levels" ) )
			{
				run.AddFirstProfile( "Alice" );
				run.Do( @"click HOMainMenuWindow\HOMainMenu\Cheat" );
				Assert.False( run.App.Cheats );
				run.Do( @"click Shift+HOMainMenuWindow\HOMainMenu\Cheat" );
				Assert.Contains( "Button Cheat [0.97 0.97 1 1] active", run.Screen() );
				run.Do( @"click HOMainMenuWindow\HOMainMenu\NewGame", "click 0.5 0.5", "click 0.3 0.5" );
				// D in a puzzle adds 120 stars to its Background.
				run.Do( "console ZamokPuzzle ZamokPuzzle.gui", "wait 1", "key D" );
				Assert.Equal( 120, run.App.FindControl( @"HiddenObjectGameWindow\ZamokPuzzle\ZamokPuzzle\Background" ).Controls.Count );
				run.Do( "key Escape", "key F2" );
				Assert.NotNull( run.App.FindControl( @"HiddenObjectGameWindow\HOSurveyWindow" ) );
			}
			using( GameRun run = GameRun.StartLevel() )
			{
				run.Do( "key F2" );
				Assert.Null( run.App.FindControl( @"HiddenObjectGameWindow\HOSurveyWindow" ) );
			}
		}

		[Fact]
		public void ObjectsAreFoundAndTheKeyIsDraggedOntoTheCup()
		{
			using( GameRun run = GameRun.StartLevel() )
			{
				Assert.Contains( "Control HUD", run.Screen() );
				Assert.Contains( "Control Progress [0 0.45 0 0.489]", run.Screen() );

				run.Do( "click " + At( "Key" ), "wait 2" );
				Assert.True( ( (HOCollected)Entities.Instance.GetByName( "Key" ) ).Collected );
				Assert.Equal( 100, GameMap.Instance.ProgressCurrent );
				Assert.Contains( "Control Progress [0 0.45 0.1 0.489]", run.Screen() );
				Assert.Contains( "InvertoryItem Key.png \"Key.png\" [0.02 0.521 0.084 0.604]", run.Screen() );
				Assert.Equal( "Open the cup", Note( "Cup" ).text );

				// Clicking the cup with empty hands does nothing; dragging the key onto it opens it.
				run.Do( "click " + At( "Cup" ) );
				Assert.Equal( 100, GameMap.Instance.ProgressCurrent );
				run.Do( "click 0.05 0.56", "mouse " + At( "Cup" ), "down", "up", "wait 1" );
				Assert.Equal( 200, GameMap.Instance.ProgressCurrent );
				Assert.Equal( "none", GameMap.Instance.Cursor );
				Assert.True( Note( "Cup" ).strikeout );
				Assert.Contains( "Control Dialog \"CupOpen\"", run.Screen() );
				Assert.DoesNotContain( "InvertoryItem", run.Screen() );

				// Closing the dialog removes the note.
				run.Do( "click " + Hud + @"Dialog\Close", "wait 4" );
				Assert.DoesNotContain( "Control Dialog", run.Screen() );
				Assert.False( GameMap.Instance.notesList.ContainsKey( "Cup" ) );
			}
		}

		[Fact]
		public void HelpShowsAHintThenRefusesDuringTheCooldown()
		{
			using( GameRun run = GameRun.StartLevel() )
			{
				run.Do( "click " + Hud + @"Panel\Help" );
				HOHelp hint = ( (HOCollected)Entities.Instance.GetByName( "Key" ) ).Help;
				Assert.NotNull( hint );
				Assert.Contains( "Button Help \"Help\" [0.01 0.1 0.095 0.16] disabled", run.Screen() );
				Assert.Contains( "Control HelpFade", run.Screen() );

				run.Do( "click " + Hud + @"Panel\Help" );
				Assert.Equal( 1, GameMap.Instance.HelpUsed );
				Assert.Same( hint, ( (HOCollected)Entities.Instance.GetByName( "Key" ) ).Help );

				run.Do( "wait 21" );
				Assert.Equal( GameMap._HelpStatus.Disable, GameMap.Instance.HelpStatus );
				Assert.DoesNotContain( "HelpFade", run.Screen() );
				Assert.DoesNotContain( "Help\" [0.01 0.1 0.095 0.16] disabled", run.Screen() );
			}
		}

		[Fact]
		public void ZoomAndCameraButtonsMoveTheView()
		{
			using( GameRun run = GameRun.StartLevel() )
			{
				Vec3 start = RendererWorld.Instance.DefaultCamera.Position;
				// The zoom aims at the pointer: the key under it stays there, and a click there finds it.
				string key = At( "Key" );
				run.Do( "click " + Hud + @"Zoom\ZoomIn", "mouse " + key, "wait 1" );
				Assert.Contains( "Button ZoomOut", run.Screen() );
				Assert.NotEqual( start, RendererWorld.Instance.DefaultCamera.Position );
				run.Do( "click " + key, "wait 2" );
				Assert.True( ( (HOCollected)Entities.Instance.GetByName( "Key" ) ).Collected );
				run.Do( "click " + Hud + @"Zoom\ZoomOut", "wait 1" );
				Assert.Contains( "Button ZoomIn", run.Screen() );
				Assert.Equal( start, RendererWorld.Instance.DefaultCamera.Position );

				// Each button press stops at the next curve point.
				run.Do( "click " + Hud + @"Camera\Right", "wait 1" );
				Assert.Equal( 1, GameMap.Instance.CurrentCameraCurveTime );
				Assert.Equal( new Vec3( -30, 4, 1 ), RendererWorld.Instance.DefaultCamera.Position );
				run.Do( "click " + Hud + @"Camera\Left", "wait 1" );
				Assert.Equal( 0, GameMap.Instance.CurrentCameraCurveTime );
				run.Do( "click " + Hud + @"Camera\Right", "wait 1", "click " + Hud + @"Camera\Default", "wait 1" );
				Assert.Equal( 0, GameMap.Instance.CurrentCameraCurveTime );
				Assert.Equal( start, RendererWorld.Instance.DefaultCamera.Position );
			}
		}

		[Fact]
		public void AvatarDialogOpensAndClosesWithTheLevelHint()
		{
			using( GameRun run = GameRun.StartLevel() )
			{
				run.Do( "click " + Hud + @"Panel\Avatar", "wait 1" );
				Assert.Contains( "Control Dialog \"AvatarWin\"", run.Screen() );
				Assert.Contains( "Control Message \"FindKey\"", run.Screen() );

				run.Do( "click 0.5 0.3", "wait 1" );
				Assert.DoesNotContain( "Control Dialog", run.Screen() );
				Assert.DoesNotContain( "Avatar [0.02 0.18 0.18 0.38] disabled", run.Screen() );
			}
		}

		[Fact]
		public void CounterShowsItsDigitPicture()
		{
			using( GameRun run = GameRun.StartLevel() )
			{
				GameMap.Instance.AddScreenMessage( "counter_add:Keys, 40, 300, 3" );
				run.Do( "wait 1" );
				Assert.Equal( @"Gui\MyGUI\Pics\Digit3.png", run.App.FindControl( Hud + @"Panel\Keys" ).BackTexture.Name );
				Assert.Contains( "PicItem Keys \"Digit3.png\" [0.04 0.391 0.064 0.432]", run.Screen() );
			}
		}

		[Fact]
		public void DelayedHideHudHidesTheHudAfterASecond()
		{
			using( GameRun run = GameRun.StartLevel() )
			{
				run.Do( "console Delay 1 HideHUD", "wait 0.9" );
				Assert.Contains( "Control HUD", run.Screen() );
				run.Do( "wait 0.2" );
				Assert.DoesNotContain( "Control HUD", run.Screen() );
			}
		}

		[Fact]
		public void SpacePausesUntilAClickAndEscapeMenuExitAutosaves()
		{
			using( GameRun run = GameRun.StartLevel() )
			{
				run.Do( "key Space", "wait 2" );
				Assert.Contains( "HOPauseWindow", run.Screen() );
				float paused = GameMap.Instance.Time;
				run.Do( "wait 1" );
				Assert.Equal( paused, GameMap.Instance.Time );
				run.Do( "click 0.5 0.5", "wait 1" );
				Assert.DoesNotContain( "HOPauseWindow", run.Screen() );
				Assert.True( GameMap.Instance.Time > paused );

				run.Do( "key Escape" );
				Assert.Contains( "HOMenuWindow", run.Screen() );
				run.Do( @"click HiddenObjectGameWindow\HOMenuWindow\HOMenu\Exit" );
				Assert.Null( GameMap.Instance );
				Assert.Contains( "Button Continue", run.Screen() );
				Assert.Single( Directory.GetFiles( run.UserDirectory, "autosave.world", SearchOption.AllDirectories ) );
			}
		}

		[Fact]
		public void SavedWorldLoadsBackWithItsLevelState()
		{
			using( GameRun run = GameRun.StartLevel() )
			{
				run.Do( "click " + At( "Key" ), "wait 2" );
				float time = GameMap.Instance.Time;
				string file = Path.Combine( run.UserDirectory, "test.world" );
				Assert.True( GameEngineApp.Instance.WorldSave( file ) );

				GameEngineApp.Instance.SetNeedWorldLoad( file );
				run.Do( "mouse 0.5 0.5" );
				Assert.InRange( GameMap.Instance.Time, time, time + 0.1f );
				run.Do( "wait 1" );
				Assert.Equal( 100, GameMap.Instance.ProgressCurrent );
				Assert.Equal( @"Maps\Level1\Map.map", GameMap.Instance.SourceMapVirtualFileName );
				HOCollected key = (HOCollected)Entities.Instance.GetByName( "Key" );
				Assert.True( key.Collected && !key.Visible );
				Assert.Equal( "Open the cup", Note( "Cup" ).text );
				Assert.Contains( "InvertoryItem Key.png", run.Screen() );
				Assert.Contains( "Control Progress [0 0.45 0.1 0.489]", run.Screen() );
			}
		}

		// Rules

		static GameMap NewMap()
		{
			return (GameMap)Activator.CreateInstance( typeof( GameMap ), true );
		}

		[Fact]
		public void NoteMessagesChangeNotesAndOthersQueueInOrder()
		{
			GameMap map = NewMap();
			map.AddScreenMessage( "Progress:5" );
			map.AddScreenMessage( "note_add:Task, Find 2 keys, then the cup" );
			map.AddScreenMessage( "wnd:DialogBig" );
			Assert.Equal( "Find 2 keys, then the cup", ( (GameMap.ScreenNote)map.notesList[ "Task" ] ).text );

			map.AddScreenMessage( "note_strikeout:Task" );
			Assert.True( ( (GameMap.ScreenNote)map.notesList[ "Task" ] ).strikeout );
			map.AddScreenMessage( "note_remove:Task" );
			Assert.Equal( GameMap.NoteStatus.Hide, ( (GameMap.ScreenNote)map.notesList[ "Task" ] ).status );

			Assert.Equal( 2, map.ScreenMessagesCount() );
			Assert.Equal( "Progress:5", map.PopScreenMessage() );
			Assert.Equal( "wnd:DialogBig", map.PopScreenMessage() );
			Assert.Null( map.PopScreenMessage() );
		}

		[Fact]
		public void NotesKeepKeyOrderAndUpdateInPlace()
		{
			GameMap map = NewMap();
			ColorValue blue = new ColorValue( 0, 0, 1 );
			map.AddNote( "Night_C", "3 x animals", 0.018f, blue );
			map.AddNote( "Night_0", "\n", 0.022f, blue );
			map.AddNote( "Night_A", "find animals", 0.022f, blue );
			map.AddNote( "d32", "differents", 0.018f, blue );
			List<string> keys = new List<string>();
			foreach( GameMap.ScreenNote note in map.notesList.Values )
				keys.Add( note.key );
			Assert.Equal( new[] { "Night_0", "Night_A", "Night_C", "d32" }, keys );

			GameMap.ScreenNote counter = (GameMap.ScreenNote)map.notesList[ "Night_C" ];
			Assert.Equal( 0, counter.color.Alpha );
			counter.status = GameMap.NoteStatus.ShowFull;
			map.AddNote( "Night_C", "2 x animals", 0.018f, blue );
			Assert.Same( counter, map.notesList[ "Night_C" ] );
			Assert.Equal( GameMap.NoteStatus.Update, counter.status );

			map.StrikeoutNotes( "Night" );
			map.RemoveNotes( "Night" );
			Assert.False( ( (GameMap.ScreenNote)map.notesList[ "d32" ] ).strikeout );
			Assert.True( counter.strikeout );
			Assert.Equal( GameMap.NoteStatus.Hide, counter.status );

			// A note on its way out is replaced by a new one.
			map.AddNote( "Night_C", "again", 0.018f, blue );
			Assert.NotSame( counter, map.notesList[ "Night_C" ] );
			Assert.Equal( GameMap.NoteStatus.Create, ( (GameMap.ScreenNote)map.notesList[ "Night_C" ] ).status );
		}

		[Fact]
		public void FunctorsRunAfterTheirDelayAndRepeatByTheirResult()
		{
			HOFunctorMgr functors = new HOFunctorMgr();
			List<string> calls = new List<string>();
			int ticks = 0;
			functors.AddFunctor( 2, delegate( object arg ) { calls.Add( "once@" + ticks ); return 0; }, null );
			int repeats = 0;
			functors.AddFunctor( 0.5f, delegate( object arg ) { repeats++; return repeats < 3 ? 0.5f : 0; }, "rep" );
			functors.AddFunctor( 0, delegate( object arg )
			{
				// Added while running: waits for the next pass.
				functors.AddFunctor( 0, delegate( object a ) { calls.Add( "inner@" + ticks ); return 0; }, null );
				calls.Add( "outer@" + ticks );
				return 0;
			}, null );
			functors.AddFunctor( 0.1f, delegate( object arg ) { calls.Add( "removed" ); return 0; }, HiddenObjectGameWindow.ZoomState.ZoomID );
			functors.RemoveFunctor( HiddenObjectGameWindow.ZoomState.ZoomID );

			for( ticks = 1; ticks <= 90; ticks++ )
				functors.ProcessFunctors( 1.0f / 30 );

			Assert.Equal( new[] { "outer@1", "inner@2", "once@60" }, calls );
			Assert.Equal( 3, repeats );
		}

		[Fact]
		public void ScriptEventsFireOnceUnlessRepeatedAndDisabledHelpAnswers()
		{
			GameMap map = NewMap();
			GameMap.ScriptEvent e = new GameMap.ScriptEvent();
			e.on = "DialogClosed:X";
			e.progress = 150;
			e.messages.Add( "wnd:Next" );
			( (List<GameMap.ScriptEvent>)typeof( GameMap ).GetField( "events", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic ).GetValue( map ) ).Add( e );

			map.OnDialogClosed( "XComplete" );
			map.OnDialogClosed( "X" );
			map.OnDialogClosed( "X" );
			Assert.Equal( 100, map.ProgressCurrent );
			Assert.Equal( "wnd:Next", map.PopScreenMessage() );
			Assert.Equal( "Progress:100", map.PopScreenMessage() );
			Assert.Null( map.PopScreenMessage() );

			map.OnHelpDisabled( "Not now" );
			Assert.Equal( "wnd:DialogBig", map.PopScreenMessage() );
			Assert.Equal( "Name:HelpDisabled", map.PopScreenMessage() );
			Assert.Equal( "Message:Not now", map.PopScreenMessage() );
		}

		[Fact]
		public void DecorativeObjectTypeFileLoadsAndSavesBack()
		{
			string directory = Path.Combine( Path.GetTempPath(), "GameTests", Guid.NewGuid().ToString( "N" ) );
			Directory.CreateDirectory( directory );
			Engine.FileSystem.VirtualFileSystem.ExtraDirectoryPaths.Clear();
			Engine.FileSystem.VirtualFileSystem.ExtraDirectoryPaths.Add( directory );
			File.WriteAllText( Path.Combine( directory, "Bush.type" ),
				"Bush\n{\n\tclass = DecorativeObject\n\tbatchSize = 20\n\tdistanceBetweenObjects = 2\n\tvisibilityDistance = 100\n" +
				"\tscaleRange = 0.5 1.5\n\tcastShadows = True\n\tdestroyBatchOnDistance = True\n" +
				"\titems\n\t{\n\t\titem\n\t\t{\n\t\t\tmeshName = Bush.mesh\n\t\t\tprobability = 2\n\t\t}\n\t}\n}\n" );

			DecorativeObjectType type = (DecorativeObjectType)EntityTypes.Instance.LoadTypeFromFile( "Bush.type" );
			Assert.Equal( 20, type.BatchSize );
			Assert.Equal( 0.05f, (float)typeof( DecorativeObjectType ).GetMethod( "GetBatchSizeInv", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic ).Invoke( type, null ), 5 );
			Assert.Equal( 2, type.DistanceBetweenObjects );
			Assert.Equal( 100, type.VisibilityDistance );
			Assert.Equal( new Range( 0.5f, 1.5f ), type.ScaleRange );
			Assert.True( type.CastShadows && type.DestroyBatchOnDistance );
			Assert.Equal( "Bush.mesh", type.Items[ 0 ].MeshName );
			Assert.Equal( 2, type.Items[ 0 ].Probability );

			string saved = Path.Combine( directory, "Saved.type" );
			Assert.True( EntityTypes.Instance.SaveTypeToFile( type, saved ) );
			string text = File.ReadAllText( saved );
			Assert.Contains( "destroyBatchOnDistance = True", text );
			Assert.Contains( "meshName = Bush.mesh", text );

			// A false destroyBatchOnDistance is not written.
			type.DestroyBatchOnDistance = false;
			EntityTypes.Instance.SaveTypeToFile( type, saved );
			Assert.DoesNotContain( "destroyBatchOnDistance", File.ReadAllText( saved ) );
			Engine.FileSystem.VirtualFileSystem.ExtraDirectoryPaths.Clear();
		}
	}
}
