using System.IO;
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
				string screen = run.Screen();
				Assert.Contains( "Button NewGame", screen );
				Assert.Contains( "EditBox Edit", screen );

				run.AddFirstProfile( "Alice" );

				Assert.Equal( "Alice", HOUserProfileManager.CurrentUserName );
				Assert.Contains( "MenuTextBox ProfileName \"Alice\"", run.Screen() );
				Assert.DoesNotContain( "EditBox Edit", run.Screen() );
				Assert.Single( Directory.GetFiles( Path.Combine( run.UserDirectory, "UserProfiles" ), "user.info", SearchOption.AllDirectories ) );
			}
		}
	}
}
