/*
 * Drives Level1 through a scripted command runner: tests open a puzzle with a console command,
 * then send clicks, drags, keys and waits aimed at the puzzle's control paths. They then check the
 * window tree, control visibility, screen rectangles and the run log. Level wraps one GameRun,
 * expands {W} to the open puzzle's root path, and counts OnDialogClosed lines in the log so that a
 * "Complete" close can be told apart from a plain close. Moves expands named scripts into long
 * command strings, and PlayXO plays tic-tac-toe by reading the button states anew each turn. Waits
 * between commands let animations settle before the next check.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Engine.MathEx;
using Engine.UISystem;
using Game;
using Xunit;

namespace Tests
{
	/// <summary>Puzzles a level opens with a wnd: message, played from Level1 through the device commands.</summary>
	public class Puzzles9Tests
	{
		/// <summary>A run in Level1 (easy or normal mode) whose log is kept.</summary>
		class Level : IDisposable
		{
			/// <summary>
			/// The run whose Log is searched by Reports and whose Screen text some tests match.
			/// </summary>
			public readonly GameRun Run;

			public Level( bool easy = true )
			{
				// The flag chooses easy or normal mode, which some puzzles treat differently.
				Run = GameRun.StartLevel( easy );
			}

			public HiddenObjectGameWindow Game
			{
				// Looked up on each access, so it reflects the control tree as it stands after the
				// latest command.
				get { return GameEngineApp.Instance.GetGameWindow<HiddenObjectGameWindow>(); }
			}

			/// <summary>Runs the '|'-separated commands; {W} stands for the path of the open puzzle's root.</summary>
			public void Do( string root, string commands )
			{
				// Each piece is sent to Run.Do on its own; for example, root "KaminPuzzle" turns
				// "click {W}\buttonOk" into "click
				// HiddenObjectGameWindow\KaminPuzzle\KaminPuzzle\buttonOk".
				foreach( string c in commands.Split( '|' ) )
					Run.Do( c.Replace( "{W}", @"HiddenObjectGameWindow\" + root + @"\" + root ) );
			}

			public Control Get( string root, string path = null )
			{
				// The path is relative to the game window, with the root name repeated as in Do;
				// the tests treat a null result as the puzzle having closed.
				return Game.Controls[ root + @"\" + root + ( path == null ? "" : @"\" + path ) ];
			}

			public int Reports( string name )
			{
				// Splitting on the whole line including its newline keeps "X" from matching
				// "XComplete"; pieces minus one gives the count, so a log holding the line twice
				// splits into three pieces and gives 2.
				return Run.Log.Replace( "\r", "" ).Split( new[] { "OnDialogClosed: " + name + "\n" }, StringSplitOptions.None ).Length - 1;
			}

			public void Dispose()
			{
				Run.Dispose();
			}
		}

		static string Drag( float x1, float y1, float x2, float y2 )
		{
			// Invariant culture keeps '.' as the decimal mark; Drag(0.1f, 0.2f, 0.3f, 0.4f) gives
			// "mouse 0.1 0.2|down|mouse 0.3 0.4|up", in the same units as GetScreenRectangle.
			return string.Format( CultureInfo.InvariantCulture, "mouse {0} {1}|down|mouse {2} {3}|up", x1, y1, x2, y2 );
		}

		/// <summary>Moves too long to write out: "@Name" expands to them.</summary>
		static string Moves( string moves )
		{
			StringBuilder b = new StringBuilder();
			// Names not listed here fall through to the return at the end, so literal scripts pass
			// unchanged.
			switch( moves )
			{
			case "@Chemodan":
				// Easy mode keeps the opened locks on a wrong one: seven rounds over all locks open them all.
				for( int n = 0; n < 49; n++ )
					b.Append( "click {W}\\zamok" + ( n % 7 + 1 ) + "|" );
				// 49 clicks are seven passes over zamok1 to zamok7, ending with a short wait.
				return b.Append( "wait 0.1" ).ToString();
			case "@SawGears":
				// Rows 1 and 3 wrong first (sh6 twice in row 1, sh1 twice in row 3): their gears go back.
				string[] first = { "13 6", "15 4", "22 5", "24 7", "33 1", "34 2", "42 3", "45 8", "13 1", "15 4", "33 6", "34 2" };
				foreach( string s in first )
				{
					// Each entry is "RC G": the row digit, the column digit, a space, then the
					// gear digit.
					int row = s[ 0 ] - '0', col = s[ 1 ] - '0', gear = s[ 3 ] - '0';
					// Gears are picked from a column at x 0.075 spaced 0.1 apart and dropped on a
					// grid; "24 7" drags from (0.075, 0.675) to (0.625, 0.275).
					b.Append( Drag( 0.075f, 0.075f + 0.1f * ( gear - 1 ), 0.325f + 0.1f * ( col - 1 ), 0.125f + 0.15f * ( row - 1 ) ) + "|" );
				}
				return b.Append( "wait 1" ).ToString();
			case "@Vesi":
				// g1 dropped on the basket part first (back to its place), then 1+3+7 left, 2+4+5 right.
				b.Append( Drag( 0.145f, 0.825f, 0.2f, 0.45f ) + "|" );
				// Drops at x 0.45 go to the left pan and drops at x 0.75 to the right one.
				foreach( int k in new[] { 0, 2, 5 } )
					b.Append( Drag( 0.145f + 0.07f * k, 0.825f, 0.45f, 0.45f ) + "|" );
				foreach( int k in new[] { 1, 3, 4 } )
					b.Append( Drag( 0.145f + 0.07f * k, 0.825f, 0.75f, 0.45f ) + "|" );
				return b.Append( "wait 4" ).ToString();
			}
			// Returned as given when no named case matched.
			return moves;
		}

		/// <summary>
		/// Three rounds of fire, then OK, with waits so each round finishes.
		/// </summary>
		const string Kamin = "click {W}\\buttonFire|wait 0.5|click {W}\\buttonOk|click {W}\\buttonFire|wait 0.5|click {W}\\buttonOk|click {W}\\buttonFire|wait 0.5|click {W}\\buttonOk|wait 2";
		// A wrong tile (not next to the gap) first, then the three moves that line the pipes/gears up.
		const string Sliding = "click {W}\\Piece1|wait 0.6|click {W}\\Piece3|wait 0.6|click {W}\\Piece1|wait 0.6|click {W}\\Piece2|wait 1.2";
		// A wrong set of five first: reset, then the solution.
		const string Pictures = "click {W}\\Pic01|click {W}\\Pic02|click {W}\\Pic03|click {W}\\Pic04|click {W}\\Pic05|wait 0.6|click {W}\\ResetButton\\ResetButton|wait 0.6|click {W}\\Pic01|click {W}\\Pic04|click {W}\\Pic05|click {W}\\Pic07|click {W}\\Pic10|wait 0.6";
		/// <summary>
		/// The first piece goes to the wrong spot p2 before its own spot p1; each later piece is
		/// clicked on its own spot.
		/// </summary>
		const string Kartina = "click {W}\\p1_ico|click {W}\\p2|click {W}\\p1|click {W}\\p2_ico|click {W}\\p2|click {W}\\p3_ico|click {W}\\p3|click {W}\\p4_ico|click {W}\\p4|click {W}\\p5_ico|click {W}\\p5|click {W}\\p6_ico|click {W}\\p6|click {W}\\p7_ico|click {W}\\p7|click {W}\\p8_ico|click {W}\\p8|click {W}\\p9_ico|click {W}\\p9|click {W}\\p10_ico|click {W}\\p10|wait 0.6";
		/// <summary>
		/// Every one of the twelve differences is clicked once.
		/// </summary>
		const string Molbert = "click {W}\\Item1|click {W}\\Item2|click {W}\\Item3|click {W}\\Item4|click {W}\\Item5|click {W}\\Item6|click {W}\\Item7|click {W}\\Item8|click {W}\\Item9|click {W}\\Item10|click {W}\\Item11|click {W}\\Item12|wait 0.6";

		/// <summary>
		/// For each puzzle, the window must be gone after the moves, with exactly one "Complete"
		/// close report and no plain close.
		/// </summary>
		[Theory]
		[InlineData( "Chemodan", "ChemodanPuzzle", "@Chemodan" )]
		[InlineData( "Kamin", "KaminPuzzle", Kamin )]
		[InlineData( "KartinaPuzzle", "KartinaPuzzle", Kartina )]
		[InlineData( "MolbertPuzzle", "MolbertPuzzle", Molbert )]
		[InlineData( "Krem", "KremPuzzle", "click 0.2 0.2|click {W}\\Shelves\\HiddenKrem|wait 0.6" )]
		[InlineData( "NasosPuzzle", "NasosPuzzle", Sliding )]
		[InlineData( "OleniPuzzle", "OleniPuzzle", "click {W}\\Ice1|click {W}\\Water2|click {W}\\Water1|wait 1.2" )]
		[InlineData( "PicturesPuzzle", "PicturesPuzzle", Pictures )]
		[InlineData( "SawGears", "SawGearsPuzzle", "@SawGears" )]
		[InlineData( "DvigatelPuzzle", "DvigatelPuzzle", Sliding )]
		[InlineData( "Vesi", "VesiPuzzle", "@Vesi" )]
		public void PuzzleSolvedReportsComplete( string message, string root, string moves )
		{
			using( Level level = new Level() )
			{
				// The message names the console command, which may differ from the window root.
				level.Do( root, "console cmd " + message + "|wait 0.6" );
				Assert.NotNull( level.Get( root ) );
				level.Do( root, Moves( moves ) );
				Assert.Null( level.Get( root ) );
				// The exact-line match in Reports keeps these two counts apart.
				Assert.Equal( 1, level.Reports( root + "Complete" ) );
				Assert.Equal( 0, level.Reports( root ) );
			}
		}

		[Fact]
		public void VolkTrapCageDroppedOnTheWolfCompletes_MissOffersReset()
		{
			using( Level level = new Level() )
			{
				const string root = "VolkTrapPuzzle";
				// Start sets the cage moving; the loop below waits in steps until it is far from
				// the wolf.
				level.Do( root, "console cmd VolkTrap|wait 0.6|click {W}\\Start" );
				// A miss: dropped while the cage is far from the wolf.
				for( int frame = 0; frame < 3000 && Distance( level ) < 0.3f; frame++ )
					level.Do( root, "wait 0.03" );
				level.Do( root, "click {W}\\Ok|wait 3" );
				// A miss must show the reset button.
				Assert.True( level.Get( root, "ResetButton" ).Visible );
				Control first = level.Get( root );
				level.Do( root, "click {W}\\ResetButton\\ResetButton|wait 0.6" );
				// Reset must build a new window control, not reuse the first one.
				Assert.NotSame( first, level.Get( root ) );

				level.Do( root, "click {W}\\Start" );
				// This time the cage is dropped only when it is within 0.004 of the wolf.
				for( int frame = 0; frame < 3000 && Distance( level ) > 0.004f; frame++ )
					level.Do( root, "wait 0.03" );
				level.Do( root, "click {W}\\Ok|wait 5" );
				Assert.Equal( 1, level.Reports( root + "Complete" ) );
				Assert.Equal( 0, level.Reports( root ) );
			}
		}

		/// <summary>How far apart the cage and the wolf are across the screen, centre to centre.</summary>
		static float Distance( Level level )
		{
			Rect cage = level.Get( "VolkTrapPuzzle", "Kletka" ).GetScreenRectangle();
			Rect wolf = level.Get( "VolkTrapPuzzle", "Volk" ).GetScreenRectangle();
			// Only the horizontal gap is measured: cage 0.1–0.3 and wolf 0.5–0.7 give |0.4 − 1.2|
			// × 0.5 = 0.4.
			return Math.Abs( cage.Left + cage.Right - wolf.Left - wolf.Right ) * 0.5f;
		}

		/// <summary>
		/// The eight winning lines (three rows, three columns, two diagonals) as cell numbers 0–8.
		/// </summary>
		static readonly int[][] XOLines =
		{
			new[] { 0, 1, 2 }, new[] { 3, 4, 5 }, new[] { 6, 7, 8 }, new[] { 0, 3, 6 }, new[] { 1, 4, 7 }, new[] { 2, 5, 8 }, new[] { 0, 4, 8 }, new[] { 2, 4, 6 },
		};

		/// <summary>
		/// Plays X against the random O until the game ends; cell n = button_XO_{n%3}_{n/3}. To win: complete a line,
		/// else block one, else centre, else the first free cell. To lose: never complete an X line.
		/// </summary>
		static void PlayXO( Level level, bool toWin )
		{
			const string root = "KrestikiPuzzle";
			// Kept across turns, since the buttons alone do not show which disabled cells hold the
			// player's X.
			bool[] x = new bool[ 9 ];
			while( true )
			{
				bool[] o = new bool[ 9 ];
				bool[] free = new bool[ 9 ];
				for( int n = 0; n < 9; n++ )
				{
					Button b = (Button)level.Get( root, "button_XO_" + n % 3 + "_" + n / 3 );
					// A disabled cell that is not ours is taken to be an O.
					o[ n ] = !b.Enable && !x[ n ];
					free[ n ] = b.Visible && b.Enable && !x[ n ];
				}
				int move = -1;
				// X comes first, so a cell that completes our own line wins over a block; a move
				// is taken only when toWin is set.
				foreach( bool[] who in new[] { x, o } )
				{
					foreach( int[] line in XOLines )
					{
						// A line with exactly one cell not held by this side yields that cell; the
						// free check then drops it if the other side holds it.
						int missing = Array.FindAll( line, n => !who[ n ] ).Length == 1 ? Array.Find( line, n => !who[ n ] ) : -1;
						if( missing != -1 && free[ missing ] && move == -1 && toWin )
							move = missing;
					}
				}
				for( int n = 0; n < 18 && move == -1; n++ )
				{
					// The second pass (n >= 9) takes any free cell.
					int cell = toWin ? ( n + 4 ) % 9 : n % 9;
					// True when the cell lies on a line whose other two cells are already X.
					bool completes = Array.Exists( XOLines, line => Array.IndexOf( line, cell ) != -1 && Array.TrueForAll( line, c => c == cell || x[ c ] ) );
					if( free[ cell ] && ( toWin || !completes || n >= 9 ) )
						move = cell;
				}
				// No free cell is left, so the game is over.
				if( move == -1 )
					break;
				// Recorded before the click so the next turn's reading counts this cell as ours.
				x[ move ] = true;
				level.Do( root, "click {W}\\button_XO_" + move % 3 + "_" + move / 3 );
				bool over = false;
				// A visible line marker means one side has won.
				foreach( string line in new[] { "Line_Top", "Line_Center", "Line_Bottom", "Line_Left", "Line_Middle", "Line_Right", "Line_ULBR", "Line_URBL" } )
					over |= level.Get( root, line ).Visible;
				if( over || Array.TrueForAll( free, f => !f ) )
					break;
			}
			// Gives the window time to close and log its report.
			level.Do( root, "wait 3" );
		}

		[Fact]
		public void XOWinCompletes_LossOrDrawClosesUnsolved()
		{
			using( Level level = new Level() )
			{
				const string root = "KrestikiPuzzle";
				// The O moves are random: a few games each way.
				for( int game = 0; game < 6 && level.Reports( root ) == 0; game++ )
				{
					level.Do( root, "console cmd XOPuzzle|wait 0.6" );
					PlayXO( level, false );
					// Every finished game must close the window.
					Assert.Null( level.Get( root ) );
				}
				// Exactly one game ended without a win.
				Assert.Equal( 1, level.Reports( root ) );
				int won = level.Reports( root + "Complete" );
				// Keeps playing to win until the Complete count rises, for at most six games.
				for( int game = 0; game < 6 && level.Reports( root + "Complete" ) == won; game++ )
				{
					// Trying to win can still lose or draw against the random O: each game reports once.
					int reports = level.Reports( root ) + level.Reports( root + "Complete" );
					level.Do( root, "console cmd XOPuzzle|wait 0.6" );
					PlayXO( level, true );
					// Each game adds exactly one report, of either kind.
					Assert.Equal( reports + 1, level.Reports( root ) + level.Reports( root + "Complete" ) );
				}
				Assert.Equal( won + 1, level.Reports( root + "Complete" ) );
			}
		}

		[Theory]
		[InlineData( false )]
		[InlineData( true )]
		public void ChemodanWrongLockClosesTheOpenedOnesInNormalModeOnly( bool easy )
		{
			using( Level level = new Level( easy ) )
			{
				const string root = "ChemodanPuzzle";
				level.Do( root, "console cmd Chemodan|wait 0.6" );
				// Clicks the locks in turn and stops at the first one that shows as open.
				int first = 1;
				for( ; first <= 7; first++ )
				{
					level.Do( root, "click {W}\\zamok" + first );
					if( level.Get( root, "zamok" + first + "\\open" ).Visible )
						break;
				}
				Assert.True( first <= 7 );
				// The opened lock is never the next one in the order: a wrong lock.
				level.Do( root, "click {W}\\zamok" + first );
				// Easy mode leaves it open; normal mode closes it again.
				Assert.Equal( easy, level.Get( root, "zamok" + first + "\\open" ).Visible );
				Assert.NotEqual( easy, level.Get( root, "zamok" + first + "\\close" ).Visible );
			}
		}

		[Fact]
		public void KaminMissOffersResetWhichReopens()
		{
			using( Level level = new Level() )
			{
				const string root = "KaminPuzzle";
				// A single fire and OK counts as a miss.
				level.Do( root, "console cmd Kamin|wait 0.6|click {W}\\buttonFire|click {W}\\buttonOk|wait 0.6" );
				Assert.False( level.Get( root, "Info" ).Visible );
				Assert.True( level.Get( root, "ResetButton" ).Visible );
				Control first = level.Get( root );
				level.Do( root, "click {W}\\ResetButton\\ResetButton|wait 0.6" );
				// Reset opens a new window instance with the reset button hidden again, and
				// nothing is reported as closed.
				Assert.NotSame( first, level.Get( root ) );
				Assert.False( level.Get( root, "ResetButton" ).Visible );
				Assert.Equal( 0, level.Reports( root ) );
			}
		}

		[Fact]
		public void KartinaSpotsStartTransparentAndTakeOnlyTheirPiece()
		{
			using( Level level = new Level() )
			{
				const string root = "KartinaPuzzle";
				level.Do( root, "console cmd KartinaPuzzle|wait 0.1" );
				// The window itself is opaque while each empty spot starts fully transparent.
				Assert.Equal( 1, level.Get( root ).Parent.ColorMultiplier.Alpha );
				Assert.Equal( 0, level.Get( root, "p1" ).ColorMultiplier.Alpha );
				// Help shows its stars on the first spot still empty.
				Action<string> helpShows = delegate( string spot )
				{
					level.Do( root, "click {W}\\Help" );
					// The last EffectStar child is the newest one from Help; centres are compared
					// to three decimals.
					Vec2 at = level.Get( root ).Controls.OfType<EffectStar>().Last().GetScreenRectangle().GetCenter(), want = level.Get( root, spot ).GetScreenRectangle().GetCenter();
					Assert.Equal( want.X, at.X, 3 );
					Assert.Equal( want.Y, at.Y, 3 );
				};
				helpShows( "p1" );
				// A piece on another spot is not taken; a right click puts it back.
				level.Do( root, "click {W}\\p1_ico|click {W}\\p2|click 0.5 0.5 right" );
				Assert.Equal( 0, level.Get( root, "p2" ).ColorMultiplier.Alpha );
				// The returned piece sits back at top 0.6.
				Assert.Equal( 0.6f, level.Get( root, "p1_ico" ).GetScreenRectangle().Top, 3 );
				level.Do( root, "click {W}\\p1_ico|click {W}\\p1" );
				// The right spot turns opaque and the piece's icon is hidden.
				Assert.Equal( 1, level.Get( root, "p1" ).ColorMultiplier.Alpha );
				Assert.False( level.Get( root, "p1_ico" ).Visible );
				helpShows( "p2" );
			}
		}

		[Fact]
		public void VesiUnbalancedPansDoNotComplete()
		{
			using( Level level = new Level() )
			{
				const string root = "VesiPuzzle";
				level.Do( root, "console cmd Vesi|wait 0.6" );
				// 1+2+3 against 4+5+7.
				foreach( int k in new[] { 0, 1, 2 } )
					level.Do( root, Drag( 0.145f + 0.07f * k, 0.825f, 0.45f, 0.45f ) );
				foreach( int k in new[] { 3, 4, 5 } )
					level.Do( root, Drag( 0.145f + 0.07f * k, 0.825f, 0.75f, 0.45f ) );
				level.Do( root, "wait 4" );
				// Unbalanced pans leave the puzzle open with no Complete report.
				Assert.NotNull( level.Get( root ) );
				Assert.Equal( 0, level.Reports( root + "Complete" ) );
			}
		}

		[Fact]
		public void VesiWeightSitsMidPlaceAndANudgeKeepsItOnItsPan()
		{
			using( Level level = new Level() )
			{
				const string root = "VesiPuzzle";
				level.Do( root, "console cmd Vesi|wait 0.6" );
				// g3 onto the right pan: the middle of its first of three places.
				level.Do( root, Drag( 0.285f, 0.825f, 0.75f, 0.45f ) );
				Rect pan = level.Get( root, "chasha2" ).GetScreenRectangle();
				Rect g3 = level.Get( root, "g3" ).GetScreenRectangle();
				// With the pan at 0.6–0.9, its width is 0.3, so the weight's left edge is expected
				// at 0.65.
				Assert.Equal( pan.Left + pan.Size.X / 6, g3.Left, 3 );
				Vec2 grip = g3.GetCenter();
				// A small drag 0.03 to the left must leave the weight exactly where it was.
				level.Do( root, Drag( grip.X, grip.Y, grip.X - 0.03f, grip.Y ) );
				Assert.Equal( g3, level.Get( root, "g3" ).GetScreenRectangle() );
			}
		}

		[Fact]
		public void MolbertDoubleClickCountsADifferenceOnce()
		{
			using( Level level = new Level() )
			{
				const string root = "MolbertPuzzle";
				level.Do( root, "console cmd MolbertPuzzle|wait 0.6" );
				// Each of the first six items is clicked twice in a row.
				for( int n = 1; n <= 6; n++ )
					level.Do( root, "click {W}\\Item" + n + "|click {W}\\Item" + n );
				level.Do( root, "wait 1" );
				// The note must begin with "6 x ", so each double click counts once and the six
				// pairs count six.
				Assert.StartsWith( "6 x ", ( (GameEntities.GameMap.ScreenNote)GameEntities.GameMap.Instance.notesList[ "d32" ] ).text );
				// Six of twelve differences do not complete the puzzle.
				Assert.Equal( 0, level.Reports( root + "Complete" ) );
			}
		}

		[Fact]
		public void XOClickOnOwnXDoesNothing()
		{
			using( Level level = new Level() )
			{
				const string root = "KrestikiPuzzle";
				// The second click on the same centre cell must not draw another O move; the match
				// below counts disabled buttons in the screen text.
				level.Do( root, "console cmd XOPuzzle|wait 0.6|click {W}\\button_XO_1_1|click {W}\\button_XO_1_1" );
				// One O answered the one X.
				Assert.Single( System.Text.RegularExpressions.Regex.Matches( level.Run.Screen(), @"button_XO_\d_\d \[[^\]]*\] disabled\r?$",
					System.Text.RegularExpressions.RegexOptions.Multiline ) );
			}
		}

		[Theory]
		[InlineData( "KartinaPuzzle", "KartinaPuzzle", "wait 1.2|click {W}\\SkipButton|wait 0.6", "KartinaPuzzleComplete", "KartinaBG" )]
		[InlineData( "XOPuzzle", "KrestikiPuzzle", "click {W}\\Close|wait 0.6", "KrestikiPuzzle", null )]
		[InlineData( "SawGears", "SawGearsPuzzle", "key Escape", "SawGearsPuzzle", null )]
		public void SkipCloseAndEscape( string message, string root, string action, string report, string background )
		{
			using( Level level = new Level() )
			{
				level.Do( root, "console cmd " + message + "|wait 0.6" );
				// Baseline, so the check after the action sees only the change it caused.
				int helpUsed = GameEntities.GameMap.Instance.HelpUsed;
				// Easy mode's Skip waits out its respawn.
				Assert.Matches( @"SkipButton ""Skip"" \[[^\]]*\] disabled", level.Run.Screen() );
				level.Do( root, action );
				// Every action must close the window and log its one report.
				Assert.Null( level.Get( root ) );
				Assert.Equal( 1, level.Reports( report ) );
				// Help use goes up by one only when the close reports Complete, as the Skip case
				// does.
				Assert.Equal( helpUsed + ( report.EndsWith( "Complete" ) ? 1 : 0 ), GameEntities.GameMap.Instance.HelpUsed );
				// Only the Kartina case passes a background name to check.
				if( background != null )
					Assert.Null( level.Game.Controls[ background ] );
			}
		}
	}
}
