// Stand-in for the absent engine's Engine.FileSystem (headless): virtual paths relative to the
// resource directory, resolved on disk without regard to letter case or slash direction.
using System;
using System.Collections.Generic;
using System.IO;

namespace Engine.FileSystem
{
	public static class VirtualFileSystem
	{
		static string resourceDirectoryPath;
		static string userDirectoryPath;
		static List<string> extraDirectoryPaths;

		// Folders laid out like Data, searched after it (a run's or a test's own maps): GAME_EXTRA_DATA_DIR,
		// several separated by the path separator.
		public static List<string> ExtraDirectoryPaths
		{
			get
			{
				if( extraDirectoryPaths == null )
				{
					extraDirectoryPaths = new List<string>();
					string paths = Environment.GetEnvironmentVariable( "GAME_EXTRA_DATA_DIR" );
					if( !string.IsNullOrEmpty( paths ) )
						foreach( string path in paths.Split( new char[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries ) )
							extraDirectoryPaths.Add( Path.GetFullPath( path ) );
				}
				return extraDirectoryPaths;
			}
		}

		// GAME_DATA_DIR, else "Data" beside the executable.
		public static string ResourceDirectoryPath
		{
			get
			{
				if( resourceDirectoryPath == null )
				{
					string path = Environment.GetEnvironmentVariable( "GAME_DATA_DIR" );
					if( string.IsNullOrEmpty( path ) )
						path = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Data" );
					resourceDirectoryPath = Path.GetFullPath( path );
				}
				return resourceDirectoryPath;
			}
		}

		// GAME_USER_DIR, else "User" beside the executable; created when first asked for.
		public static string UserDirectoryPath
		{
			get
			{
				if( userDirectoryPath == null )
				{
					string path = Environment.GetEnvironmentVariable( "GAME_USER_DIR" );
					if( string.IsNullOrEmpty( path ) )
						path = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "User" );
					userDirectoryPath = Path.GetFullPath( path );
				}
				Directory.CreateDirectory( userDirectoryPath );
				return userDirectoryPath;
			}
			set { userDirectoryPath = value; }
		}

		// The existing real file or directory for a virtual path, or null. Each segment is matched
		// exactly first, then case-insensitively; "\" and "/" both separate segments.
		public static string GetRealPathByVirtual( string virtualPath )
		{
			if( string.IsNullOrEmpty( virtualPath ) )
				return null;

			if( Path.IsPathRooted( virtualPath ) && ( File.Exists( virtualPath ) || Directory.Exists( virtualPath ) ) )
				return virtualPath;

			string found = GetRealPathByVirtual( ResourceDirectoryPath, virtualPath );
			for( int n = 0; found == null && n < ExtraDirectoryPaths.Count; n++ )
				found = GetRealPathByVirtual( ExtraDirectoryPaths[ n ], virtualPath );
			return found;
		}

		static string GetRealPathByVirtual( string root, string virtualPath )
		{
			string current = root;
			if( !Directory.Exists( current ) )
				return null;

			string[] segments = virtualPath.Split( new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries );
			for( int n = 0; n < segments.Length; n++ )
			{
				string segment = segments[ n ];
				if( segment == "." )
					continue;
				if( !Directory.Exists( current ) )
					return null;
				if( segment == ".." )
				{
					current = Path.GetDirectoryName( current );
					continue;
				}

				string exact = Path.Combine( current, segment );
				if( File.Exists( exact ) || Directory.Exists( exact ) )
				{
					current = exact;
					continue;
				}

				string found = null;
				foreach( string entry in Directory.GetFileSystemEntries( current ) )
				{
					if( string.Equals( Path.GetFileName( entry ), segment, StringComparison.OrdinalIgnoreCase ) )
					{
						found = entry;
						break;
					}
				}
				if( found == null )
					return null;
				current = found;
			}
			return current;
		}
	}

	public static class VirtualFile
	{
		public static bool Exists( string virtualPath )
		{
			string realPath = VirtualFileSystem.GetRealPathByVirtual( virtualPath );
			return realPath != null && File.Exists( realPath );
		}
	}
}
