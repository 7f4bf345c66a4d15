/*
 * These tests play whole levels from a fresh profile. NewProfile makes a GameRun over the Levels
 * test data with one profile, and StartLevel then asks GameEngineApp to load a map and waits so
 * the load happens before any test command. Tests act through click, key and wait commands on
 * named menu paths and read back the screen dump from Screen. They also inspect Profile, the
 * current profile, for the saves the game records.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine.EntitySystem;
using Engine.UISystem;
using Game;
using GameEntities;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Saves, the level map, the end of a level, NPC dialogs, the survey and the end video, on the test levels
	/// tests/Levels/Maps/Level2 (Ball at the screen centre: found, it adds Ball.png to the inventory; Guard at
	/// 0.4 0.5: an NPC dialog whose close finishes the level) and Level13 (Crown at the centre finishes it).
	/// </summary>
	public class SavesTests
	{
		const string Ball = "click 0.5 0.5", Guard = "click 0.4 0.5";
		/// <summary>
		/// These are path prefixes ending in a backslash, to which the button name is appended,
		/// e.g. PauseMenu + "Save".
		/// </summary>
		const string Menu = @"click HiddenObjectGameWindow\HUD\Panel\Menu";
		const string PauseMenu = @"click HiddenObjectGameWindow\HOMenuWindow\HOMenu\";
		const string SaveWindow = @"click HiddenObjectGameWindow\HOMenuWindow\HOSaveWindow\";
		const string Statistics = @"click HiddenObjectGameWindow\HOStatisticsWindow\HOStatistics\";

		static HOUserProfile Profile
		{
			// The profile is read fresh on every access, so after a load or a new save it shows
			// the current lists.
			get { return HOUserProfileManager.Instance.CurentUserProfile; }
		}

		static GameRun NewProfile()
		{
			GameRun run = new GameRun( extraData: "Levels" );
			run.AddFirstProfile( "Alice" );
			return run;
		}

		// The level as a level-map button loads it.
		static GameRun StartLevel( string level )
		{
			GameRun run = NewProfile();
			GameEngineApp.Instance.SetNeedMapLoad( @"Maps\" + level + @"\Map.map" );
			// The 0.1 s wait lets the pending map load run before the caller continues.
			run.Do( "wait 0.1" );
			return run;
		}

		static bool BallFound
		{
			// The cast throws if Ball is not an HOCollected, and reading Collected throws if no
			// entity has that name.
			get { return ( (HOCollected)Entities.Instance.GetByName( "Ball" ) ).Collected; }
		}

		[Fact]
		public void SaveWritesAnEmptySlotAtOnceAndAsksBeforeOverwriting()
		{
			using( GameRun run = StartLevel( "Level2" ) )
			{
				// The first save into an empty Slot1 closes the menu at once, with no confirmation
				// step.
				run.Do( Ball, "wait 1", Menu, PauseMenu + "Save", SaveWindow + @"HOSaveLevel\Slot1" );
				Assert.DoesNotContain( "HOMenuWindow", run.Screen() );
				SaveInfo first = Profile.SavesForSlots.Single();
				Assert.Equal( "Slot1.world", first.SaveFile );
				Assert.True( File.Exists( first.SaveFileFullPath ) );

				// The test levels bring no preview: the slot shows Data's placeholder for Level2.
				run.Do( "wait 1", Menu, PauseMenu + "Save" );
				// One of Level2's two progress points is found, so the slot caption reads 50%,
				// followed by the level info and the caption's \n and \r.
				Assert.Contains( "Button Slot1 \"50%, " + first.LevelInfo + "\\n\rLevel2\"", run.Screen() );
				run.Do( SaveWindow + @"HOSaveLevel\Slot1", SaveWindow + @"HOConfirmSaveWindow\HOConfirmSave\Cancel" );
				// Cancel on the overwrite prompt keeps the very same SaveInfo object.
				Assert.Same( first, Profile.SavesForSlots.Single() );

				run.Do( SaveWindow + @"HOSaveLevel\Slot1", SaveWindow + @"HOConfirmSaveWindow\HOConfirmSave\OK" );
				Assert.DoesNotContain( "HOMenuWindow", run.Screen() );
				SaveInfo second = Profile.SavesForSlots.Single();
				Assert.NotEqual( first.SaveID, second.SaveID );
				// OK replaces the save with a new SaveID and a ProgressTime more than 0.9 s later,
				// which matches the extra wait 1.
				Assert.True( second.ProgressTime > first.ProgressTime + 0.9f );
			}
		}

		[Fact]
		public void LoadBringsTheSavedLevelStateBack()
		{
			using( GameRun run = StartLevel( "Level2" ) )
			{
				run.Do( Ball, "wait 1" );
				Profile.SaveGame( "Slot2.world" );
				GameEngineApp.Instance.SetNeedMapLoad( @"Maps\Level2\Map.map" );
				// The game is saved straight to Slot2 and the map is then reloaded, so the ball is
				// unfound again before the save is loaded.
				run.Do( "wait 0.1" );
				Assert.False( BallFound );

				run.Do( Menu, PauseMenu + "Load" );
				// Slot1 was never written in this test, so it shows Empty and is disabled.
				Assert.Contains( "Button Slot1 \"Empty\" [0.275 0.22 0.725 0.36] disabled", run.Screen() );
				run.Do( @"click HiddenObjectGameWindow\HOMenuWindow\HOLoadWindow\HOLoadLevel\Slot2", "wait 0.6" );
				Assert.True( BallFound );
				Assert.Equal( 1, GameMap.Instance.ProgressCurrent );
				// The saved Time, between 1.6 and 2 s, is restored together with the level.
				Assert.InRange( GameMap.Instance.Time, 1.6f, 2f );
				Assert.Contains( "InvertoryItem Ball.png", run.Screen() );
				Assert.DoesNotContain( "HOMenuWindow", run.Screen() );
			}
		}

		[Fact]
		public void ExitToMainMenuAutosavesAndContinueLoadsIt()
		{
			using( GameRun run = StartLevel( "Level2" ) )
			{
				run.Do( Ball, Menu );
				run.Do( PauseMenu + "ExitToMainMenu" );
				// ExitToMainMenu sets AutoSave and unloads the map, and the main menu then offers
				// Continue.
				Assert.True( GameEngineApp.Instance.AutoSave );
				Assert.Null( GameMap.Instance );
				Assert.Contains( "Button Continue", run.Screen() );

				// Continue asks for confirmation, and OK loads the autosave.
				run.Do( @"click HOMainMenuWindow\HOMainMenu\Continue", @"click HOMainMenuWindow\HOConfirmContinueWindow\HOConfirmContinue\OK", "wait 0.6" );
				Assert.True( BallFound );
				Assert.Contains( "InvertoryItem Ball.png", run.Screen() );
			}
		}

		[Fact]
		public void LevelMapOpensFromContinueLoadsALevelOrGoesBack()
		{
			using( GameRun run = StartLevel( "Level2" ) )
			{
				// Cancel on the Continue prompt opens the level map instead of loading.
				run.Do( Menu, PauseMenu + "ExitToMainMenu", @"click HOMainMenuWindow\HOMainMenu\Continue", @"click HOMainMenuWindow\HOConfirmContinueWindow\HOConfirmContinue\Cancel" );
				run.Do( @"click HOMainMenuWindow\HOMapWindow\Control\Load" );
				Assert.Contains( "HOLoadWindow", run.Screen() );
				run.Do( @"click HOMainMenuWindow\HOMapWindow\HOLoadWindow\HOLoadLevel\Quit", @"click HOMainMenuWindow\HOMapWindow\Control\Cancel" );
				Assert.DoesNotContain( "HOMapWindow", run.Screen() );

				run.Do( @"click HOMainMenuWindow\HOMainMenu\Continue", @"click HOMainMenuWindow\HOConfirmContinueWindow\HOConfirmContinue\Cancel" );
				run.Do( @"click HOMainMenuWindow\HOMapWindow\Control\Level1", "wait 0.1" );
				Assert.Equal( "Level1", GameMap.Instance.Name );
			}
		}

		[Fact]
		public void LevelEndShowsStatisticsThenReplayOrTheLevelMap()
		{
			using( GameRun run = StartLevel( "Level2" ) )
			{
				run.Do( Ball, "wait 1" );
				// NeedMapLoad: with no map name ends the level; the statistics window is absent at
				// 1.8 s and present at 2.1 s.
				GameMap.Instance.AddScreenMessage( "NeedMapLoad:" );
				run.Do( "wait 1.8" );
				Assert.DoesNotContain( "HOStatisticsWindow", run.Screen() );
				run.Do( "wait 0.3" );
				// The time is expected as 0:00:0 followed by the whole seconds, which only holds
				// while Time stays below 10 s.
				Assert.Contains( "Control Time \"0:00:0" + (int)GameMap.Instance.Time + "\"", run.Screen() );
				Assert.Contains( "Control Help \"0\"", run.Screen() );
				Assert.Equal( "Kybok-Gold.png", Profile.SavesForStatistics.Single().Kubok );

				run.Do( Statistics + "Replay", "wait 0.1" );
				Assert.False( BallFound );

				GameMap.Instance.AddScreenMessage( "NeedMapLoad:" );
				// Exit from statistics leads to the level map, where Level2's cup and medal now
				// show and Level3 is offered.
				run.Do( "wait 2.1", Statistics + "Exit" );
				string screen = run.Screen();
				Assert.Contains( "Control Kybok2", screen );
				Assert.Contains( "Control Medal2", screen );
				Assert.Contains( "Button Level3", screen );
				Assert.Null( GameMap.Instance );
				run.Do( "key Escape" );
				// Escape from the level map leaves the main menu as the only control.
				Assert.Equal( "HOMainMenuWindow", run.App.ControlManager.Controls.Single().GetType().Name );
			}
		}

		[Fact]
		public void LastLevelEndsWithTheVideoThenTheMainMenu()
		{
			using( GameRun run = StartLevel( "Level13" ) )
			{
				// Level13 is the last level: after its statistics the end video shows Frame1 by 16
				// s and Frame2 by 25 s, and the main menu returns by 31 s.
				run.Do( "click 0.5 0.5", "wait 2.1", Statistics + "Exit", "wait 16" );
				Assert.Contains( "Control Frame1 \"The End\"", run.Screen() );
				run.Do( "wait 9" );
				Assert.Contains( "Control Frame2", run.Screen() );
				run.Do( "wait 6" );
				Assert.Equal( "HOMainMenuWindow", run.App.ControlManager.Controls.Single().GetType().Name );
			}
		}

		[Theory]
		[InlineData( @"click HiddenObjectGameWindow\Guard\NPCDialog\Close" )]
		[InlineData( "key Escape" )]
		public void NpcDialogClosingReportsItsNameToTheMap( string close )
		{
			using( GameRun run = StartLevel( "Level2" ) )
			{
				run.Do( Guard );
				// Clicking Guard opens the NPC dialog with its message; either way of closing it
				// must leave no pause menu behind.
				Assert.Contains( "Control Message \"Halt! Who goes there?\"", run.Screen() );
				run.Do( close, "wait 0.6" );
				Assert.DoesNotContain( "NPCDialogWindow", run.Screen() );
				Assert.DoesNotContain( "HOMenuWindow", run.Screen() );
				// The map's "DialogClosed:Guard" event adds its progress and ends the level.
				Assert.Equal( 1, GameMap.Instance.ProgressCurrent );
				run.Do( "wait 2" );
				Assert.Contains( "HOStatisticsWindow", run.Screen() );
			}
		}

		[Fact]
		public void SurveyOkQuits()
		{
			using( GameRun run = StartLevel( "Level2" ) )
			{
				run.Do( "console Survey", @"click HiddenObjectGameWindow\HOSurveyWindow\HOSurvey\Ok" );
				// The survey's Ok does not quit at once; the run has ended after 1.1 s.
				Assert.False( run.Ended );
				run.Do( "wait 1.1" );
				Assert.True( run.Ended );
			}
		}

		[Fact]
		public void SaveRecordsReadBackFromTheProfileFile()
		{
			using( GameRun run = StartLevel( "Level2" ) )
			{
				run.Do( Ball, "wait 1" );
				Profile.SaveGame( "Slot2.world" );
				Profile.SaveGame( "Slot1.world" );
				Profile.SaveGame( "Slot2.world" );
				// Four saves are made: Slot2, Slot1, Slot2 again and one without a file name.
				Profile.SaveGame();

				// Reading the profile from its directory checks what reached disk, not the
				// in-memory lists.
				HOUserProfile read = HOUserProfile.GetUserProfile( Profile.DirectoryPath );
				// Each slot file is listed once, Slot1 before Slot2, even though Slot2 was saved
				// twice.
				Assert.Equal( new[] { "Slot1.world", "Slot2.world" }, read.SavesForSlots.Select( s => s.SaveFile ) );
				SaveInfo slot = read.SavesForSlots[ 0 ];
				Assert.Equal( "Level2", slot.LevelName );
				Assert.Equal( @"Maps\Level2\Map.map", slot.MapFile );
				Assert.Equal( 1, slot.ProgressCurrent );
				Assert.Equal( 2, slot.ProgressTotal );
				Assert.Equal( Profile.SavesForSlots[ 0 ].SaveID, slot.SaveID );
				SaveInfo result = read.SavesForStatistics.Single();
				// The nameless save appears only as a statistics record, with an empty SaveFile.
				Assert.Equal( "", result.SaveFile );
				Assert.Equal( "Medal-Gold.png", result.Medal );
			}
		}

		// Results: "LevelN" passed, "LevelN-" played but not finished.
		[Theory]
		[InlineData( "", "Level1" )]
		[InlineData( "Level1", "Level1 Level2" )]
		[InlineData( "Level1 Level2-", "Level1 Level2" )]
		[InlineData( "Level4", "Level1 Level4 Level5" )]
		[InlineData( "Level5", "Level1 Level5 Level6 Level7 Level8 Level9 Level10" )]
		[InlineData( "Level7", "Level1 Level7 Level7a" )]
		[InlineData( "Level6 Level7a Level8 Level9 Level10-", "Level1 Level6 Level7a Level8 Level9 Level10" )]
		[InlineData( "Level10 Level9 Level8 Level7a Level6", "Level1 Level6 Level7a Level8 Level9 Level10 Level11" )]
		[InlineData( "Level11", "Level1 Level11 Level12" )]
		[InlineData( "Level12 Level13", "Level1 Level12 Level13" )]
		public void LevelMapUnlocksByTheChain( string results, string shown )
		{
			using( GameRun run = NewProfile() )
			{
				foreach( string result in results.Split( new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries ) )
				{
					string name = result.TrimEnd( '-' );
					// Each result becomes a save with 3 of 3 progress, or 0 of 3 when it ends with
					// -, and 100 s of time.
					Profile.Saves.Add( new SaveInfo( Profile, name ) { LevelName = name, ProgressCurrent = result.EndsWith( "-" ) ? 0 : 3, ProgressTotal = 3, ProgressTime = 100 } );
				}
				// The map window is built after the saves are added, so it reads them when it is
				// created.
				HOMapWindow map = new HOMapWindow();
				run.App.ControlManager.Controls.Add( map );

				// For example, results Level7 show Level1 Level7 Level7a: Level1 always, each
				// level with a save, and the levels its pass unlocks; Level2- shows Level2 but
				// unlocks nothing after it.
				List<string> levels = map.Controls[ 0 ].Controls.Where( c => c.Name.StartsWith( "Level" ) && c.Visible ).Select( c => c.Name ).ToList();
				Assert.Equal( shown, string.Join( " ", levels ) );
				foreach( SaveInfo save in Profile.Saves )
					Assert.Equal( save.IsPassed, map.Controls[ 0 ].Controls[ save.LevelName.Replace( "Level", "Kybok" ) ].Visible );
			}
		}

		[Theory]
		[InlineData( 1199.5f, 4, "Kybok-Gold.png", "Medal-Gold.png" )]
		[InlineData( 1200, 5, "Kybok-Silver.png", "Medal-Silver.png" )]
		[InlineData( 1799.5f, 9, "Kybok-Silver.png", "Medal-Silver.png" )]
		[InlineData( 1800, 10, "Kybok-Bronze.png", "Medal-Bronze.png" )]
		public void CupFollowsTheTimeAndMedalTheHints( float time, int hints, string cup, string medal )
		{
			using( GameRun run = StartLevel( "Level2" ) )
			{
				// The rows place the cup's changes at 1200 and 1800 s and the medal's at 5 and 10
				// hints, with one row on each side of every bound.
				GameMap.Instance.Time = time;
				GameMap.Instance.HelpUsed = hints;
				// SaveGame without a file returns the SaveInfo it records, which carries the
				// chosen cup and medal.
				SaveInfo info = Profile.SaveGame();
				Assert.Equal( cup, info.Kubok );
				Assert.Equal( medal, info.Medal );
			}
		}
	}
}
