/*
 * Drives the main menu with no level loaded: profiles, options, help, about, exit, and the
 * new-game and continue flows. Restart tests dispose one GameRun and open another on the same
 * UserDirectory, so what the second run reads comes from files the first run wrote. Options live
 * in static GameEngineApp and EngineApp members that survive between runs. ResetOptions therefore
 * restores start-up values before a restarted run reads its config, and again in finally blocks
 * for the tests that follow.
 */
using System;
using System.IO;
using Engine;
using Engine.MathEx;
using Game;
using Xunit;

namespace Tests
{
	public class MenuTests
	{
		const string Menu = @"HOMainMenuWindow\HOMainMenu\";
		const string Options = @"HOMainMenuWindow\HOOptionsWindow\HOOptions\";

		/// <summary>The option values as the program starts without a config.</summary>
		static void ResetOptions()
		{
			// These are the start-up values without a config; restoring them proves that a
			// restarted run's values come from the file.
			GameEngineApp.MusicVolume = .8f;
			GameEngineApp.SoundVolume = .8f;
			GameEngineApp.Gamma = 1;
			GameEngineApp.ShowRealSystemCursor = false;
			GameEngineApp.Instance.UsePostEffects = false;
			GameEngineApp.Instance.EasyMode = false;
			EngineApp.Instance.FullScreen = false;
			EngineApp.Instance.VideoMode = new Vec2i( 1024, 768 );
		}

		static int ProfileFiles( GameRun run )
		{
			// Counts one user.info per profile anywhere under UserProfiles.
			return Directory.GetFiles( Path.Combine( run.UserDirectory, "UserProfiles" ), "user.info", SearchOption.AllDirectories ).Length;
		}

		[Fact]
		public void ProfilesAddSelectRenameDelete()
		{
			using( GameRun run = new GameRun() )
			{
				const string select = @"HOMainMenuWindow\ProfileSelect\";
				run.AddFirstProfile( "Alice" );
				// Adding a profile makes it current, so Bob becomes CurrentUserName.
				run.Do( "click " + Menu + "SelectProfile", "click " + select + @"ProfileSelect\AddProfile", "type Bob", "key Return" );
				Assert.Equal( "Bob", HOUserProfileManager.CurrentUserName );

				// Rows of the list from its top: Alice, Bob.
				run.Do( "click " + Menu + "SelectProfile", "click 0.4 0.25", "click " + select + @"ProfileSelect\OK" );
				Assert.Contains( "MenuTextBox ProfileName \"Alice\"", run.Screen() );

				run.Do( "click " + Menu + "SelectProfile", "click " + select + @"ProfileSelect\RenameProfile" );
				run.Do( "key Back", "key Back", "key Back", "key Back", "key Back", "type Carol", "key Return" );
				// The list marks the current profile with "*", so the rename of current Alice
				// shows as "*Carol".
				Assert.Contains( "ListBox Profiles \"Bob\\n*Carol\"", run.Screen() );

				// Deleting current Carol, confirming, then Cancel leaves Bob as the only profile.
				// One file remains, and Bob is made current.
				run.Do( "click " + select + @"ProfileSelect\DeleteProfile", "click " + select + @"ProfileDelete\ProfileDelete\OK",
					"click " + select + @"ProfileSelect\Cancel" );
				Assert.Equal( new[] { "Bob" }, HOUserProfileManager.Instance.UserProfiles );
				Assert.Equal( 1, ProfileFiles( run ) );
				Assert.Contains( "MenuTextBox ProfileName \"Bob\"", run.Screen() );

				// Renaming a profile that is not current (Bob, while Dave is) keeps Dave current.
				run.Do( "click " + Menu + "SelectProfile", "click " + select + @"ProfileSelect\AddProfile", "type Dave", "key Return" );
				run.Do( "click " + Menu + "SelectProfile", "click 0.4 0.25", "click " + select + @"ProfileSelect\RenameProfile", "type by", "key Return",
					"click " + select + @"ProfileSelect\Cancel" );
				// Dave stays in the ProfileName box after Bob's rename.
				Assert.Contains( "MenuTextBox ProfileName \"Dave\"", run.Screen() );
			}
		}

		[Theory]
		[InlineData( "" )]
		[InlineData( "   " )]
		public void EmptyProfileNameIsRefused( string name )
		{
			using( GameRun run = new GameRun() )
			{
				// Typed as the device does (its "type" command trims the text).
				foreach( char c in Environment.UserName )
					run.Do( "key Back" );
				// DoType bypasses that trim, so the blank case reaches the edit box as spaces.
				run.App.DoType( name );
				Assert.Contains( "Button OK \"OK\" [0.32 0.545 0.48 0.62] disabled", run.Screen() );

				// Enter bypasses the disabled button; the manager refuses the name and the dialog comes back.
				run.Do( "key Return" );
				Assert.Empty( HOUserProfileManager.Instance.UserProfiles );
				// The add dialog is shown again with the default text, Environment.UserName, which
				// the Back presses above erased.
				Assert.Contains( "EditBox Edit \"" + Environment.UserName + "\"", run.Screen() );
			}
		}

		[Theory]
		[InlineData( @"ProfileSelect\AddProfile", "ProfileAdd" )]
		[InlineData( @"ProfileSelect\RenameProfile", "ProfileRename" )]
		public void TakenProfileNameShowsProfileExist( string button, string dialog )
		{
			using( GameRun run = new GameRun() )
			{
				run.AddFirstProfile( "Alice" );
				run.Do( "click " + Menu + "SelectProfile", @"click HOMainMenuWindow\ProfileSelect\ProfileSelect\AddProfile", "type Bob", "key Return" );
				run.Do( "click " + Menu + "SelectProfile", @"click HOMainMenuWindow\ProfileSelect\" + button );
				foreach( char c in "Bob" )
					run.Do( "key Back" );
				// "alice" differs from "Alice" only in case, yet ProfileExist appears, and the
				// profile list is unchanged.
				run.Do( "type alice", "key Return" );

				string path = @"HOMainMenuWindow\ProfileSelect\" + dialog + @"\ProfileExist\ProfileExist\OK";
				Assert.NotNull( run.App.FindControl( path ) );
				run.Do( "click " + path );
				// OK closes only the ProfileExist box; the add or rename dialog stays open for
				// another name.
				Assert.Null( run.App.FindControl( path ) );
				Assert.NotNull( run.App.FindControl( @"HOMainMenuWindow\ProfileSelect\" + dialog ) );
				Assert.Equal( new[] { "Alice", "Bob" }, HOUserProfileManager.Instance.UserProfiles );
			}
		}

		[Fact]
		public void ProfilesAndCurrentProfileAreReadBackAfterRestart()
		{
			string userDirectory;
			using( GameRun run = new GameRun() )
			{
				run.AddFirstProfile( "Alice" );
				run.Do( "click " + Menu + "SelectProfile", @"click HOMainMenuWindow\ProfileSelect\ProfileSelect\AddProfile", "type Bob", "key Return" );
				userDirectory = run.UserDirectory;
			}
			// Cleared so that the second run can only learn the current profile from disk.
			GameEngineApp.CurrentProfileName = "";
			using( GameRun run = new GameRun( userDirectory ) )
			{
				Assert.Equal( new[] { "Alice", "Bob" }, HOUserProfileManager.Instance.UserProfiles );
				Assert.Equal( "Bob", GameEngineApp.CurrentProfileName );
				Assert.Contains( "MenuTextBox ProfileName \"Bob\"", run.Screen() );
			}
		}

		[Fact]
		public void OptionsAreSetByOkAndKeptAfterRestart()
		{
			string userDirectory;
			using( GameRun run = new GameRun() )
			{
				run.AddFirstProfile( "Alice" );
				run.Do( "click " + Menu + "Options", "click 0.6 0.2", "click 0.55 0.27" );
				// The click at 0.6 0.2 sets SoundVolume to 0.444; the other clicks set the values
				// checked after the restart.
				Assert.Contains( "ScrollBarEx SoundVolume [0.5 0.185 0.725 0.227] value 0.444", run.Screen() );
				run.Do( "click " + Options + "ScreenResolution",
					"click " + Options + "FullScreen", "click " + Options + "EasyMode", "click 0.68 0.58", "click " + Options + "Ok" );
				userDirectory = run.UserDirectory;
			}
			ResetOptions();
			using( GameRun run = new GameRun( userDirectory ) )
			{
				try
				{
					// The volumes are compared to three decimal places, since the slider value is
					// not an exact decimal.
					Assert.Equal( 0.444f, GameEngineApp.SoundVolume, 3 );
					Assert.Equal( 0.222f, GameEngineApp.MusicVolume, 3 );
					Assert.Equal( 1.3f, GameEngineApp.Gamma );
					Assert.True( run.App.EasyMode );
					Assert.True( run.App.FullScreen );
					Assert.Equal( new Vec2i( 1280, 720 ), run.App.VideoMode );
				}
				finally
				{
					ResetOptions();
				}
			}
		}

		[Fact]
		public void OnAGeForceThePostEffectsAndCursorOptionsAreShownAndKept()
		{
			// With GAME_GPU set to GeForce, the options window shows no GammaControl, and the
			// post-effects and system-cursor settings persist.
			Environment.SetEnvironmentVariable( "GAME_GPU", "GeForce" );
			try
			{
				string userDirectory;
				using( GameRun run = new GameRun() )
				{
					run.AddFirstProfile( "Alice" );
					run.Do( "click " + Menu + "Options" );
					Assert.DoesNotContain( "GammaControl", run.Screen() );
					// Post effects are on by default with shader model 2.
					run.Do( "click " + Options + "SystemCursor", "click " + Options + "Ok" );
					userDirectory = run.UserDirectory;
				}
				ResetOptions();
				using( GameRun run = new GameRun( userDirectory ) )
				{
					Assert.True( run.App.UsePostEffects );
					Assert.True( GameEngineApp.ShowRealSystemCursor );
				}
			}
			finally
			{
				// Cleared in finally, so later runs see no GAME_GPU value.
				Environment.SetEnvironmentVariable( "GAME_GPU", null );
				ResetOptions();
			}
		}

		[Fact]
		public void OptionsQuitRestoresLiveValuesAndDropsTheRest()
		{
			using( GameRun run = new GameRun() )
			{
				run.AddFirstProfile( "Alice" );
				// Options are static: an earlier test may have left other values.
				float soundVolume = GameEngineApp.SoundVolume;
				float gamma = GameEngineApp.Gamma;
				bool easyMode = run.App.EasyMode;
				// Sound, easy mode and gamma are changed, then Quit is pressed instead of Ok.
				run.Do( "click " + Menu + "Options", "click 0.6 0.2", "click " + Options + "EasyMode", "click 0.68 0.58", "click " + Options + "Quit" );
				Assert.Equal( soundVolume, GameEngineApp.SoundVolume );
				Assert.Equal( gamma, GameEngineApp.Gamma );
				// Quit puts back the values read before the window opened and closes the options
				// window.
				Assert.Equal( easyMode, run.App.EasyMode );
				Assert.Null( run.App.FindControl( @"HOMainMenuWindow\HOOptionsWindow" ) );
			}
		}

		[Theory]
		[InlineData( @"click HOMainMenuWindow\HOHelpWindow\HOHelp\ExitButton" )]
		[InlineData( "key Escape" )]
		public void HelpOpensAndCloses( string close )
		{
			using( GameRun run = new GameRun() )
			{
				run.AddFirstProfile( "Alice" );
				run.Do( "click " + Menu + "Help" );
				Assert.Contains( "ExtraTextBox HelpText \"Find the objects", run.Screen() );
				run.Do( close );
				Assert.DoesNotContain( "HOHelpWindow", run.Screen() );
			}
		}

		[Fact]
		public void TextBoxesWithoutAFontDrawWithTheDefaultFont()
		{
			using( GameRun run = new GameRun() )
			{
				ExtraTextBox help = new ExtraTextBox();
				// Neither control is given a font; both must still draw their text.
				help.Text = "Find the objects";
				MenuTextBox profile = new MenuTextBox();
				profile.WordWrap = true;
				profile.Text = "Alice\nBob";
				run.App.ControlManager.Controls.Add( help );
				run.App.ControlManager.Controls.Add( profile );
				run.Do( "wait 0.1" );
				Assert.Contains( "Text \"Find the objects\"", run.Screen() );
				// With WordWrap, the second line "Bob" is drawn as its own Text entry.
				Assert.Contains( "Text \"Bob\"", run.Screen() );
			}
		}

		[Fact]
		public void AboutAndHelpOpenFromPauseMenuAndClose()
		{
			using( GameRun run = GameRun.StartLevel( false ) )
			{
				run.Do( "key Escape", @"click HiddenObjectGameWindow\HOMenuWindow\HOMenu\About" );
				// About replaces the pause menu, so Resume is absent until About's Quit is
				// pressed.
				Assert.DoesNotContain( "Button Resume", run.Screen() );
				run.Do( @"click HiddenObjectGameWindow\HOMenuWindow\AboutWindow\AboutWindow\Quit" );
				Assert.DoesNotContain( "AboutWindow", run.Screen() );
				Assert.Contains( "Button Resume", run.Screen() );

				// Help closed by Space leaves the level paused under the menu.
				run.Do( @"click HiddenObjectGameWindow\HOMenuWindow\HOMenu\Help", "key Space" );
				// Closing Help with Space returns to the menu with the level window still paused.
				Assert.True( run.App.GetGameWindow<HiddenObjectGameWindow>().Pause );

				// Exit ends the program from the pause menu.
				run.Do( @"click HiddenObjectGameWindow\HOMenuWindow\HOMenu\Exit", "wait 2" );
				Assert.True( run.Ended );
			}
		}

		[Fact]
		public void ExitAsksAndEndsOnOk()
		{
			using( GameRun run = new GameRun() )
			{
				run.AddFirstProfile( "Alice" );
				run.Do( "click " + Menu + "Exit", @"click HOMainMenuWindow\HOConfirmExitWindow\HOConfirmExit\Cancel" );
				// Cancel keeps the program running and closes the confirm window; only OK ends it.
				Assert.False( run.Ended );
				Assert.DoesNotContain( "HOConfirmExit", run.Screen() );
				run.Do( "click " + Menu + "Exit", @"click HOMainMenuWindow\HOConfirmExitWindow\HOConfirmExit\OK", "wait 2" );
				Assert.True( run.Ended );
			}
		}

		[Fact]
		public void NewGameShowsNewspaperThenModeThenLevel1()
		{
			using( GameRun run = new GameRun( extraData: "Levels" ) )
			{
				run.AddFirstProfile( "Alice" );
				run.Do( "click " + Menu + "NewGame" );
				// The newspaper comes first, and a click anywhere moves to the mode choice.
				Assert.Contains( "Control Newspaper", run.Screen() );
				run.Do( "click 0.5 0.5" );
				Assert.Contains( "Control FlagEasy", run.Screen() );
				run.Do( @"click HOMainMenuWindow\HOSelectModeWindow\\FlagEasy" );
				Assert.True( run.App.EasyMode );
				Assert.Contains( "Control HUD", run.Screen() );
				// EasyMode is set back, so later tests start in normal mode.
				run.App.EasyMode = false;
			}
		}

		[Theory]
		[InlineData( "OK", 0 )]
		[InlineData( "Cancel", 1 )]
		public void NewGameWithSavesAsksAndOkResetsTheProfile( string answer, int savesLeft )
		{
			using( GameRun run = GameRun.StartLevel( false ) )
			{
				run.Do( "key Escape", @"click HiddenObjectGameWindow\HOMenuWindow\HOMenu\ExitToMainMenu" );
				// Leaving the level writes an autosave, so NewGame asks first. OK clears the
				// profile's saves to 0, Cancel keeps the one autosave, and the newspaper follows
				// either way.
				run.Do( "click " + Menu + "NewGame", @"click HOMainMenuWindow\HOConfirmNewGameWindow\HOConfirmNewGame\" + answer );
				Assert.Equal( savesLeft, HOUserProfileManager.Instance.CurentUserProfile.Saves.Count );
				Assert.Contains( "Control Newspaper", run.Screen() );
			}
		}

		[Fact]
		public void ContinueLoadsTheAutosave()
		{
			using( GameRun run = GameRun.StartLevel( false ) )
			{
				run.Do( "key Escape", @"click HiddenObjectGameWindow\HOMenuWindow\HOMenu\ExitToMainMenu" );
				Assert.Contains( "Button Continue", run.Screen() );
				// Continue asks for confirmation; OK loads the autosave into the level HUD and
				// removes the main menu.
				run.Do( "click " + Menu + "Continue", @"click HOMainMenuWindow\HOConfirmContinueWindow\HOConfirmContinue\OK" );
				Assert.Contains( "Control HUD", run.Screen() );
				Assert.DoesNotContain( "HOMainMenuWindow", run.Screen() );
			}
		}
	}
}
