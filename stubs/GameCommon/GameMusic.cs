// Stand-in for the absent GameCommon library: the music player (headless: it only records and
// prints the current track; the music bus is a plain volume holder).
using System;

namespace GameCommon
{
	public static class GameMusic
	{
		public class ChannelGroup
		{
			float volume = 1;

			public float Volume
			{
				get { return volume; }
				set { volume = value; }
			}
		}

		static readonly ChannelGroup musicChannelGroup = new ChannelGroup();
		static string currentMusicFile;

		public static ChannelGroup MusicChannelGroup
		{
			get { return musicChannelGroup; }
		}

		// Starts a track; asking again for the track already playing keeps it going.
		public static void MusicPlay( string fileName, bool loop )
		{
			if( currentMusicFile != null && string.Equals( currentMusicFile, fileName, StringComparison.OrdinalIgnoreCase ) )
				return;
			currentMusicFile = fileName;
			Console.WriteLine( "Music: " + fileName + ( loop ? " (loop)" : "" ) );
		}
	}
}
