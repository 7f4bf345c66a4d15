/*
 * Each test drives a puzzle through the Level wrapper around GameRun. A run starts in Level1, a
 * console command opens the puzzle, and clicks, drags and waits are then sent as run commands. The
 * test reads control state back through FindControl paths. Get, Click and Open all build the same
 * path: HiddenObjectGameWindow, then the puzzle root twice, then the part. Success is judged by
 * AssertReported, which looks for the dialog-closed line in the run's log, and often also by the
 * root control being gone. Waits sit between steps because the tests expect fades and animations
 * to finish only after them.
 */
using System;
using System.IO;
using System.Linq;
using Engine.MathEx;
using Engine.UISystem;
using GameEntities;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Puzzles opened by a console command without arguments (RobotCode, Lamp, Poison, Kislorod, Kolba, PicHorse,
	/// Night, Kosmonaft, GoldCoins): from the start into Level1, open, play, see what the map is told.
	/// </summary>
	public class Puzzles7bTests
	{
		/// <summary>A run in Level1 (new game, easy or normal) whose log lines are kept.</summary>
		class Level : IDisposable
		{
			/// <summary>
			/// The run is created in the constructor and disposed in Dispose, so each test's using
			/// block owns exactly one game run.
			/// </summary>
			public readonly GameRun Run;

			public Level( bool easy )
			{
				// easy picks easy mode for the new game; KosmonaftWrongPartThenReset is the only
				// test here that passes true.
				Run = GameRun.StartLevel( easy );
			}

			public string Log
			{
				get { return Run.Log; }
			}

			/// <summary>Opens the puzzle by its console command and waits for its fade-in.</summary>
			public void Open( string command, string root )
			{
				// The 0.6 s wait gives the puzzle time to fade in before any click; the assertion
				// then fails the test at once if the command opened nothing under that root.
				Run.Do( "console " + command, "wait 0.6" );
				Assert.NotNull( Get( root, "" ) );
			}

			public Control Get( string root, string name )
			{
				// With an empty name the path ends at the root itself, e.g. root NightPuzzle gives
				// HiddenObjectGameWindow\NightPuzzle\NightPuzzle; a name such as Fon\Obj2 is
				// appended after one more backslash.
				string path = @"HiddenObjectGameWindow\" + root + @"\" + root + ( name.Length != 0 ? @"\" + name : "" );
				// Tests treat a null result with an empty name as the puzzle having closed.
				return Run.App.FindControl( path );
			}

			public Vec2 Centre( string root, string name )
			{
				// Drag passes this centre straight to the mouse command, so Centre and Drag use
				// the same screen coordinates.
				return Get( root, name ).GetScreenRectangle().GetCenter();
			}

			public void Click( string root, string name )
			{
				// Unlike Get this always appends the name, so it never targets the root control
				// itself.
				Run.Do( @"click HiddenObjectGameWindow\" + root + @"\" + root + @"\" + name );
			}

			public void Drag( Vec2 from, Vec2 to )
			{
				// A drag is a press at from and a release at to, with a single mouse move between
				// them and no intermediate path.
				Run.Do( Mouse( from ), "down", Mouse( to ), "up" );
			}

			static string Mouse( Vec2 p )
			{
				// Invariant formatting keeps a dot as the decimal separator on any machine
				// culture, e.g. mouse 0.5 0.25 rather than mouse 0,5 0,25.
				return FormattableString.Invariant( $"mouse {p.X} {p.Y}" );
			}

			public void Dispose()
			{
				Run.Dispose();
			}
		}

		static void AssertReported( Level level, string name )
		{
			// The expected text ends with a newline so that a shorter name is not matched inside a
			// longer one; for example, NightPuzzle must not match NightPuzzleComplete.
			Assert.Contains( "OnDialogClosed: " + name + Environment.NewLine, level.Log );
		}

		// Puzzles played by clicking their parts in order; the reported name is the layout's root.
		[Theory]
		[InlineData( "PicHorsePuzzle", "Part", 8, 0.6 )]
		[InlineData( "KosmonaftPuzzle", "Part", 6, 6 )]
		[InlineData( "NightPuzzle", @"Fon\Obj", 3, 1.6 )]
		[InlineData( "GoldCoinsPuzzle", "Coin", 3, 0.6 )]
		public void ClickingThePartsInOrderSolves( string puzzle, string part, int count, double wait )
		{
			// Each row gives the root, the part prefix, the part count (parts are clicked as
			// prefix1 to prefixN in order) and how long to wait for the closing animation;
			// Kosmonaft needs 6 s because its parts glide in first.
			using( Level level = new Level( easy: false ) )
			{
				level.Open( puzzle, puzzle );
				for( int n = 1; n <= count; n++ )
					level.Click( puzzle, part + n );
				level.Run.Do( FormattableString.Invariant( $"wait {wait}" ) );
				AssertReported( level, puzzle + "Complete" );
				// The root being gone shows that the puzzle closed itself after reporting.
				Assert.Null( level.Get( puzzle, "" ) );
			}
		}

		[Fact]
		public void RobotCodeTakesEachDigitOnlyOnItsOwnSlot()
		{
			using( Level level = new Level( easy: false ) )
			{
				const string R = "RobotCodePuzzle";
				level.Open( "RobotCodePuzzle", R );
				// home is Number1's top-left on screen and grip is the offset from there to its
				// centre; adding grip to a slot's top-left puts the drop point where the grabbed
				// centre would land.
				Vec2 home = level.Get( R, "Number1" ).GetScreenPosition();
				Vec2 grip = level.Centre( R, "Number1" ) - home;

				// Dropped on another digit's slot: back where it was.
				level.Drag( level.Centre( R, "Number1" ), level.Get( R, "zNumber2" ).GetScreenPosition() + grip );
				Assert.Equal( home, level.Get( R, "Number1" ).GetScreenPosition() );
				Assert.True( level.Get( R, "Number1" ).Enable );

				// Each NumberN is dropped on its own zNumberN; placing all three finishes the
				// puzzle.
				for( int n = 1; n <= 3; n++ )
					level.Drag( level.Centre( R, "Number" + n ), level.Get( R, "zNumber" + n ).GetScreenPosition() + grip );
				// Its indicator lights (from the layout's dim grey).
				Assert.Equal( 1, level.Get( R, "cNumber3" ).ColorMultiplier.Red );
				level.Run.Do( "wait 0.6" );
				AssertReported( level, R + "Complete" );
			}
		}

		[Fact]
		public void LampRepeatsEightPatternsAndIgnoresClicksWhileOneIsShown()
		{
			using( Level level = new Level( easy: false ) )
			{
				const string R = "LampPuzzle";
				level.Open( "LampPuzzle", R );
				// lit lists the Lamp1 to Lamp16 buttons whose Active flag is on; while a pattern
				// is showing this is the pattern, and once it ends the test expects the list to be
				// empty.
				Func<string[]> lit = () => Enumerable.Range( 1, 16 ).Select( n => "Lamp" + n )
					.Where( n => ( (Button)level.Get( R, n ) ).Active ).ToArray();

				// A failed round (two unlit lamps at level 2) re-enables the same Start.
				level.Click( R, "Start1" );
				// Round one shows a single lamp; after 1.1 s the pattern is over, and clicking
				// that lamp solves the round and opens Start2.
				string[] shown = lit();
				level.Run.Do( "wait 1.1" );
				level.Click( R, shown[ 0 ] );
				level.Click( R, "Start2" );
				shown = lit();
				level.Run.Do( "wait 1.1" );
				// Clicking two lamps outside round two's pattern fails the round.
				foreach( string lamp in Enumerable.Range( 1, 16 ).Select( n => "Lamp" + n ).Except( shown ).Take( 2 ) )
					level.Click( R, lamp );
				// After the failure Start2 is enabled again but not Active, which the loop below
				// relies on, since it treats Active as the mark of a solved round.
				Assert.True( level.Get( R, "Start2" ).Enable );
				Assert.False( ( (Button)level.Get( R, "Start2" ) ).Active );

				// Rounds 2 to 8 must each show exactly round lamps; Start2 is played again here
				// because the failed round left it open.
				for( int round = 2; round <= 8; round++ )
				{
					level.Click( R, "Start" + round );
					shown = lit();
					Assert.Equal( round, shown.Length );
					// A click while the pattern is shown counts for nothing.
					level.Click( R, Enumerable.Range( 1, 16 ).Select( n => "Lamp" + n ).Except( shown ).First() );
					level.Run.Do( "wait 1.1" );
					Assert.Empty( lit() );
					foreach( string lamp in shown )
						level.Click( R, lamp );
					// A solved round leaves its Start button Active.
					Assert.True( ( (Button)level.Get( R, "Start" + round ) ).Active );
				}
				// The 1.6 s wait lets the last round finish before the completion is looked for.
				level.Run.Do( "wait 1.6" );
				AssertReported( level, R + "Complete" );
			}
		}

		/// <summary>Start, then Ok at the first frame the arrow is inside (or, for a miss, outside) the zone.</summary>
		static void StopArrow( Level level, string root, Func<float, bool> inZone, bool hit )
		{
			// The Strelka X is polled every 0.01 s until inZone gives the value of hit, for at
			// most 300 polls; if the polls run out, Ok stops the arrow wherever it is.
			level.Click( root, "Start" );
			for( int frame = 0; frame < 300 && inZone( level.Get( root, "Strelka" ).GetScreenPosition().X ) != hit; frame++ )
				level.Run.Do( "wait 0.01" );
			level.Click( root, "Ok" );
		}

		[Fact]
		public void PoisonNeedsSevenHitsAndItsResetButtonWorksAfterEveryMiss()
		{
			using( Level level = new Level( easy: false ) )
			{
				const string R = "PoisonPuzzle";
				level.Open( "PoisonPuzzle", R );
				Func<float, bool> inZone = x =>
				{
					Rect target = level.Get( R, "FinishTarget" ).GetScreenRectangle();
					// The accepted band is FinishTarget widened by a fifth of its width on each
					// side: for a target from 0.40 to 0.50, X must lie from 0.38 to 0.52.
					return x >= target.Left - target.GetSize().X * 0.2f && x <= target.Left + target.GetSize().X * 1.2f;
				};
				// One hit comes first, so the misses below happen with a snake already made.
				StopArrow( level, R, inZone, true );
				for( int miss = 0; miss < 2; miss++ )
				{
					StopArrow( level, R, inZone, false );
					// Each miss shows ResetButton, and clicking its inner button of the same name
					// hides it again within 0.6 s; this repeats for two misses in a row.
					Assert.True( level.Get( R, "ResetButton" ).Visible );
					level.Click( R, @"ResetButton\ResetButton" );
					level.Run.Do( "wait 0.6" );
					Assert.False( level.Get( R, "ResetButton" ).Visible );
				}
				// A miss keeps the snakes already made.
				Assert.True( level.Get( R, "Zmeia0" ).Visible );
				Assert.False( level.Get( R, "Zmeia1" ).Visible );
				// Six more hits make seven with the first, and the seventh shows Zmeia6.
				for( int hit = 1; hit < 7; hit++ )
					StopArrow( level, R, inZone, true );
				Assert.True( level.Get( R, "Zmeia6" ).Visible );
				level.Run.Do( "wait 1.6" );
				AssertReported( level, R + "Complete" );
			}
		}

		[Fact]
		public void KislorodMovesTheZoneOnEachHitAndShowsRetryOnAMiss()
		{
			using( Level level = new Level( easy: false ) )
			{
				const string R = "KislorodPuzzle";
				level.Open( "KislorodPuzzle", R );
				// inZone captures bubble, so the loop's increment moves the check on to the next
				// FinishN.
				int bubble = 0;
				Func<float, bool> inZone = x =>
				{
					Rect zone = level.Get( R, "Finish" + bubble ).GetScreenRectangle();
					// The zone starts half an arrow width before FinishN's left edge, e.g. a zone
					// from 0.30 with a 0.04 wide arrow accepts X above 0.28 and below its right
					// edge.
					return x > zone.Left - level.Get( R, "Strelka" ).GetScreenSize().X / 2 && x < zone.Right;
				};
				// The first stop is a deliberate miss: it shows ReTry and no bubble yet.
				StopArrow( level, R, inZone, false );
				Assert.True( level.Get( R, @"Quest\ReTry" ).Visible );
				Assert.False( level.Get( R, "Bubble0" ).Visible );
				for( ; bubble < 5; bubble++ )
				{
					StopArrow( level, R, inZone, true );
					// Each hit shows BubbleN as a Game.Bubble control and hides FinishN, the zone
					// it was aimed at.
					Assert.True( level.Get( R, "Bubble" + bubble ).Visible );
					Assert.IsType<Game.Bubble>( level.Get( R, "Bubble" + bubble ) );
					Assert.False( level.Get( R, "Finish" + bubble ).Visible );
				}
				// Try shows once all five bubbles exist.
				Assert.True( level.Get( R, @"Quest\Try" ).Visible );
				level.Run.Do( "wait 1.6" );
				AssertReported( level, R + "Complete" );
			}
		}

		[Fact]
		public void KolbaSlidesTheFlasksBetweenAndSolvesInColourOrder()
		{
			using( Level level = new Level( easy: false ) )
			{
				const string R = "KolbaPuzzle";
				level.Open( "KolbaPuzzle", R );
				// Slot i is where the layout puts Kolba i.
				Vec2[] slots = Enumerable.Range( 0, 7 ).Select( i => new Vec2( 0.14f + 0.12f * i, 0.55f ) ).ToArray();
				// slotOf finds the slot whose X is within 0.01 of KolbaI's centre; First throws if
				// the flask sits between slots, which fails the test.
				Func<int, int> slotOf = i => Enumerable.Range( 0, 7 )
					.First( k => Math.Abs( level.Centre( R, "Kolba" + i ).X - slots[ k ].X ) < 0.01f );
				// The flasks must start out of order, or the loop below would have nothing to
				// check.
				Assert.NotEqual( Enumerable.Range( 0, 7 ), Enumerable.Range( 0, 7 ).Select( slotOf ) );

				// Picked up and dropped outside every slot: back in its slot.
				int first = slotOf( 0 );
				level.Click( R, "Kolba0" );
				// The second click at 0.5 0.2 lies well above the slot row at Y 0.55, so it is
				// outside every slot.
				level.Run.Do( "click 0.5 0.2", "wait 0.3" );
				Assert.Equal( first, slotOf( 0 ) );

				for( int i = 0; i < 7; i++ )
				{
					// Flasks are handled in index order, so flasks 0 to i-1 are already home and
					// from is never below i.
					int from = slotOf( i );
					if( from == i )
						continue;
					// For example, flask 2 moving from slot 5 to slot 2 sends the flasks in slots
					// 2, 3 and 4 to slots 3, 4 and 5, and the rest stay put.
					int[] before = Enumerable.Range( 0, 7 ).Select( slotOf ).ToArray();
					level.Click( R, "Kolba" + i );
					// Clicking the flask and then slot i's position moves it there.
					level.Run.Do( FormattableString.Invariant( $"click {slots[ i ].X} {slots[ i ].Y}" ), "wait 0.3" );
					// The flasks between the two slots each move one slot toward the old place.
					for( int k = 0; k < 7; k++ )
						if( k != i )
							Assert.Equal( before[ k ] >= i && before[ k ] < from ? before[ k ] + 1 : before[ k ], slotOf( k ) );
				}
				level.Run.Do( "wait 0.6" );
				AssertReported( level, R + "Complete" );
			}
		}

		[Fact]
		public void PicHorseWrongPartShowsResetWhichStartsOver()
		{
			using( Level level = new Level( easy: false ) )
			{
				const string R = "PicHorsePuzzle";
				level.Open( "PicHorsePuzzle", R );
				level.Click( R, "Part1" );
				// Part3 right after Part1 skips Part2, a wrong pick: zPart1 stays for the right
				// pick, zPart3 never shows, and ResetButton appears.
				level.Click( R, "Part3" );
				level.Run.Do( "wait 0.6" );
				Assert.True( level.Get( R, "ResetButton" ).Visible );
				Assert.True( level.Get( R, "zPart1" ).Visible );
				Assert.False( level.Get( R, "zPart3" ).Visible );

				level.Click( R, @"ResetButton\ResetButton" );
				level.Run.Do( "wait 0.6" );
				Assert.False( level.Get( R, "ResetButton" ).Visible );
				// Reset also clears the earlier right pick and makes Part1 clickable again.
				Assert.False( level.Get( R, "zPart1" ).Visible );
				Assert.True( level.Get( R, "Part1" ).Visible && level.Get( R, "Part1" ).Enable );
			}
		}

		[Fact]
		public void PicHorseResetWhilePartsStillFadeCanBeSolved()
		{
			using( Level level = new Level( easy: false ) )
			{
				const string R = "PicHorsePuzzle";
				level.Open( "PicHorsePuzzle", R );
				level.Click( R, "Part1" );
				level.Run.Do( "wait 0.2" );
				level.Click( R, "Part3" );
				level.Run.Do( "wait 0.2" );
				// Reset comes only 0.2 s after the wrong pick, while fades are still running; a
				// full Part1 to Part8 run must still complete afterwards.
				level.Click( R, @"ResetButton\ResetButton" );
				level.Run.Do( "wait 0.6" );
				for( int n = 1; n <= 8; n++ )
					level.Click( R, "Part" + n );
				level.Run.Do( "wait 0.6" );
				AssertReported( level, R + "Complete" );
			}
		}

		[Fact]
		public void KosmonaftCompletesOnceAfterTheLastPartLands()
		{
			using( Level level = new Level( easy: false ) )
			{
				const string R = "KosmonaftPuzzle";
				level.Open( R, R );
				for( int n = 1; n <= 6; n++ )
					level.Click( R, "Part" + n );
				// Part6 glides longest, about 3.5 s; the puzzle completes 2 s after and fades out.
				level.Run.Do( "wait 5" );
				// At 5 s nothing has been reported yet; by 6.5 s the completion is in the log
				// exactly once.
				Assert.DoesNotContain( "OnDialogClosed", level.Log );
				level.Run.Do( "wait 1.5" );
				Assert.Single( System.Text.RegularExpressions.Regex.Matches( level.Log, "OnDialogClosed: " + R + "Complete" ) );
			}
		}

		// Easy mode: Reset hides the button and play goes on; normal mode: the puzzle opens again from the start.
		[Theory]
		[InlineData( true )]
		[InlineData( false )]
		public void KosmonaftWrongPartThenReset( bool easy )
		{
			using( Level level = new Level( easy ) )
			{
				const string R = "KosmonaftPuzzle";
				level.Open( "KosmonaftPuzzle", R );
				level.Click( R, "Part1" );
				level.Click( R, "Part3" );
				level.Run.Do( "wait 0.6" );
				// Info is hidden while ResetButton shows and comes back after Reset.
				Assert.False( level.Get( R, "Info" ).Visible );
				Assert.True( level.Get( R, "ResetButton" ).Visible );

				level.Click( R, @"ResetButton\ResetButton" );
				level.Run.Do( "wait 0.6" );
				Assert.True( level.Get( R, "Info" ).Visible );
				Assert.False( level.Get( R, "ResetButton" ).Visible );
				// In normal mode Part1 is enabled again because the puzzle restarted; in easy mode
				// it stays disabled after its earlier pick.
				Assert.Equal( !easy, level.Get( R, "Part1" ).Enable );
				// Neither mode closes the dialog.
				Assert.DoesNotContain( "OnDialogClosed", level.Log );
			}
		}

		[Fact]
		public void NightCountsTheAnimalsLeftInTheNotesAndShowsTheHudBackground()
		{
			using( Level level = new Level( easy: false ) )
			{
				level.Open( "NightPuzzle", "NightPuzzle" );
				// count reads the text of the Night_C screen note, which starts with the number of
				// animals left, such as 3 x.
				Func<string> count = () => ( (GameMap.ScreenNote)GameMap.Instance.notesList[ "Night_C" ] ).text;
				Assert.StartsWith( "3 x ", count() );
				Assert.True( level.Run.App.FindControl( @"HiddenObjectGameWindow\HUD\BG" ).Visible );
				level.Click( "NightPuzzle", @"Fon\Obj2" );
				// Obj2 is clicked twice, but the count drops only once, from 3 to 2.
				level.Click( "NightPuzzle", @"Fon\Obj2" );
				Assert.StartsWith( "2 x ", count() );

				level.Click( "NightPuzzle", "Close" );
				level.Run.Do( "wait 0.6" );
				// Leaving by Close reports the plain root name, without Complete.
				AssertReported( level, "NightPuzzle" );
				Assert.False( level.Run.App.FindControl( @"HiddenObjectGameWindow\HUD\BG" ).Visible );
				// leaving combines the three statuses that take a note off screen; after closing,
				// every note whose key starts with Night must carry at least one of them.
				GameMap.NoteStatus leaving = GameMap.NoteStatus.Hide | GameMap.NoteStatus.HideAlpha | GameMap.NoteStatus.Remove;
				Assert.DoesNotContain( GameMap.Instance.notesList.Values.Cast<GameMap.ScreenNote>(),
					n => n.key.StartsWith( "Night" ) && ( n.status & leaving ) == 0 );
			}
		}
	}
}
