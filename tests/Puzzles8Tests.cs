/*
 * These tests drive puzzles through a Level wrapper whose Do takes a whole move list as one
 * string. Do splits the string on | and replaces each {W} with the open puzzle's root path before
 * running the command. Get reads controls straight from HiddenObjectGameWindow.Instance.Controls
 * by root, root and part, so a null result shows that the puzzle has closed. The table-driven
 * tests open a puzzle, play a known solution and check that exactly one completion line was
 * logged. The remaining tests each check one rule: a wrong pick, a reset, a timeout or a random
 * start.
 */
using System;
using System.IO;
using Engine.UISystem;
using Game;
using GameEntities;
using Xunit;

namespace Tests
{
	/// <summary>Puzzles a level opens with a layout name, played from Level1 through the device commands.</summary>
	public class Puzzles8Tests
	{
		/// <summary>A run in Level1 (easy or normal mode) whose log is kept.</summary>
		class Level : IDisposable
		{
			public readonly GameRun Run;

			/// <summary>
			/// easy defaults to true here, so tests that pass no argument run in easy mode.
			/// </summary>
			public Level( bool easy = true )
			{
				Run = GameRun.StartLevel( easy );
			}

			/// <summary>Runs the commands; {W} stands for the path of the open puzzle's root, named root.</summary>
			public void Do( string root, string commands )
			{
				// For example, with root ElPuzzle, click {W}\button2 becomes click
				// HiddenObjectGameWindow\ElPuzzle\ElPuzzle\button2; commands without {W} are run
				// unchanged.
				foreach( string c in commands.Split( '|' ) )
					Run.Do( c.Replace( "{W}", @"HiddenObjectGameWindow\" + root + @"\" + root ) );
			}

			public Control Get( string root, string path = null )
			{
				// A null path yields the root itself; tests assert null on this result to see that
				// a puzzle has closed.
				return HiddenObjectGameWindow.Instance.Controls[ root + @"\" + root + ( path == null ? "" : @"\" + path ) ];
			}

			public string Log { get { return Run.Log; } }

			public void Dispose()
			{
				Run.Dispose();
			}
		}

		/// <summary>
		/// The script presses start and then ok five times; only the waits between presses make
		/// each ok count, so changing one wait changes the outcome, as the miss test shows with a
		/// 0.1 s wait.
		/// </summary>
		const string Zamok = "click {W}\\start|wait 1.6|click {W}\\ok|wait 0.55|click {W}\\ok|wait 4.6|click {W}\\ok|wait 2.75|click {W}\\ok|wait 1.45|click {W}\\ok|wait 1";
		/// <summary>
		/// Seven piece clicks with 0.3 s between them for each slide; this order solves the
		/// layout's starting arrangement.
		/// </summary>
		const string Fifteen = "click {W}\\Piece1|wait 0.3|click {W}\\Piece3|wait 0.3|click {W}\\Piece5|wait 0.3|click {W}\\Piece4|wait 0.3|click {W}\\Piece2|wait 0.3|click {W}\\Piece5|wait 0.3|click {W}\\Piece4|wait 1";

		[Theory]
		[InlineData( "console ElPuzzle ElPuzzle.gui", "ElPuzzle", "click {W}\\button2|click {W}\\button3|click {W}\\button4|wait 1" )]
		[InlineData( "console cmd FifteensPuzzle", "FifteenPuzzle", Fifteen )]
		[InlineData( "console cmd Parus3", "Parus3", "mouse 0.15 0.45|down|mouse 0.66 0.46|up|wait 2" )]
		[InlineData( "console cmd SnegovikPuzzle", "SnegovikPuzzle", "mouse 0.15 0.35|down|mouse 0.65 0.35|up|mouse 0.15 0.55|down|mouse 0.65 0.55|up|wait 2" )]
		[InlineData( "console MusicPuzzle MusicPuzzle.gui", "MusicPuzzle", "click {W}\\Start|click {W}\\Note2|click {W}\\Note1|wait 2" )]
		[InlineData( "console DinamitPuzzle DinamitPuzzle.gui", "DinamitPuzzle", "click {W}\\Dinamit2|click {W}\\Dinamit1|wait 1" )]
		[InlineData( "console cmd Zamok", "ZamokPuzzle", Zamok )]
		[InlineData( "console cmd Mozg", "MozgPuzzle", "click {W}\\Pair11|click {W}\\Pair10|click {W}\\Pair01|click {W}\\Pair00|wait 1" )]
		[InlineData( "console ConverterPuzzle ConverterPandaPuzzle.gui", "ConverterPandaPuzzle", "click {W}\\Button1|wait 1|click {W}\\Button2|wait 2" )]
		[InlineData( "console MisterPuzzle MisterPuzzle.gui", "MisterPuzzle", "click {W}\\Part1|click {W}\\Part2|wait 3" )]
		public void PuzzleSolvedReportsComplete( string open, string root, string moves )
		{
			using( Level level = new Level() )
			{
				// Each row gives the console command, the root it opens under (e.g. FifteensPuzzle
				// opens FifteenPuzzle, ConverterPuzzle opens ConverterPandaPuzzle) and the moves
				// that solve it.
				level.Do( root, open + "|wait 1" );
				Assert.NotNull( level.Get( root ) );
				level.Do( root, moves );
				Assert.Null( level.Get( root ) );
				// Carriage returns are removed so the check for a trailing \n works with either
				// line ending in the log.
				Assert.Contains( "OnDialogClosed: " + root + "Complete\n", level.Log.Replace( "\r", "" ) );
				// Reported once, and never as a plain close.
				Assert.Equal( 1, level.Log.Split( new[] { "OnDialogClosed: " + root }, StringSplitOptions.None ).Length - 1 );
			}
		}

		/// <summary>Puzzles that start from a random state: the player keeps trying until it is solved.</summary>
		[Theory]
		[InlineData( "console FreskaPuzzle FreskaPuzzle.gui", "FreskaPuzzle", "click {W}\\Part2|wait 0.5", "click {W}\\Part1|wait 0.5", 4 )]
		[InlineData( "console MagicRingsPuzzle MagicRingsOnePuzzle.gui", "MagicRingsOnePuzzle", "click {W}\\left1|wait 0.6", "wait 0", 6 )]
		[InlineData( "console cmd FishPuzzle", "FishPuzzle", "click {W}\\buttonOk|wait 0.2", "wait 0", 300 )]
		public void RandomPuzzleSolvedByTrying( string open, string root, string inner, string outer, int innerCount )
		{
			using( Level level = new Level() )
			{
				level.Do( root, open + "|wait 1" );
				// The loops allow up to 5 outer rounds of up to innerCount inner moves each, and
				// every loop stops once Get returns null; outer runs between rounds only while the
				// puzzle is still open. FishPuzzle may press buttonOk up to 300 times per round.
				for( int i = 0; i < 5 && level.Get( root ) != null; i++ )
				{
					for( int j = 0; j < innerCount && level.Get( root ) != null; j++ )
						level.Do( root, inner );
					if( level.Get( root ) != null )
						level.Do( root, outer );
				}
				// The final 2 s wait lets a solved puzzle report before the log is checked; the
				// test puts no limit on how many tries the solve took.
				level.Do( root, "wait 2" );
				Assert.Contains( "OnDialogClosed: " + root + "Complete", level.Log );
			}
		}

		[Fact]
		public void MagicRingsUnevenRingOpensAndIsSolvedByTrying()
		{
			using( Level level = new Level() )
			{
				// The layout's gems moved to 0, 40, 80, 180, 220 and 260 degrees round the ring.
				string dir = Path.Combine( level.Run.UserDirectory, "Uneven" );
				Directory.CreateDirectory( Path.Combine( dir, "Gui", "MyGUI" ) );
				File.WriteAllText( Path.Combine( dir, "Gui", "MyGUI", "Uneven.gui" ), File.ReadAllText( Path.Combine( Engine.FileSystem.VirtualFileSystem.ResourceDirectoryPath,
					"Gui", "MyGUI", "MagicRingsOnePuzzle.gui" ) ).Replace( "0.5700 0.6432", "0.6232 0.5986" ).Replace( "0.3700 0.6432", "0.5047 0.6670" )
					.Replace( "0.3700 0.2968", "0.3168 0.3414" ).Replace( "0.5700 0.2968", "0.4353 0.2730" ) );
				// Adding the directory to ExtraDirectoryPaths lets the console command find
				// Uneven.gui.
				Engine.FileSystem.VirtualFileSystem.ExtraDirectoryPaths.Add( dir );
				const string R = "MagicRingsOnePuzzle";
				// Opening runs on a background thread joined with a 20 s limit, so a hang while
				// building the uneven layout fails the test instead of blocking it; IsBackground
				// keeps a stuck thread from holding the process open.
				System.Threading.Thread open = new System.Threading.Thread( () => level.Do( R, "console MagicRingsPuzzle Uneven.gui|wait 1" ) ) { IsBackground = true };
				open.Start();
				Assert.True( open.Join( 20000 ) );
				// Only left1 is clicked, up to six times.
				for( int i = 0; i < 6 && level.Get( R ) != null; i++ )
					level.Do( R, "click {W}\\left1|wait 0.6" );
				level.Do( R, "wait 2" );
				Assert.Contains( "OnDialogClosed: " + R + "Complete", level.Log );
			}
		}

		[Fact]
		public void DialogsCloseWithTheirName()
		{
			using( Level level = new Level() )
			{
				// Each Do names the dialog's root so that {W} resolves; DialogRecept is closed by
				// Escape rather than by a Close button.
				level.Do( "DialogPicHorse", "console cmd PicHorse|wait 1|click {W}\\Close|wait 1" );
				level.Do( "DialogRecept", "console cmd DialogRecept|wait 1|key Escape" );
				level.Do( "DialogLetter", "console cmd BigWnd|wait 1" );
				// A dialog never shows the skip button, even in easy mode.
				Assert.Null( level.Get( "DialogLetter", "SkipButton" ) );
				level.Do( "DialogLetter", "click {W}\\Close|wait 1" );
				Assert.Contains( "OnDialogClosed: DialogPicHorse\n", level.Log.Replace( "\r", "" ) );
				Assert.Contains( "OnDialogClosed: DialogRecept\n", level.Log.Replace( "\r", "" ) );
				Assert.Contains( "OnDialogClosed: DialogLetter\n", level.Log.Replace( "\r", "" ) );
			}
		}

		[Fact]
		public void ElStuckPathOffersResetWhichReportsReset()
		{
			using( Level level = new Level() )
			{
				// Clicking button3 then button4 without button2 leaves the path stuck: bridge_1_3
				// shows, button2 hides and ResetButton appears.
				level.Do( "ElPuzzle", "console ElPuzzle ElPuzzle.gui|wait 1|click {W}\\button3|click {W}\\button4|wait 1" );
				Assert.True( level.Get( "ElPuzzle", "ResetButton" ).Visible );
				Assert.True( level.Get( "ElPuzzle", "bridge_1_3" ).Visible );
				Assert.False( level.Get( "ElPuzzle", "button2" ).Visible );
				level.Do( "ElPuzzle", "click {W}\\ResetButton\\ResetButton|wait 0.1" );
				// Reset closes the puzzle at once, reporting ElPuzzleReset instead of Complete.
				Assert.Contains( "OnDialogClosed: ElPuzzleReset", level.Log );
				Assert.Null( level.Get( "ElPuzzle" ) );
			}
		}

		[Fact]
		public void FifteenMovesOnlyTilesBesideTheGap()
		{
			using( Level level = new Level() )
			{
				level.Do( "FifteenPuzzle", "console cmd FifteensPuzzle|wait 1" );
				Control piece2 = level.Get( "FifteenPuzzle", "Piece2" ), piece1 = level.Get( "FifteenPuzzle", "Piece1" );
				// Positions are read before the clicks. Piece2 is not beside the gap, so it stays
				// put; Piece1 is beside it, so Piece1 and PieceHelper swap places.
				Engine.MathEx.Vec2 at2 = piece2.Position.Value, at1 = piece1.Position.Value;
				Engine.MathEx.Vec2 gap = level.Get( "FifteenPuzzle", "PieceHelper" ).Position.Value;
				level.Do( "FifteenPuzzle", "click {W}\\Piece2|wait 0.3|click {W}\\Piece1|wait 0.3" );
				Assert.Equal( at2, piece2.Position.Value );
				Assert.Equal( gap, piece1.Position.Value );
				Assert.Equal( at1, level.Get( "FifteenPuzzle", "PieceHelper" ).Position.Value );
			}
		}

		[Fact]
		public void DoorPieceDroppedAwayFromItsSlotStaysLoose()
		{
			using( Level level = new Level() )
			{
				// Oskolok1 is dragged to 0.3 0.3, away from its slot, so it stays enabled and
				// zOskolok1 stays hidden.
				level.Do( "Parus1", "console cmd Parus1|wait 1|mouse 0.15 0.45|down|mouse 0.3 0.3|up|wait 2" );
				Assert.True( level.Get( "Parus1", "Oskolok1" ).Enable );
				Assert.False( level.Get( "Parus1", "zOskolok1" ).Visible );
				level.Do( "Parus1", "click {W}\\Close|wait 1" );
				Assert.Contains( "OnDialogClosed: Parus1\n", level.Log.Replace( "\r", "" ) );
			}
		}

		[Fact]
		public void MusicStartPlaysTheTuneAndAWrongNoteOffersResetWhichReopens()
		{
			using( Level level = new Level() )
			{
				// Pressing Note2 before Start is ignored, so no ResetButton appears.
				level.Do( "MusicPuzzle", "console MusicPuzzle MusicPuzzle.gui|wait 1|click {W}\\Note2|wait 0.1" );
				Assert.False( level.Get( "MusicPuzzle", "ResetButton" ).Visible );
				// The tune (2 s of the Start sound) lights Note2 first; Start stays off until it ends.
				level.Do( "MusicPuzzle", "click {W}\\Start|wait 0.1" );
				Assert.False( level.Get( "MusicPuzzle", "Start" ).Enable );
				Assert.False( ( (Button)level.Get( "MusicPuzzle", "Note2" ) ).DefaultControl.Visible );
				// Pressing Note1 while the tune is still playing counts as a wrong note and shows
				// ResetButton.
				level.Do( "MusicPuzzle", "click {W}\\Note1|wait 1" );
				Assert.True( level.Get( "MusicPuzzle", "ResetButton" ).Visible );
				// After the wrong note the right ones no longer count.
				level.Do( "MusicPuzzle", "click {W}\\Note2|click {W}\\Note1|wait 2" );
				Assert.DoesNotContain( "MusicPuzzleComplete", level.Log );
				Assert.True( level.Get( "MusicPuzzle", "Start" ).Enable );
				Control first = level.Get( "MusicPuzzle" );
				level.Do( "MusicPuzzle", "click {W}\\ResetButton\\ResetButton|wait 0.5" );
				Assert.NotNull( level.Get( "MusicPuzzle" ) );
				// Reset builds a new root control, so the same name now resolves to a different
				// object.
				Assert.NotSame( first, level.Get( "MusicPuzzle" ) );
				Assert.False( level.Get( "MusicPuzzle", "ResetButton" ).Visible );
			}
		}

		[Fact]
		public void ZamokMissShowsTheErrorAndUnlocksAndStopsTheRings()
		{
			using( Level level = new Level() )
			{
				// After start and one ok, hand1 shows; a second ok only 0.1 s later is a miss.
				level.Do( "ZamokPuzzle", "console ZamokPuzzle ZamokPuzzle.gui|wait 1|click {W}\\start|wait 1.6|click {W}\\ok|wait 0.1" );
				Assert.True( level.Get( "ZamokPuzzle", "hand1" ).Visible );
				Assert.False( level.Get( "ZamokPuzzle", "Error" ).Visible );
				level.Do( "ZamokPuzzle", "click {W}\\ok|wait 1" );
				Assert.True( level.Get( "ZamokPuzzle", "Error" ).Visible );
				Assert.False( level.Get( "ZamokPuzzle", "Info" ).Visible );
				Assert.True( level.Get( "ZamokPuzzle", "hand0" ).Visible );
				Assert.False( level.Get( "ZamokPuzzle", "hand1" ).Visible );
				Assert.DoesNotContain( "OnDialogClosed", level.Log );
			}
		}

		[Theory]
		[InlineData( "click {W}\\Pair00|click {W}\\Pair10|wait 0.1" )]
		[InlineData( "click {W}\\Pair00|click {W}\\Pair01|wait 15.1" )]
		public void MozgWrongPairOrTimeoutShowsErrorAndClearsPairs( string moves )
		{
			using( Level level = new Level() )
			{
				// The first row picks a wrong pair at once; the second picks one pair and then
				// waits 15.1 s, past the time limit.
				level.Do( "MozgPuzzle", "console cmd Mozg|wait 1|" + moves );
				Assert.True( level.Get( "MozgPuzzle", @"Time\Error" ).Visible );
				// The error clears the pairs, so moves from the solution no longer finish the
				// puzzle.
				level.Do( "MozgPuzzle", "click {W}\\Pair11|click {W}\\Pair10|wait 1" );
				Assert.DoesNotContain( "OnDialogClosed", level.Log );
			}
		}

		[Theory]
		[InlineData( true )]
		[InlineData( false )]
		public void MisterWrongPartShowsResetOnlyInNormalMode( bool easy )
		{
			using( Level level = new Level( easy ) )
			{
				level.Do( "MisterPuzzle", "console MisterPuzzle MisterPuzzle.gui|wait 1|click {W}\\Part2|wait 1" );
				Assert.True( level.Get( "MisterPuzzle", "ResetButton" ).Visible );
				// Easy mode: the inner button can't be pressed, so the pick is only marked as wrong.
				Assert.Equal( !easy, level.Get( "MisterPuzzle", @"ResetButton\ResetButton" ).Enable );
				// Part2 stays enabled in both modes.
				Assert.True( level.Get( "MisterPuzzle", "Part2" ).Enable );
				Control first = level.Get( "MisterPuzzle" );
				level.Do( "MisterPuzzle", "click {W}\\ResetButton\\ResetButton|wait 0.5" );
				// Normal mode: the same layout is opened again.
				Assert.Equal( easy, first == level.Get( "MisterPuzzle" ) );
			}
		}

		[Fact]
		public void DancerCopyingTheSourceLastsTheMinuteAndAWrongMoveFailsAtOnce()
		{
			using( Level level = new Level() )
			{
				// The Puzzles8 map is loaded first; the 0.1 s wait at the start of the next Do
				// lets that load happen before the console command runs.
				level.Run.App.SetNeedMapLoad( @"Maps\Puzzles8\Map.map" );
				level.Do( "DancerPuzzle", "wait 0.1|console DancerPuzzle DancerPuzzle.gui|wait 1|click {W}\\Button1" );
				// Button1 pressed before Start is disabled rather than taken as a move.
				Assert.False( level.Get( "DancerPuzzle", "Button1" ).Enable );
				// The source dances Dance1 first.
				level.Do( "DancerPuzzle", "click {W}\\Start|wait 1|click {W}\\Button2|wait 0.1" );
				Assert.True( level.Get( "DancerPuzzle", "Error" ).Visible );
				// A wrong move after 1 s stops the counter at 00 at once.
				Assert.Equal( "00", level.Get( "DancerPuzzle", @"Time\Counter" ).Text );
				Assert.False( level.Get( "DancerPuzzle", "Button1" ).Enable );

				// Dance1, Dance2, 5 s each, round and round.
				string copy = "click {W}\\Start";
				// Twelve moves of 5 s each (1 s wait, click, 4 s wait) make up the 60 s,
				// alternating Button1 and Button2 to match Dance1 and Dance2.
				for( int i = 0; i < 12; i++ )
					copy += "|wait 1|click {W}\\Button" + ( i % 2 + 1 ) + "|wait 4";
				level.Do( "DancerPuzzle", copy + "|wait 1" );
				Assert.Contains( "OnDialogClosed: DancerPuzzleComplete", level.Log );
			}
		}
	}
}
