// Stand-in for the absent engine's Engine.Renderer textures (headless): a texture is a name and a size.
// Loaded textures are cached by name and take their size from the image file's header (PNG, JPEG, DDS,
// TGA, BMP); nothing is decoded.
using System;
using System.Collections.Generic;
using System.IO;
using Engine.FileSystem;
using Engine.MathEx;

namespace Engine.Renderer
{
	public enum PixelFormat
	{
		Unknown,
		A8R8G8B8,
		R8G8B8,
	}

	public class Texture : IDisposable
	{
		public enum Type
		{
			Type2D,
		}

		public enum Usage
		{
			Static,
			RenderTarget,
		}

		string name;
		Vec2i sourceSize;
		HardwarePixelBuffer buffer;

		internal Texture( string name, Vec2i sourceSize )
		{
			this.name = name;
			this.sourceSize = sourceSize;
		}

		/// <summary>The virtual path (or the given name) exactly as it was first loaded.</summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>Image size in pixels.</summary>
		public Vec2i SourceSize
		{
			get { return sourceSize; }
		}

		public HardwarePixelBuffer GetBuffer()
		{
			if( buffer == null )
				buffer = new HardwarePixelBuffer();
			return buffer;
		}

		internal RenderTexture RenderTarget
		{
			get { return buffer != null ? buffer.GetRenderTarget() : null; }
		}

		public void Dispose()
		{
			TextureManager.Instance.Remove( this );
		}

		public override string ToString()
		{
			return name;
		}
	}

	/// <summary>The pixel buffer of a texture; only its render target is used.</summary>
	public class HardwarePixelBuffer
	{
		RenderTexture renderTarget;

		public RenderTexture GetRenderTarget()
		{
			if( renderTarget == null )
				renderTarget = new RenderTexture();
			return renderTarget;
		}
	}

	public class TextureManager
	{
		static TextureManager instance = new TextureManager();
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		int uniqueCounter;

		public static TextureManager Instance
		{
			get { return instance; }
		}

		static string GetKey( string name )
		{
			return name.Replace( '/', '\\' ).ToLowerInvariant();
		}

		/// <summary>Returns the cached texture of that name, or loads it; null when the file is missing.</summary>
		public Texture Load( string fileName, Texture.Type type, int mipmaps )
		{
			if( string.IsNullOrEmpty( fileName ) )
				return null;
			Texture texture;
			if( textures.TryGetValue( GetKey( fileName ), out texture ) )
				return texture;
			string realPath = VirtualFileSystem.GetRealPathByVirtual( fileName );
			if( realPath == null )
				return null;
			texture = new Texture( fileName, ReadImageSize( realPath ) );
			textures[ GetKey( fileName ) ] = texture;
			return texture;
		}

		public Texture Load( string fileName, Texture.Type type )
		{
			return Load( fileName, type, -1 );
		}

		public Texture Create( string name, Texture.Type type, Vec2i size, int depth, int mipmaps, PixelFormat format, Texture.Usage usage )
		{
			Texture texture = new Texture( name, size );
			textures[ GetKey( name ) ] = texture;
			return texture;
		}

		/// <summary>Renders (calls the listeners of) the render targets of the textures.</summary>
		internal void UpdateRenderTargets()
		{
			foreach( Texture texture in new List<Texture>( textures.Values ) )
			{
				if( texture.RenderTarget != null )
					texture.RenderTarget.Update();
			}
		}

		public string GetUniqueName( string prefix )
		{
			while( true )
			{
				uniqueCounter++;
				string name = prefix + uniqueCounter.ToString();
				if( !textures.ContainsKey( GetKey( name ) ) )
					return name;
			}
		}

		internal void Remove( Texture texture )
		{
			Texture cached;
			if( textures.TryGetValue( GetKey( texture.Name ), out cached ) && cached == texture )
				textures.Remove( GetKey( texture.Name ) );
		}

		/// <summary>Reads the width and height from the image header; 0 0 when the format is unknown.</summary>
		static Vec2i ReadImageSize( string realPath )
		{
			try
			{
				byte[] header;
				using( FileStream stream = File.OpenRead( realPath ) )
				{
					int length = (int)Math.Min( stream.Length, 1024 * 1024 );
					header = new byte[ length ];
					int read = 0;
					while( read < length )
					{
						int n = stream.Read( header, read, length - read );
						if( n <= 0 )
							break;
						read += n;
					}
				}
				return ParseImageSize( header, Path.GetExtension( realPath ).ToLowerInvariant() );
			}
			catch( IOException )
			{
				return new Vec2i( 0, 0 );
			}
		}

		static int BigEndian32( byte[] d, int i )
		{
			return ( d[ i ] << 24 ) | ( d[ i + 1 ] << 16 ) | ( d[ i + 2 ] << 8 ) | d[ i + 3 ];
		}

		static int LittleEndian32( byte[] d, int i )
		{
			return d[ i ] | ( d[ i + 1 ] << 8 ) | ( d[ i + 2 ] << 16 ) | ( d[ i + 3 ] << 24 );
		}

		static Vec2i ParseImageSize( byte[] d, string extension )
		{
			// PNG: signature, then the IHDR chunk with big-endian width and height.
			if( d.Length >= 24 && d[ 0 ] == 0x89 && d[ 1 ] == 'P' && d[ 2 ] == 'N' && d[ 3 ] == 'G' )
				return new Vec2i( BigEndian32( d, 16 ), BigEndian32( d, 20 ) );

			// JPEG: walk the segments up to a start-of-frame marker.
			if( d.Length >= 4 && d[ 0 ] == 0xFF && d[ 1 ] == 0xD8 )
			{
				int i = 2;
				while( i + 9 < d.Length )
				{
					if( d[ i ] != 0xFF )
					{
						i++;
						continue;
					}
					byte marker = d[ i + 1 ];
					if( marker == 0xFF )
					{
						i++;
						continue;
					}
					int segmentLength = ( d[ i + 2 ] << 8 ) | d[ i + 3 ];
					bool startOfFrame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
					if( startOfFrame )
						return new Vec2i( ( d[ i + 7 ] << 8 ) | d[ i + 8 ], ( d[ i + 5 ] << 8 ) | d[ i + 6 ] );
					i += 2 + segmentLength;
				}
				return new Vec2i( 0, 0 );
			}

			// DDS: "DDS " then a header with little-endian height and width.
			if( d.Length >= 20 && d[ 0 ] == 'D' && d[ 1 ] == 'D' && d[ 2 ] == 'S' && d[ 3 ] == ' ' )
				return new Vec2i( LittleEndian32( d, 16 ), LittleEndian32( d, 12 ) );

			// BMP: "BM" then the info header with little-endian width and height.
			if( d.Length >= 26 && d[ 0 ] == 'B' && d[ 1 ] == 'M' )
				return new Vec2i( LittleEndian32( d, 18 ), Math.Abs( LittleEndian32( d, 22 ) ) );

			// TGA has no signature: trust the extension.
			if( d.Length >= 18 && extension == ".tga" )
				return new Vec2i( d[ 12 ] | ( d[ 13 ] << 8 ), d[ 14 ] | ( d[ 15 ] << 8 ) );

			return new Vec2i( 0, 0 );
		}
	}
}
