/*
 * Loads the Machines, CutScene and Evolution maps from the Levels data and drives their machine
 * windows with GameRun commands. Each test checks entity fields, GameMap progress and camera
 * positions. Load requests the map and runs one frame, so entities exist before Get looks them up
 * by name. Some tests call entity methods or ShahtaWindow.PositionData directly to pin rules that
 * the UI reaches less precisely. The default camera and the static ToggleSceneManager state
 * outlive a single run, so tests set what they depend on themselves.
 */
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.Renderer;
using Game;
using GameEntities;
using GameEntities.Entities;
using Xunit;

namespace Tests
{
	/// <summary>Scene machines, toggled sub-scenes, cut scenes and the Evolution mode, on the maps in Levels\Maps.</summary>
	public class MachinesTests
	{
		/// <summary>
		/// Unlike the level tests, the prefix has no trailing backslash, so each path below starts
		/// with one.
		/// </summary>
		const string Hud = "HiddenObjectGameWindow";

		static GameRun Load( string map )
		{
			GameRun run = new GameRun( extraData: "Levels" );
			run.App.SetNeedMapLoad( @"Maps\" + map + @"\Map.map" );
			// One DoFrame carries out the requested load before the run is returned; the caller
			// disposes it.
			run.App.DoFrame();
			return run;
		}

		static T Get<T>( string name ) where T : Entity
		{
			// The cast throws InvalidCastException when the named entity has another type, so a
			// map change shows up at the lookup.
			return (T)Entities.Instance.GetByName( name );
		}

		[Fact]
		public void CraneSlidersAndMagnetCarryTheBoxAndTheMapClosesTheWindow()
		{
			using( GameRun run = Load( "Machines" ) )
			{
				HOCrane crane = Get<HOCrane>( "Krane" );
				HOCollected box = Get<HOCollected>( "Box" );
				// Sliders: horizontal -5..5 at x 0.34..0.66 (y 0.41), vertical 0..8 (y 0.48).
				run.Do( "console cmd Kran", "wait 2", "click 0.564 0.41", "click 0.58 0.48" );
				// With the horizontal range -5..5 over x 0.34..0.66, the click at 0.564 is
				// (0.564-0.34)/0.32 = 0.7 of the way, giving -5+7 = 2. The vertical slider maps
				// 0.58 to 0.75 of 0..8, giving 6.
				Assert.Equal( 2f, crane.HorizontalValue );
				Assert.Equal( 6f, crane.VerticalValue );
				run.Do( "click " + Hud + @"\KranWindow\ControlWindowBig\Button" );
				Assert.True( crane.IsMagneting );
				// By the same mapping, 0.404 sets the horizontal value to -3; the magnet carries
				// the box, which ends at 37 0 4.
				run.Do( "click 0.404 0.41" );
				Assert.Equal( new Vec3( 37, 0, 4 ), box.Position );
				// Releasing the magnet drops the box. After 1.5 s progress is 10 and the crane
				// window has closed.
				run.Do( "click " + Hud + @"\KranWindow\ControlWindowBig\Button", "wait 1.5" );
				Assert.False( crane.IsMagneting );
				Assert.Equal( 10, GameMap.Instance.ProgressCurrent );
				Assert.DoesNotContain( "KranWindow", run.Screen() );
			}
		}

		[Fact]
		public void CatapultAimedAtTheTargetHitsAndCannonWindowDrivesItsOwnEntity()
		{
			using( GameRun run = Load( "Machines" ) )
			{
				HOKatapulta katapulta = Get<HOKatapulta>( "Katapulta_0" );
				run.Do( "console cmd Katapulta", "wait 2", "click 0.564 0.41", "click 0.564 0.48" );
				// Katapulta_0's sliders read 12 and 5 after these clicks; the Button then fires,
				// the target is hit, and the window closes.
				Assert.Equal( 12f, katapulta.HorizontalValue );
				Assert.Equal( 5f, katapulta.VerticalValue );
				run.Do( "click " + Hud + @"\KatapultaWindow\ControlWindow\Button", "wait 2" );
				Assert.Equal( 10, GameMap.Instance.ProgressCurrent );
				Assert.DoesNotContain( "KatapultaWindow", run.Screen() );

				// The lever's script sends "CannonWindow:Pushka_0".
				run.Do( "click 0.5 0.5", "wait 2", "click 0.34 0.41" );
				// The left end of the slider (0.34) sets Pushka_0 to -30 while Katapulta_0 keeps
				// 12, so the cannon window drives only the entity named in its message.
				Assert.Equal( -30f, Get<HOKatapulta>( "Pushka_0" ).HorizontalValue );
				Assert.Equal( 12f, katapulta.HorizontalValue );
				// CloseCannonWindow is sent as a screen message, the same way the map's scripts
				// send it.
				GameMap.Instance.AddScreenMessage( "CloseCannonWindow" );
				run.Do( "wait 2" );
				Assert.DoesNotContain( "CannonWindow", run.Screen() );
			}
		}

		[Fact]
		public void CloudMovesLightsTheTorchAndWatersTheTree()
		{
			using( GameRun run = Load( "Machines" ) )
			{
				HOCollected cloud = Get<HOCollected>( "Oblako_0" );
				HOCollected torch = Get<HOCollected>( "Fakel_1" );
				string o = Hud + @"\OblakoWindow\Oblako\";
				// Up (+X) for 0.2 s over the torch, lightning; Right (-Y) for 0.2 s over the tree, rain.
				run.Do( "console cmd Oblako", "wait 2", "mouse 0.42 0.4", "down", "wait 0.2", "up" );
				// The cloud's X must fall within 1.5..2.5 rather than an exact value, which
				// absorbs frame timing during the 0.2 s hold.
				Assert.InRange( cloud.Position.X, 1.5f, 2.5f );
				run.Do( "click " + o + "buttonMolnia" );
				// Lightning over the torch sets its Status to 1 and shows its attached Fire
				// object.
				Assert.Equal( 1, torch.Status );
				Assert.True( torch.GetAttachedObjectByAlias( "Fire" ).Visible );
				run.Do( "mouse 0.5 0.5", "down", "wait 0.2", "up", "click " + o + "buttonRain", "wait 2" );
				Assert.InRange( cloud.Position.Y, -17.5f, -16.5f );
				// The rain over the tree adds the second 10 to progress and closes the cloud
				// window.
				Assert.Equal( 20, GameMap.Instance.ProgressCurrent );
				Assert.DoesNotContain( "OblakoWindow", run.Screen() );
			}
		}

		[Fact]
		public void HelicopterHooksTheCargoAndDeliversItOntoThePlatform()
		{
			using( GameRun run = Load( "Machines" ) )
			{
				HOKranVertolet heli = Get<HOKranVertolet>( "l6_vertolet01_0" );
				HOCollected cargo = Get<HOCollected>( "Cargo_1" );
				string v = "click " + Hud + @"\KranVertoletWindow\KranVertolet\";
				// Holding at 0.42 0.37 for 0.8 s lowers the hook over the cargo; buttonAttach
				// hooks it, then Close is tried.
				run.Do( "console cmd KranVertolet", "wait 1", "mouse 0.42 0.37", "down", "wait 0.8", "up", v + "buttonAttach", v + "Close", "wait 1" );
				// Leaving is refused while the cargo hangs on the hook.
				Assert.Contains( "KranVertoletWindow", run.Screen() );
				// Holding at 0.5 0.266 for 0.8 s carries the cargo over the platform, and
				// buttonDetach drops it within x 3..5.
				run.Do( "mouse 0.5 0.266", "down", "wait 0.8", "up", v + "buttonDetach", "wait 1.5" );
				Assert.InRange( cargo.Position.X, 3f, 5f );
				// Delivery disables the helicopter, adds 10 progress and closes its window.
				Assert.False( heli.Enabled );
				Assert.Equal( 10, GameMap.Instance.ProgressCurrent );
				Assert.DoesNotContain( "KranVertoletWindow", run.Screen() );
			}
		}

		[Fact]
		public void PogrebOpensAgainAfterItsEventAndExitAndSolvedShahtaSwitchTheCameraBack()
		{
			using( GameRun run = Load( "Machines" ) )
			{
				Camera camera = RendererWorld.Instance.DefaultCamera;
				Vec3 home = camera.Position;
				// The cellar door at 0.37 0.5 switches to a sub-scene with its own camera at 50 50
				// 5 and hides the Camera control.
				run.Do( "click 0.37 0.5", "wait 1.5" );
				Assert.Equal( new Vec3( 50, 50, 5 ), camera.Position );
				Assert.DoesNotContain( "Control Camera", run.Screen() );
				// The toggle dialog's Exit switches back to the saved home view and shows the
				// Camera control again.
				run.Do( "click " + Hud + @"\ToggleExitDialog\ToggleExitDialog\Exit", "wait 1.5" );
				Assert.Equal( home, camera.Position );
				Assert.Contains( "Control Camera", run.Screen() );
				// The door opens the cellar again, though its one-time click event ran; Escape leaves it too.
				run.Do( "click 0.37 0.5", "wait 1.5" );
				Assert.Equal( new Vec3( 50, 50, 5 ), camera.Position );
				// Progress is 5 after this second entry into the cellar.
				Assert.Equal( 5, GameMap.Instance.ProgressCurrent );
				run.Do( "key Escape", "wait 1.5" );
				Assert.Equal( home, camera.Position );

				// The mine: a top view of the 6x6 sector; the cart dragged right to the edge (cell 23) leaves it.
				run.Do( "click 0.63 0.5", "wait 1.5" );
				Assert.Equal( new Vec3( 60, 60, 20 ), camera.Position );
				Assert.Contains( "ShahtaWindow ShahtaPuzzle", run.Screen() );
				// The mouse is pressed on the cart at 0.4675 0.478, then moved in separate steps
				// of 0.02 from 0.48 to 0.66, so the drag passes through each cell in turn. The
				// invariant culture keeps a decimal point in each step.
				run.Do( "mouse 0.4675 0.478", "down" );
				for( float x = 0.48f; x < 0.67f; x += 0.02f )
					run.Do( "mouse " + x.ToString( System.Globalization.CultureInfo.InvariantCulture ) + " 0.478" );
				run.Do( "up", "wait 2" );
				// Solving the mine adds 10 (5 to 15), restores the home camera and removes the
				// puzzle.
				Assert.Equal( 15, GameMap.Instance.ProgressCurrent );
				Assert.Equal( home, camera.Position );
				Assert.DoesNotContain( "ShahtaPuzzle", run.Screen() );
			}
		}

		[Fact]
		public void CutSceneHidesTheHudShowsItsCaptionAndGivesTheHudBack()
		{
			using( GameRun run = Load( "CutScene" ) )
			{
				// One second into the scene the caption is shown and the HUD panel is hidden.
				run.Do( "wait 1" );
				string screen = run.Screen();
				Assert.Contains( "TextBox Message \"Long ago...\"", screen );
				Assert.DoesNotContain( "Control Panel", screen );
				// A held button fast-forwards (x4): 0.6 s more ends the 3 s scene; the speed is back after it.
				run.Do( "down", "wait 0.6" );
				// At x4, 0.6 s of held time is 2.4 s of scene time; added to the first second,
				// this passes the 3 s end, so the caption is gone and the panel is back.
				screen = run.Screen();
				Assert.DoesNotContain( "Long ago", screen );
				Assert.Contains( "Control Panel", screen );
				run.Do( "up" );
				// TimeScale is back to 1 after the button is released.
				Assert.Equal( 1f, run.App.TimeScale );
			}
		}

		[Fact]
		public void EvolutionInfoWindowOnClickClosedByRightClickMenuOnEscapeEndWithoutCreatures()
		{
			using( GameRun run = Load( "Evolution" ) )
			{
				// The free camera stays where the program starts it (earlier tests in this process moved it).
				RendererWorld.Instance.DefaultCamera.Position = Vec3.Zero;
				RendererWorld.Instance.DefaultCamera.Direction = Vec3.XAxis;
				// With the camera reset, the centre click selects Flex_1 and opens its info
				// window.
				run.Do( "click 0.5 0.5" );
				Assert.Contains( "Control Name \"Flex_1\"", run.Screen() );
				// A right click closes the info window.
				run.Do( "click 0.5 0.5 right" );
				Assert.DoesNotContain( "FlexInfoWindow", run.Screen() );
				run.Do( "key Escape" );
				Assert.Contains( "HOMenuWindow", run.Screen() );
				// Resume leaves the menu, the centre click selects Flex_1 again, and Delete
				// removes it; 2.5 s covers Flex_2's death of age.
				run.Do( @"click EvolutionGameWindow\HOMenuWindow\HOMenu\Resume", "click 0.5 0.5", "key Delete", "wait 2.5" );
				// Flex_2 dies of age at 2 s; Flex_1 was deleted.
				Assert.Equal( 0, eFlex.GetCount() );
				// With no creatures left, the program ends.
				Assert.True( run.Ended );
			}
		}

		[Theory]
		[InlineData( "Katapulta", "CloseKatapultaWindow", "KatapultaWindow" )]
		[InlineData( "KranVertolet", "CloseKranVertoletWindow", "KranVertoletWindow" )]
		public void CloseMessageOfTheMapSlidesTheWindowOut( string command, string close, string window )
		{
			using( GameRun run = Load( "Machines" ) )
			{
				// "cmd" opens the window, and two seconds let it slide in before the map's close
				// message is sent.
				run.Do( "console cmd " + command, "wait 2" );
				Assert.Contains( window, run.Screen() );
				GameMap.Instance.AddScreenMessage( close );
				run.Do( "wait 2" );
				Assert.DoesNotContain( window, run.Screen() );
			}
		}

		[Fact]
		public void HelicopterKeepsTheCargoUntilItHangsOverTheTarget()
		{
			using( GameRun run = Load( "Machines" ) )
			{
				HOKranVertolet heli = Get<HOKranVertolet>( "l6_vertolet01_0" );
				// The helicopter is activated and lowered for 0.8 s, the same hold as in the UI
				// test.
				heli.Activate( true );
				heli.Move( HOKranVertolet.KranVertoletMove.DOWN, 0.8f );
				// Move with NONE and 0 only reports the scene node under the hook, here Cargo_1's
				// node.
				Assert.Same( Get<HOCollected>( "Cargo_1" ).SceneNode, heli.Move( HOKranVertolet.KranVertoletMove.NONE, 0 ) );
				Assert.True( heli.TryAttach( true ) );
				// While cargo hangs on the hook, deactivation returns false, and detaching off
				// target also returns false.
				Assert.False( heli.Activate( false ) );
				Assert.False( heli.TryAttach( false ) );
				heli.Move( HOKranVertolet.KranVertoletMove.RIGHT, 0.8f );
				// After 0.8 s to the right the hook is over the target, so detaching and then
				// deactivating both succeed.
				Assert.True( heli.TryAttach( false ) );
				Assert.True( heli.Activate( false ) );
			}
		}

		[Fact]
		public void TogglePhasesComeInTheDarkInOrderAndARepeatedToggleIsIgnored()
		{
			using( GameRun run = Load( "Machines" ) )
			{
				ToggleSceneManager manager = Get<ToggleSceneManager>( "pogreb1" );
				System.Collections.Generic.List<ToggleSceneManager.TogglePhase> phases = new System.Collections.Generic.List<ToggleSceneManager.TogglePhase>();
				float fadeAtPhase = 0;
				// OnToggle is static, so this handler records every manager's phases together with
				// the fade coefficient at each phase.
				ToggleSceneManager.OnToggle += delegate( ToggleSceneManager m, ToggleSceneManager.TogglePhase phase )
				{
					phases.Add( phase );
					fadeAtPhase = ToggleSceneManager.GetFadeCoefficient();
				};
				manager.Toggle( true );
				// The second Toggle(true) is ignored, so BeforeInit and AfterInit appear once in
				// the list checked at the end.
				manager.Toggle( true );
				Assert.True( ToggleSceneManager.IsFadeActivated );
				run.Do( "wait 0.25" );
				// No phase has fired 0.25 s into the fade; they come only once the screen is dark.
				Assert.Empty( phases );
				run.Do( "wait 1" );
				Assert.False( ToggleSceneManager.IsFadeActivated );
				// Before the last wait the fade is over, and the coefficient read during the
				// phases was 1, fully dark.
				Assert.Equal( 1f, fadeAtPhase );
				manager.Toggle( false );
				run.Do( "wait 1.5" );
				// Toggle(false) adds AfterShutdown and AfterDone, and no other phases appear.
				Assert.Equal( new[] { ToggleSceneManager.TogglePhase.BeforeInit, ToggleSceneManager.TogglePhase.AfterInit,
					ToggleSceneManager.TogglePhase.AfterShutdown, ToggleSceneManager.TogglePhase.AfterDone }, phases.ToArray() );
			}
		}

		[Theory]
		[InlineData( 20, 0, false, 21 )]
		[InlineData( 20, 1, true, 14 )]
		[InlineData( 5, 0, false, 5 )]
		[InlineData( 6, 0, true, 6 )]
		[InlineData( 32, 1, false, 32 )]
		public void MineCartStepsStayInTheirRowAndOnTheGrid( int index, int dir, bool inverse, int next )
		{
			// On the 6x6 grid, dir 0 steps within a row and dir 1 steps by a row. For example, 20
			// goes to 21, and inverse dir 1 goes to 14 (20-6). Index 5 (end of row 0) and 6 (start
			// of row 1, going back) stay put, and 32 stays because 38 is off the grid.
			Assert.Equal( next, ShahtaWindow.PositionData.NextIndex( index, dir, inverse ) );
		}
	}
}
