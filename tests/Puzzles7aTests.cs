using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
	/// <summary>Puzzles opened by a console command in a loaded level: Pyramid, Girl, Ninjas, Lypa, Balista, Skafandr, Kolodets, Sunduk, Seif.</summary>
	public class Puzzles7aTests
	{
		/// <summary>A game started from the main menu into Level1 (new game, then easy or normal), with its log captured.</summary>
		class Level : IDisposable
		{
			public readonly GameRun Run;

			public Level( bool easy = false )
			{
				Run = GameRun.StartLevel( easy );
				Run.Do( "wait 2" );
			}

			public string Log
			{
				get { return Run.Log; }
			}

			/// <summary>Opens the puzzle by its console command and waits out the fade-in.</summary>
			public void Open( string command )
			{
				Run.Do( "console " + command, "wait 1" );
			}

			/// <summary>Device commands separated by ';', where "c X" clicks X inside the puzzle's root.</summary>
			public void Play( string root, string steps )
			{
				foreach( string step in steps.Split( ';' ) )
					Run.Do( step.StartsWith( "c " ) ? @"click HiddenObjectGameWindow\" + root + @"\" + root + @"\" + step.Substring( 2 ) : step );
			}

			public void Dispose()
			{
				Run.Dispose();
			}
		}

		[Theory]
		[InlineData( "BalistaPuzzle", "c Part1;c Part2;c Part3;c Part4;c Part5;c Part6" )]
		[InlineData( "SkafandrPuzzle", "c Skafandr7" )]
		[InlineData( "KolodetsPuzzle", @"c Side\Red1;c Side\Red2;wait 0.6;c Side\Yellow1;wait 0.6;c Side\Green1" )]
		[InlineData( "NinjasPuzzle", "c Ninja1;c Ninja2;c Ninja3" )]
		[InlineData( "LypaPuzzle", "c Star-01;c Star-02;c Star-03;c Nynchaki-01;c Nynchaki-02;c Nynchaki-03;c Kimano-01;c Kimano-02;c Kimano-03;" +
			"c Passport-01;c Passport-02;c Passport-03;c Sword-01;c Sword-02;c Sword-03" )]
		[InlineData( "PyramidPuzzle", "c Block1;c Icon1;c Place1;c Block2;c Icon2;c Place2;c Block3;c Icon3;c Place3;" +
			"c Block4;c Icon4;c Place4;c Block5;c Icon5;c Place5" )]
		[InlineData( "GirlPuzzle", "c Geisha1;c Samurai1;c Geisha2;c Samurai2" )]
		public void PlayingByTheRulesReportsCompletion( string root, string steps )
		{
			using( Level level = new Level() )
			{
				level.Open( root );
				// Normal mode has no Skip.
				Assert.DoesNotContain( "SkipButton", level.Run.Screen() );
				level.Play( root, steps );
				Assert.DoesNotContain( "OnDialogClosed", level.Log );
				level.Run.Do( "wait 2.5" );
				Assert.Contains( "OnDialogClosed: " + root + "Complete", level.Log );
				Assert.DoesNotContain( root, level.Run.Screen() );
			}
		}

		[Theory]
		// A wrong part shows Error and starts again from Part1, also while the right part before it still fades.
		[InlineData( "BalistaPuzzle", "c Part1;c Part3;wait 0.6", "Control Error \"Error\"", "Control Part1 [" )]
		// A wrong suit swaps Info for the reset button; Reset opens a fresh copy.
		[InlineData( "SkafandrPuzzle", "c Skafandr3;wait 1", "Button ResetButton", "" )]
		[InlineData( "SkafandrPuzzle", @"c Skafandr3;wait 1;c ResetButton\ResetButton;wait 1", "Control Info", "" )]
		// A colour out of turn fails; Reset opens a fresh copy at the first task.
		[InlineData( "KolodetsPuzzle", @"c Side\Yellow1;wait 1", "Button ResetButton", "" )]
		[InlineData( "KolodetsPuzzle", @"c Side\Red1;c Side\Blue1;wait 1;c ResetButton\ResetButton;wait 1", "Control Task0", "Control Red1" )]
		// A wrong place keeps the icon in hand (under the pointer); a right click puts it back.
		[InlineData( "PyramidPuzzle", "c Block1;wait 0.6;c Icon1;c Place2", "Control Icon1 [0.26 0.6 0.34 0.68]", "" )]
		[InlineData( "PyramidPuzzle", "c Block1;wait 0.6;c Icon1;c Place2;click 0.3 0.64 right", "Control Icon1 [0.1 0.2 0.18 0.28]", "" )]
		// An icon placed while it still fades in stays placed: three icons, two of them placed again, do not complete.
		[InlineData( "PyramidPuzzle", "c Block1;c Icon1;c Place1;c Block2;c Icon2;c Place2;c Block3;c Icon3;c Place3;wait 0.6;" +
			"c Icon1;c Place1;c Icon2;c Place2", "Control Block4", "Control Place5" )]
		// Wrong pairs lock both geishas and show Error with its reset button.
		[InlineData( "GirlPuzzle", "c Geisha1;c Samurai2;c Geisha2;c Samurai1;wait 1", "Button ResetButton", "Geisha1 [0.7 0.45 0.78 0.6] disabled" )]
		// A found ninja disappears; the others remain.
		[InlineData( "NinjasPuzzle", "c Ninja2;wait 1", "Control Ninja1", "Control Ninja3" )]
		public void WrongOrPartialMovesDoNotComplete( string root, string steps, string shown, string alsoShown )
		{
			using( Level level = new Level() )
			{
				level.Open( root );
				level.Play( root, steps );
				level.Run.Do( "wait 2" );
				string screen = level.Run.Screen();
				Assert.Contains( shown, screen );
				Assert.Contains( alsoShown, screen );
				Assert.DoesNotContain( "Complete", level.Log );
			}
		}

		[Fact]
		public void GirlResetAfterWrongPairsReportsReset()
		{
			using( Level level = new Level() )
			{
				level.Open( "GirlPuzzle" );
				level.Play( "GirlPuzzle", @"c Geisha1;c Samurai2;c Geisha2;c Samurai1;wait 1;c Error\ResetButton" );
				Assert.Contains( "OnDialogClosed: GirlPuzzleReset", level.Log );
				Assert.DoesNotContain( "GirlPuzzle", level.Run.Screen() );
			}
		}

		[Fact]
		public void SundukTurnsPiecesUntilTouchingEdgesMatch()
		{
			string[] solved = { "AuB", "BvC", "CwD", "DxE", "EyF", "FzA" };
			using( Level level = new Level() )
			{
				Func<int> completions = () => Regex.Matches( level.Log, "OnDialogClosed: SundukPuzzleComplete" ).Count;
				// 250 random turns leave the ring solved once in 729 opens; it then completes at once and is opened again.
				int opens = 0;
				do
					level.Open( "SundukPuzzle" );
				while( completions() == ++opens );
				string first = Texts( level, "Piece1" );
				// A right click turns the symbols back one place, a left click forward.
				level.Play( "SundukPuzzle", "c Piece1 right;wait 0.6" );
				Assert.Equal( "" + first[ 1 ] + first[ 2 ] + first[ 0 ], Texts( level, "Piece1" ) );
				level.Play( "SundukPuzzle", "c Piece1;wait 0.6" );
				Assert.Equal( first, Texts( level, "Piece1" ) );

				// Each piece turns until its text reads as solved (three turns bring it round).
				for( int i = 0; i < 6; i++ )
					for( int turns = 0; turns < 3 && Texts( level, "Piece" + ( i + 1 ) ) != solved[ i ]; turns++ )
						level.Play( "SundukPuzzle", "c Piece" + ( i + 1 ) + ";wait 0.6" );
				level.Run.Do( "wait 1" );
				Assert.Equal( opens, completions() );
			}
		}

		static string Texts( Level level, string piece )
		{
			return Regex.Match( level.Run.Screen(), "ControlEx " + piece + " \"(\\w+)\"" ).Groups[ 1 ].Value;
		}

		[Fact]
		public void SeifRingsTurnSharedGemsBackToTheLayout()
		{
			// A left click moves each gem of the ring to the next place of its cycle; the place 0.43 0.48 is in both.
			Dictionary<string, string[]> cycles = new Dictionary<string, string[]>
			{
				{ "strelka1", new[] { "0.33 0.58", "0.43 0.48", "0.33 0.38", "0.23 0.48" } },
				{ "strelka2", new[] { "0.43 0.48", "0.53 0.58", "0.63 0.48", "0.53 0.38" } },
			};
			Func<Dictionary<string, string>, string, int, Dictionary<string, string>> turn = ( gems, ring, step ) =>
				gems.ToDictionary( p => cycles[ ring ].Contains( p.Key ) ? cycles[ ring ][ ( Array.IndexOf( cycles[ ring ], p.Key ) + step + 4 ) % 4 ] : p.Key, p => p.Value );
			Dictionary<string, string> goal = new Dictionary<string, string>
			{
				{ "0.33 0.38", "Red" }, { "0.43 0.48", "Green" }, { "0.33 0.58", "Blue" }, { "0.23 0.48", "Green" },
				{ "0.53 0.38", "Blue" }, { "0.63 0.48", "Red" }, { "0.53 0.58", "Green" },
			};
			Func<Dictionary<string, string>, string> colours = gems => string.Join( ",", gems.OrderBy( p => p.Key ).Select( p => Regex.Replace( p.Value, @"\d", "" ) ) );
			using( Level level = new Level() )
			{
				level.Open( "SeifPuzzle" );
				Dictionary<string, string> gems = Gems( level );
				Assert.NotEqual( colours( goal ), colours( gems ) );
				// A right click turns the other way (the shuffle is 1 or 2 left or right turns of each ring, so one
				// right turn of the first ring cannot solve it).
				level.Play( "SeifPuzzle", "c strelka1 right;wait 0.6" );
				gems = turn( gems, "strelka1", -1 );
				Assert.Equal( gems, Gems( level ) );

				// Breadth-first search over left clicks to the layout's colours.
				Dictionary<string, List<string>> seen = new Dictionary<string, List<string>> { { colours( gems ), new List<string>() } };
				Queue<Dictionary<string, string>> queue = new Queue<Dictionary<string, string>>( new[] { gems } );
				while( !seen.ContainsKey( colours( goal ) ) )
				{
					Dictionary<string, string> state = queue.Dequeue();
					foreach( string ring in cycles.Keys )
					{
						Dictionary<string, string> next = turn( state, ring, 1 );
						if( !seen.ContainsKey( colours( next ) ) )
						{
							seen[ colours( next ) ] = seen[ colours( state ) ].Concat( new[] { ring } ).ToList();
							queue.Enqueue( next );
						}
					}
				}
				foreach( string ring in seen[ colours( goal ) ] )
				{
					Assert.DoesNotContain( "SeifPuzzleComplete", level.Log );
					level.Play( "SeifPuzzle", "c " + ring + ";wait 0.6" );
					gems = turn( gems, ring, 1 );
					// Once solved, the window slides away as it fades.
					if( colours( gems ) != colours( goal ) )
						Assert.Equal( gems, Gems( level ) );
				}
				level.Run.Do( "wait 1" );
				Assert.Contains( "OnDialogClosed: SeifPuzzleComplete", level.Log );
			}
		}

		/// <summary>Gem name by its place (top-left on the screen, "x y").</summary>
		static Dictionary<string, string> Gems( Level level )
		{
			return Regex.Matches( level.Run.Screen(), @"Control ((?:Red|Green|Blue)\d) \[([\d.]+ [\d.]+)" ).Cast<Match>()
				.ToDictionary( m => m.Groups[ 2 ].Value, m => m.Groups[ 1 ].Value );
		}
	}
}
