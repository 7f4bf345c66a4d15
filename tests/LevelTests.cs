/*
 * Drives the hidden-object level through GameRun, which replays input commands such as "click",
 * "mouse", "key", "wait" and "console" and returns a text dump of the screen. Each test then
 * checks GameMap, entity and camera state against that dump. Most tests start from
 * GameRun.StartLevel; the script tests switch to the Script map through StartScript. At and Note
 * read the live singletons (Entities.Instance, GameMap.Instance and the default camera), so they
 * are valid only while a run is open and its map is loaded.
 */
using System;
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
		/// <summary>
		/// The trailing backslash lets a HUD control name be appended directly when building
		/// "click" paths.
		/// </summary>
		const string Hud = @"HiddenObjectGameWindow\HUD\";

		// The object's projected screen point (the camera comes from the curve).
		static string At( string objectName )
		{
			// At projects the entity's current world position through the current camera, so its
			// result goes stale after any camera move. The zoom test relies on this by computing
			// the point before zooming.
			Vec2 point;
			// If no entity has the name, or it is not a MapObject, this line throws, and the test
			// fails at the lookup rather than at a click.
			RendererWorld.Instance.DefaultCamera.ProjectToScreenCoordinates( ( (MapObject)Entities.Instance.GetByName( objectName ) ).Position, out point );
			// The invariant culture keeps a decimal point in "x y", so the text splices straight
			// into a "click" or "mouse" command under any locale.
			return string.Format( System.Globalization.CultureInfo.InvariantCulture, "{0} {1}", point.X, point.Y );
		}

		static GameMap.ScreenNote Note( string key )
		{
			// The "as" cast yields null when the entry is not a ScreenNote, so a caller reading
			// strikeout or text would then throw.
			return GameMap.Instance.notesList[ key ] as GameMap.ScreenNote;
		}

		[Fact]
		public void CheatKeysWorkOnlyAfterAShiftClickOnCheat()
		{
			// The first run adds a profile and opens the menu itself, so the Cheat button can be
			// tried before any level exists.
			using( GameRun run = new GameRun( extraData: "Levels" ) )
			{
				run.AddFirstProfile( "Alice" );
				run.Do( @"click HOMainMenuWindow\HOMainMenu\Cheat" );
				// A plain click on Cheat must leave cheats off; only the Shift-modified click
				// below turns them on.
				Assert.False( run.App.Cheats );
				run.Do( @"click Shift+HOMainMenuWindow\HOMainMenu\Cheat" );
				Assert.Contains( "Button Cheat [0.97 0.97 1 1] active", run.Screen() );
				// NewGame, then clicks through the newspaper and mode screens into the level,
				// where cheat key Q prints the object and helpIndex text.
				run.Do( @"click HOMainMenuWindow\HOMainMenu\NewGame", "click 0.5 0.5", "click 0.3 0.5", "key Q" );
				Assert.Contains( "Text \"object : Key   helpIndex : 1\"", run.Screen() );
				// D in a puzzle adds 120 stars to its Background.
				run.Do( "console ZamokPuzzle ZamokPuzzle.gui", "wait 1", "key D" );
				// 120 is the exact star count that D adds, so the assertion fails if D runs twice
				// or not at all.
				Assert.Equal( 120, run.App.FindControl( @"HiddenObjectGameWindow\ZamokPuzzle\ZamokPuzzle\Background" ).Controls.Count );
				// Escape leaves the puzzle first, so F2 is handled by the level window, which
				// opens the survey window.
				run.Do( "key Escape", "key F2" );
				Assert.NotNull( run.App.FindControl( @"HiddenObjectGameWindow\HOSurveyWindow" ) );
			}
			// In a run started by StartLevel, F2 opens no survey window, as the assertion shows.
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
				// At the start the progress bar's right edge is 0 (0 to 0 wide).
				Assert.Contains( "Control Progress [0 0.45 0 0.489]", run.Screen() );

				// The two-second wait lets the pick-up finish before Collected and progress are
				// read.
				run.Do( "click " + At( "Key" ), "wait 2" );
				Assert.True( ( (HOCollected)Entities.Instance.GetByName( "Key" ) ).Collected );
				Assert.Equal( 100, GameMap.Instance.ProgressCurrent );
				// One found object gives ProgressCurrent 100, and the bar's right edge moves from
				// 0 to 0.1.
				Assert.Contains( "Control Progress [0 0.45 0.1 0.489]", run.Screen() );
				// The collected key fills the first inventory slot, whose centre is about 0.05
				// 0.56; later clicks at that point hit it.
				Assert.Contains( "InvertoryItem Key.png \"Key.png\" [0.02 0.521 0.084 0.604]", run.Screen() );
				Assert.Contains( "Text \"Open the cup\" [0.22 0.05]", run.Screen() );

				// The key taken up sits under the pointer; a click on it over its slot puts it back.
				run.Do( "click 0.05 0.56", "mouse 0.4 0.3" );
				// The item is drawn centred on the pointer. The rectangle 0.368..0.432 by
				// 0.258..0.342 has centre 0.4 0.3 and the slot's 0.064 width.
				Assert.Contains( "InvertoryItem Key.png \"Key.png\" [0.368 0.258 0.432 0.342]", run.Screen() );
				// The pointer is moved back over the slot before the click. The short wait lets
				// the drop settle before the pointer moves away and the slot rectangle is checked.
				run.Do( "mouse 0.05 0.56", "click 0.05 0.56", "wait 0.1", "mouse 0.4 0.3" );
				Assert.Contains( "InvertoryItem Key.png \"Key.png\" [0.02 0.521 0.084 0.604]", run.Screen() );

				// Clicking the cup with empty hands does nothing; dragging the key onto it opens it.
				run.Do( "click " + At( "Cup" ) );
				Assert.Equal( 100, GameMap.Instance.ProgressCurrent );
				// The slot click picks the key up, the pointer goes to the cup's projected point,
				// and the down/up pair drops it there.
				run.Do( "click 0.05 0.56", "mouse " + At( "Cup" ), "down", "up", "wait 1" );
				Assert.Equal( 200, GameMap.Instance.ProgressCurrent );
				// After use the key is gone from the hand, so the cursor is back to "none" and no
				// InvertoryItem remains.
				Assert.Equal( "none", GameMap.Instance.Cursor );
				// The note stays in notesList, struck out, while the CupOpen dialog is open.
				Assert.True( Note( "Cup" ).strikeout );
				Assert.Contains( "Control Dialog \"CupOpen\"", run.Screen() );
				Assert.DoesNotContain( "InvertoryItem", run.Screen() );

				// Closing the dialog removes the note.
				run.Do( "click " + Hud + @"Dialog\Close", "wait 4" );
				// Four seconds cover the dialog closing and the note's removal.
				Assert.DoesNotContain( "Control Dialog", run.Screen() );
				Assert.False( GameMap.Instance.notesList.ContainsKey( "Cup" ) );
			}
		}

		[Fact]
		public void HelpShowsAHintThenRefusesDuringTheCooldown()
		{
			using( GameRun run = GameRun.StartLevel() )
			{
				// The first Help click assigns a hint to Key, disables the button and shows the
				// HelpFade control.
				run.Do( "click " + Hud + @"Panel\Help" );
				HOHelp hint = ( (HOCollected)Entities.Instance.GetByName( "Key" ) ).Help;
				Assert.NotNull( hint );
				Assert.Contains( "Button Help \"Help\" [0.01 0.1 0.095 0.16] disabled", run.Screen() );
				Assert.Contains( "Control HelpFade", run.Screen() );

				// A second click during the cooldown is refused: HelpUsed stays 1 and Key keeps
				// the same HOHelp instance.
				run.Do( "click " + Hud + @"Panel\Help" );
				Assert.Equal( 1, GameMap.Instance.HelpUsed );
				Assert.Same( hint, ( (HOCollected)Entities.Instance.GetByName( "Key" ) ).Help );

				// After 21 seconds the fade is gone and the button is no longer drawn disabled,
				// while HelpStatus reads _HelpStatus.Disable.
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
				// Saved so that zooming out and Default can be checked for an exact return; Vec3
				// equality here has no tolerance.
				Vec3 start = RendererWorld.Instance.DefaultCamera.Position;
				// The zoom aims at the pointer: the key under it stays there, and a click there finds it.
				string key = At( "Key" );
				run.Do( "click " + Hud + @"Zoom\ZoomIn", "mouse " + key, "wait 1" );
				// The zoom control swaps ZoomIn for ZoomOut while zoomed in.
				Assert.Contains( "Button ZoomOut", run.Screen() );
				Assert.NotEqual( start, RendererWorld.Instance.DefaultCamera.Position );
				// The click uses the point computed before the zoom; it still collects Key because
				// the zoom is aimed at the pointer.
				run.Do( "click " + key, "wait 2" );
				Assert.True( ( (HOCollected)Entities.Instance.GetByName( "Key" ) ).Collected );
				run.Do( "click " + Hud + @"Zoom\ZoomOut", "wait 1" );
				Assert.Contains( "Button ZoomIn", run.Screen() );
				// Zooming out restores the saved position exactly.
				Assert.Equal( start, RendererWorld.Instance.DefaultCamera.Position );

				// The wheel turned up zooms in, turned down zooms out.
				run.Do( "mouse 0.5 0.5", "wheel 120", "wait 1" );
				// A wheel delta of 120 zooms in like the button, and -120 undoes it back to the
				// start position.
				Assert.Contains( "Button ZoomOut", run.Screen() );
				run.Do( "wheel -120", "wait 1" );
				Assert.Equal( start, RendererWorld.Instance.DefaultCamera.Position );

				// Each button press stops at the next curve point.
				run.Do( "click " + Hud + @"Camera\Right", "wait 1" );
				// CurrentCameraCurveTime counts curve points. One Right press moves from 0 to 1,
				// which puts the camera at -30 4 1.
				Assert.Equal( 1, GameMap.Instance.CurrentCameraCurveTime );
				Assert.Equal( new Vec3( -30, 4, 1 ), RendererWorld.Instance.DefaultCamera.Position );
				run.Do( "click " + Hud + @"Camera\Left", "wait 1" );
				Assert.Equal( 0, GameMap.Instance.CurrentCameraCurveTime );
				// Default returns to curve time 0 and the start position from point 1, as well as
				// from a zoom.
				run.Do( "click " + Hud + @"Camera\Right", "wait 1", "click " + Hud + @"Camera\Default", "wait 1" );
				Assert.Equal( 0, GameMap.Instance.CurrentCameraCurveTime );
				Assert.Equal( start, RendererWorld.Instance.DefaultCamera.Position );
			}
		}

		// tests/Levels/Maps/Script: Key (for Cup), Letter (a clickable item and a counter), Far out of view.
		static GameRun StartScript()
		{
			// StartLevel first, so a profile and the HUD window exist before the other map
			// replaces Level1.
			GameRun run = GameRun.StartLevel();
			// SetNeedMapLoad only requests the load; the frames run by the following "wait"
			// perform it before the caller sees the run, which the caller must dispose.
			run.App.SetNeedMapLoad( @"Maps\Script\Map.map" );
			run.Do( "wait 0.1" );
			return run;
		}

		[Fact]
		public void AnObjectThatTookItsItemGetsNoMoreHints()
		{
			using( GameRun run = StartScript() )
			{
				// In the Script map the collected key is taken from the inventory at 0.13 0.56 and
				// dragged onto the cup, which spends the cup's item.
				run.Do( "click " + At( "Key" ), "wait 2", "click 0.13 0.56", "mouse " + At( "Cup" ), "down", "up", "wait 1" );
				run.Do( "click " + Hud + @"Panel\Help" );
				// Once the cup has taken its item, Help passes it over and gives the hint to
				// Letter instead.
				Assert.Null( ( (HOCollected)Entities.Instance.GetByName( "Cup" ) ).Help );
				Assert.NotNull( ( (HOCollected)Entities.Instance.GetByName( "Letter" ) ).Help );
			}
		}

		[Fact]
		public void ClickedLetterRunsItsEventWhoseCallsMoveTheCamera()
		{
			using( GameRun run = StartScript() )
			{
				// Letter is collected, then clicked in the first slot. Its event's calls move the
				// camera to -10 20 1, and GameMap logs the GetCameraPos call.
				run.Do( "click " + At( "Letter" ), "wait 2", "click 0.05 0.56", "wait 0.1" );
				Assert.Equal( new Vec3( -10, 20, 1 ), RendererWorld.Instance.DefaultCamera.Position );
				Assert.Contains( "GameMap: GetCameraPos = -10 20 1", run.Log );

				// Far is in the new view; its event repeats, so it stays enabled and fires again.
				run.Do( "click 0.5 0.5", "click 0.5 0.5" );
				// Both clicks at the centre hit Far in the new view, and progress ends at 20, so
				// the event was still enabled for the second click.
				Assert.Equal( 20, GameMap.Instance.ProgressCurrent );
			}
		}

		[Fact]
		public void CounterUpdatedTwiceLoadsWithItsLastDigit()
		{
			using( GameRun run = StartScript() )
			{
				// Collecting Letter updates the counter, then the level is saved to Slot1 through
				// the pause menu's Save window.
				run.Do( "click " + At( "Letter" ), "wait 1", "click " + Hud + @"Panel\Menu", @"click HiddenObjectGameWindow\HOMenuWindow\HOMenu\Save",
					@"click HiddenObjectGameWindow\HOMenuWindow\HOSaveWindow\HOSaveLevel\Slot1", "wait 1" );
				// Reloading the map from its file drops the counter, so its return can only come
				// from the save.
				run.App.SetNeedMapLoad( @"Maps\Script\Map.map" );
				run.Do( "wait 0.1" );
				Assert.DoesNotContain( "PicItem Count", run.Screen() );
				run.Do( "click " + Hud + @"Panel\Menu", @"click HiddenObjectGameWindow\HOMenuWindow\HOMenu\Load",
					@"click HiddenObjectGameWindow\HOMenuWindow\HOLoadWindow\HOLoadLevel\Slot1", "wait 1" );
				// After loading Slot1, the counter shows Digit3, the digit from its last update.
				Assert.Contains( "Digit3.png\"", run.Screen() );
			}
		}

		[Fact]
		public void AvatarDialogOpensAndClosesWithTheLevelHint()
		{
			using( GameRun run = GameRun.StartLevel() )
			{
				// The avatar button opens the AvatarWin dialog, which carries the level's FindKey
				// message.
				run.Do( "click " + Hud + @"Panel\Avatar", "wait 1" );
				Assert.Contains( "Control Dialog \"AvatarWin\"", run.Screen() );
				Assert.Contains( "Control Message \"FindKey\"", run.Screen() );

				// Clicking inside the dialog area closes it, and the avatar button is enabled
				// again.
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
				// The screen message "counter_add" creates a counter named Keys; its last field,
				// 3, selects Digit3.png, as both assertions show.
				GameMap.Instance.AddScreenMessage( "counter_add:Keys, 40, 300, 3" );
				run.Do( "wait 1" );
				// The control's texture carries the full virtual path under Gui\MyGUI\Pics, while
				// the screen dump shows only the file name.
				Assert.Equal( @"Gui\MyGUI\Pics\Digit3.png", run.App.FindControl( Hud + @"Panel\Keys" ).BackTexture.Name );
				Assert.Contains( "PicItem Keys \"Digit3.png\" [0.04 0.391 0.064 0.432]", run.Screen() );
			}
		}

		[Fact]
		public void DelayedHideHudHidesTheHudAfterASecond()
		{
			using( GameRun run = GameRun.StartLevel() )
			{
				// The HUD is checked at 0.9 s and again at 1.1 s, which brackets the one-second
				// delay from both sides.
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
				// GameMap.Time must not advance while the pause window is up; the following
				// one-second wait checks that.
				float paused = GameMap.Instance.Time;
				run.Do( "wait 1" );
				Assert.Equal( paused, GameMap.Instance.Time );
				// A click anywhere ends the pause, and Time moves on again.
				run.Do( "click 0.5 0.5", "wait 1" );
				Assert.DoesNotContain( "HOPauseWindow", run.Screen() );
				Assert.True( GameMap.Instance.Time > paused );

				run.Do( "key Escape" );
				Assert.Contains( "HOMenuWindow", run.Screen() );
				run.Do( @"click HiddenObjectGameWindow\HOMenuWindow\HOMenu\ExitToMainMenu" );
				// Leaving to the main menu unloads the map, so GameMap.Instance is null. It also
				// writes exactly one autosave.world under the user directory, which enables
				// Continue.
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
				// WorldSave returns true on success; the test then loads the same file back into
				// the running level.
				Assert.True( GameEngineApp.Instance.WorldSave( file ) );

				GameEngineApp.Instance.SetNeedWorldLoad( file );
				// One input step runs a frame, so the pending world load happens. Time must come
				// back within 0.1 of the value saved.
				run.Do( "mouse 0.5 0.5" );
				Assert.InRange( GameMap.Instance.Time, time, time + 0.1f );
				run.Do( "wait 1" );
				Assert.Equal( 100, GameMap.Instance.ProgressCurrent );
				// The loaded world still names Level1 as its source map, and it keeps the
				// collected key, the Cup note, the inventory item and the bar width.
				Assert.Equal( @"Maps\Level1\Map.map", GameMap.Instance.SourceMapVirtualFileName );
				HOCollected key = (HOCollected)Entities.Instance.GetByName( "Key" );
				Assert.True( key.Collected && !key.Visible );
				Assert.Equal( "Open the cup", Note( "Cup" ).text );
				Assert.Contains( "InvertoryItem Key.png", run.Screen() );
				Assert.Contains( "Control Progress [0 0.45 0.1 0.489]", run.Screen() );
			}
		}
	}
}
