/*
 * Two xUnit tests start the game through GameRun and check what the first start does. The first
 * checks that a first run with no profile shows the main menu with a name edit box. Adding "Alice"
 * must then make her the current user, replace the edit box with her name and write exactly one
 * user.info. The second writes two .type files into a fresh folder and passes it as extra data.
 * Bush must load with its fields read from the text, while Weed's unknown class is only logged.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Game;
using Xunit;

namespace Tests
{
	public class StartTests
	{
		[Fact]
		public void FirstRunShowsMainMenuWithNewProfileDialog()
		{
			using( GameRun run = new GameRun() )
			{
				Assert.NotNull( HOMainMenuWindow.Instance );
				// Screen returns the menu as text, so checks match substrings and ignore layout.
				string screen = run.Screen();
				Assert.Contains( "Button NewGame", screen );
				Assert.Contains( "EditBox Edit", screen );

				run.AddFirstProfile( "Alice" );

				Assert.Equal( "Alice", HOUserProfileManager.CurrentUserName );
				Assert.Contains( "MenuTextBox ProfileName \"Alice\"", run.Screen() );
				Assert.DoesNotContain( "EditBox Edit", run.Screen() );
				// Single fails if the profile was written twice.
				Assert.Single( Directory.GetFiles( Path.Combine( run.UserDirectory, "UserProfiles" ), "user.info", SearchOption.AllDirectories ) );
			}
		}

		[Fact]
		public void TypeFilesOfADataFolderLoadAtTheStart()
		{
			// A new GUID folder keeps runs from sharing type files.
			string directory = Path.Combine( Path.GetTempPath(), "GameTests", Guid.NewGuid().ToString( "N" ) );
			Directory.CreateDirectory( directory );
			File.WriteAllText( Path.Combine( directory, "Bush.type" ), "Bush\n{\n\tclass = DecorativeObject\n\tbatchSize = 20\n" +
				"\tscaleRange = 0.5 1.5\n\tdestroyBatchOnDistance = True\n\titems\n\t{\n\t\titem\n\t\t{\n\t\t\tmeshName = Bush.mesh\n\t\t}\n\t}\n}\n" );
			File.WriteAllText( Path.Combine( directory, "Weed.type" ), "Weed\n{\n\tclass = Weed\n}\n" );
			using( GameRun run = new GameRun( extraData: directory ) )
			{
				Assert.Contains( "EntityTypes: type \"Bush\" loaded (DecorativeObject)", run.Log );
				// The unknown class does not stop Bush from loading.
				Assert.Contains( "Weed.type\": class \"Weed\" not found", run.Log );
				CheckBush( EntityTypes.Instance.GetByName( "Bush" ) );
			}
		}

		// Apart, so that the test's own reference does not load the type's assembly before the start.
		[MethodImpl( MethodImplOptions.NoInlining )]
		static void CheckBush( EntityType entityType )
		{
			DecorativeObjectType type = (DecorativeObjectType)entityType;
			Assert.Equal( 20, type.BatchSize );
			Assert.Equal( new Range( 0.5f, 1.5f ), type.ScaleRange );
			Assert.True( type.DestroyBatchOnDistance );
			Assert.Equal( "Bush.mesh", type.Items[ 0 ].MeshName );
		}
	}
}
