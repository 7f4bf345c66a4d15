// Stand-in for the absent engine's Engine.SoundSystem (headless): nothing is played. A sound knows its
// length when the file is an Ogg Vorbis or a PCM WAV file; channel groups only keep their volume and pitch.
using System;
using System.IO;
using Engine.FileSystem;
using Engine.MathEx;

namespace Engine.SoundSystem
{
	[Flags]
	public enum SoundMode
	{
		Mode2D = 0,
		Mode3D = 1,
		Loop = 2,
		Stream = 4,
	}

	public class ChannelGroup
	{
		string name;

		public ChannelGroup( string name )
		{
			this.name = name;
			Volume = 1;
			Pitch = 1;
		}

		public string Name
		{
			get { return name; }
		}

		public float Volume { get; set; }
		public float Pitch { get; set; }
	}

	public class Sound
	{
		string name;
		float length;

		internal Sound( string name, float length )
		{
			this.name = name;
			this.length = length;
		}

		public string Name
		{
			get { return name; }
		}

		/// <summary>Length in seconds; 0 when the format is not known.</summary>
		public float Length
		{
			get { return length; }
		}
	}

	public class SoundWorld
	{
		static SoundWorld instance = new SoundWorld();
		ChannelGroup masterChannelGroup = new ChannelGroup( "Master" );

		public static SoundWorld Instance
		{
			get { return instance; }
		}

		public ChannelGroup MasterChannelGroup
		{
			get { return masterChannelGroup; }
		}

		public void SetListener( Vec3 position, Vec3 velocity, Vec3 forward, Vec3 up )
		{
		}

		/// <summary>Returns the sound of a virtual file, or null when the file is missing.</summary>
		public Sound SoundCreate( string fileName, SoundMode mode )
		{
			if( string.IsNullOrEmpty( fileName ) )
				return null;
			string realPath = VirtualFileSystem.GetRealPathByVirtual( fileName );
			if( realPath == null )
				return null;
			float length = 0;
			try
			{
				length = ReadLength( File.ReadAllBytes( realPath ) );
			}
			catch( IOException )
			{
			}
			return new Sound( fileName, length );
		}

		static int LittleEndian32( byte[] d, int i )
		{
			return d[ i ] | ( d[ i + 1 ] << 8 ) | ( d[ i + 2 ] << 16 ) | ( d[ i + 3 ] << 24 );
		}

		static float ReadLength( byte[] d )
		{
			// PCM WAV: "RIFF" .. "WAVE", the "fmt " chunk's byte rate and the size of the "data" chunk.
			if( d.Length >= 12 && d[ 0 ] == 'R' && d[ 1 ] == 'I' && d[ 2 ] == 'F' && d[ 3 ] == 'F' )
			{
				int byteRate = 0;
				int i = 12;
				while( i + 8 <= d.Length )
				{
					string id = System.Text.Encoding.ASCII.GetString( d, i, 4 );
					int size = LittleEndian32( d, i + 4 );
					if( id == "fmt " && i + 20 <= d.Length )
						byteRate = LittleEndian32( d, i + 16 );
					if( id == "data" )
						return byteRate > 0 ? (float)size / byteRate : 0;
					i += 8 + size + ( size & 1 );
				}
				return 0;
			}

			// Ogg Vorbis: the sample rate from the identification header, the granule position
			// (samples) of the last page.
			if( d.Length >= 28 + 16 && d[ 0 ] == 'O' && d[ 1 ] == 'g' && d[ 2 ] == 'g' && d[ 3 ] == 'S' )
			{
				int segments = d[ 26 ];
				int packet = 27 + segments;
				if( packet + 16 > d.Length || d[ packet ] != 1 || d[ packet + 1 ] != 'v' )
					return 0;
				int sampleRate = LittleEndian32( d, packet + 12 );
				for( int i = d.Length - 14; i >= 0; i-- )
				{
					if( d[ i ] == 'O' && d[ i + 1 ] == 'g' && d[ i + 2 ] == 'g' && d[ i + 3 ] == 'S' )
					{
						long granule = (uint)LittleEndian32( d, i + 6 ) | ( (long)LittleEndian32( d, i + 10 ) << 32 );
						return sampleRate > 0 ? (float)granule / sampleRate : 0;
					}
				}
			}
			return 0;
		}
	}
}
