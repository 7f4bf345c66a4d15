// Stand-in for the absent engine's Engine.Utils (headless): the TextBlock text format used by
// configs, profiles and .gui layouts, its file loaders, and a few editor-only helper types.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Reflection;
using System.Text;
using Engine.FileSystem;

namespace Engine.Utils
{
	// A named block with optional data, ordered attributes and ordered child blocks (names may repeat).
	// Text form:
	//     name [data]
	//     {
	//     	attr = value
	//     	child
	//     	{
	//     	}
	//     }
	// A value is the rest of the line trimmed, or a "quoted string" with \" \\ \n \r \t escapes.
	// Lines starting with // are comments. A root block with no name and no parent is anonymous:
	// its text is just its attributes and children.
	public class TextBlock
	{
		public sealed class Attribute
		{
			internal string name;
			internal string value;

			internal Attribute( string name, string value )
			{
				this.name = name;
				this.value = value;
			}

			public string Name
			{
				get { return name; }
			}

			public string Value
			{
				get { return value; }
			}

			public override string ToString()
			{
				return name + " = " + value;
			}
		}

		string name = "";
		string data = "";
		TextBlock parent;
		readonly List<TextBlock> children = new List<TextBlock>();
		readonly List<Attribute> attributes = new List<Attribute>();

		public string Name
		{
			get { return name; }
			set { name = value ?? ""; }
		}

		public string Data
		{
			get { return data; }
			set { data = value ?? ""; }
		}

		public TextBlock Parent
		{
			get { return parent; }
		}

		public IList<TextBlock> Children
		{
			get { return children.AsReadOnly(); }
		}

		public IList<Attribute> Attributes
		{
			get { return attributes.AsReadOnly(); }
		}

		public TextBlock AddChild( string name )
		{
			return AddChild( name, "" );
		}

		public TextBlock AddChild( string name, string data )
		{
			TextBlock child = new TextBlock();
			child.Name = name;
			child.Data = data;
			child.parent = this;
			children.Add( child );
			return child;
		}

		// First child with this name (ordinal comparison), or null.
		public TextBlock FindChild( string name )
		{
			foreach( TextBlock child in children )
			{
				if( child.name == name )
					return child;
			}
			return null;
		}

		Attribute FindAttribute( string name )
		{
			foreach( Attribute attribute in attributes )
			{
				if( attribute.name == name )
					return attribute;
			}
			return null;
		}

		public bool IsAttributeExist( string name )
		{
			return FindAttribute( name ) != null;
		}

		// "" when missing.
		public string GetAttribute( string name )
		{
			return GetAttribute( name, "" );
		}

		public string GetAttribute( string name, string defaultValue )
		{
			Attribute attribute = FindAttribute( name );
			return attribute != null ? attribute.value : defaultValue;
		}

		// Replaces the value in place, or appends the attribute.
		public void SetAttribute( string name, string value )
		{
			Attribute attribute = FindAttribute( name );
			if( attribute != null )
				attribute.value = value ?? "";
			else
				attributes.Add( new Attribute( name, value ?? "" ) );
		}

		public void DeleteAttribute( string name )
		{
			Attribute attribute = FindAttribute( name );
			if( attribute != null )
				attributes.Remove( attribute );
		}

		public override string ToString()
		{
			return string.IsNullOrEmpty( data ) ? "Name: " + name : "Name: " + name + ", Data: " + data;
		}

		//dump

		public string DumpToString()
		{
			StringBuilder builder = new StringBuilder();
			if( parent == null && name == "" )
				DumpContent( builder, 0 );
			else
				DumpBlock( builder, 0 );
			return builder.ToString();
		}

		void DumpBlock( StringBuilder builder, int depth )
		{
			string indent = new string( '\t', depth );
			builder.Append( indent ).Append( QuoteName( name ) );
			if( data != "" )
				builder.Append( ' ' ).Append( QuoteValue( data ) );
			builder.Append( "\n" );
			builder.Append( indent ).Append( "{\n" );
			DumpContent( builder, depth + 1 );
			builder.Append( indent ).Append( "}\n" );
		}

		void DumpContent( StringBuilder builder, int depth )
		{
			string indent = new string( '\t', depth );
			foreach( Attribute attribute in attributes )
			{
				builder.Append( indent ).Append( QuoteName( attribute.name ) ).Append( " =" );
				if( attribute.value != "" )
					builder.Append( ' ' ).Append( QuoteValue( attribute.value ) );
				builder.Append( "\n" );
			}
			foreach( TextBlock child in children )
				child.DumpBlock( builder, depth );
		}

		static string QuoteName( string text )
		{
			bool needQuotes = text == "" || text.StartsWith( "//" );
			foreach( char c in text )
			{
				if( char.IsWhiteSpace( c ) || c == '=' || c == '"' || c == '{' || c == '}' )
					needQuotes = true;
			}
			return needQuotes ? Quote( text ) : text;
		}

		static string QuoteValue( string text )
		{
			if( text == "" )
				return text;
			bool needQuotes = char.IsWhiteSpace( text[ 0 ] ) || char.IsWhiteSpace( text[ text.Length - 1 ] ) ||
				text[ 0 ] == '=' || text[ text.Length - 1 ] == '{' || text.IndexOfAny( new char[] { '"', '\n', '\r', '\t' } ) != -1;
			return needQuotes ? Quote( text ) : text;
		}

		static string Quote( string text )
		{
			StringBuilder builder = new StringBuilder( "\"" );
			foreach( char c in text )
			{
				switch( c )
				{
				case '"': builder.Append( "\\\"" ); break;
				case '\\': builder.Append( "\\\\" ); break;
				case '\n': builder.Append( "\\n" ); break;
				case '\r': builder.Append( "\\r" ); break;
				case '\t': builder.Append( "\\t" ); break;
				default: builder.Append( c ); break;
				}
			}
			return builder.Append( '"' ).ToString();
		}

		//parse

		// Returns the anonymous root whose children are the top-level blocks, or null with an error message.
		public static TextBlock Parse( string text, out string error )
		{
			error = null;
			TextBlock root = new TextBlock();
			TextBlock current = root;
			TextBlock pending = null; // header read, waiting for its "{"
			string[] lines = ( text ?? "" ).Replace( "\r\n", "\n" ).Split( '\n' );

			for( int lineIndex = 0; lineIndex < lines.Length; lineIndex++ )
			{
				string line = lines[ lineIndex ].Trim();
				if( line == "" || line.StartsWith( "//" ) )
					continue;

				try
				{
					if( pending != null )
					{
						if( line != "{" )
							throw new FormatException( "\"{\" expected after block \"" + pending.name + "\"" );
						current = pending;
						pending = null;
						continue;
					}

					if( line == "{" )
						throw new FormatException( "unexpected \"{\"" );

					if( line == "}" )
					{
						if( current == root )
							throw new FormatException( "unexpected \"}\"" );
						current = current.parent;
						continue;
					}

					int pos = 0;
					string token = ReadToken( line, ref pos );
					while( pos < line.Length && char.IsWhiteSpace( line[ pos ] ) )
						pos++;

					if( pos < line.Length && line[ pos ] == '=' )
					{
						current.SetAttribute( token, ReadValue( line.Substring( pos + 1 ) ) );
						continue;
					}

					// block header "name [data]" optionally followed by "{" on the same line
					string rest = line.Substring( pos ).Trim();
					bool opened = false;
					if( rest.EndsWith( "{" ) )
					{
						rest = rest.Substring( 0, rest.Length - 1 ).Trim();
						opened = true;
					}
					TextBlock block = current.AddChild( token, ReadValue( rest ) );
					if( opened )
						current = block;
					else
						pending = block;
				}
				catch( FormatException ex )
				{
					error = string.Format( "line {0}: {1}", lineIndex + 1, ex.Message );
					return null;
				}
			}

			if( pending != null )
			{
				error = "\"{\" expected after block \"" + pending.name + "\"";
				return null;
			}
			if( current != root )
			{
				error = "\"}\" expected at end of text (block \"" + current.name + "\")";
				return null;
			}
			return root;
		}

		// A quoted string, or a run of characters up to whitespace, "=" or "{".
		static string ReadToken( string line, ref int pos )
		{
			if( line[ pos ] == '"' )
				return ReadQuoted( line, ref pos );
			int start = pos;
			while( pos < line.Length && !char.IsWhiteSpace( line[ pos ] ) && line[ pos ] != '=' && line[ pos ] != '{' )
				pos++;
			if( pos == start )
				throw new FormatException( "name expected" );
			return line.Substring( start, pos - start );
		}

		// Rest of the line trimmed, or the content of a quoted string.
		static string ReadValue( string text )
		{
			text = text.Trim();
			if( text.StartsWith( "\"" ) )
			{
				int pos = 0;
				return ReadQuoted( text, ref pos );
			}
			return text;
		}

		static string ReadQuoted( string line, ref int pos )
		{
			StringBuilder builder = new StringBuilder();
			pos++;
			while( pos < line.Length )
			{
				char c = line[ pos++ ];
				if( c == '"' )
					return builder.ToString();
				if( c == '\\' && pos < line.Length )
				{
					char e = line[ pos++ ];
					switch( e )
					{
					case 'n': builder.Append( '\n' ); break;
					case 'r': builder.Append( '\r' ); break;
					case 't': builder.Append( '\t' ); break;
					default: builder.Append( e ); break;
					}
				}
				else
					builder.Append( c );
			}
			throw new FormatException( "unterminated quoted string" );
		}
	}

	public static class TextBlockUtils
	{
		// The anonymous root of the file's blocks, or null (missing file or syntax error, logged).
		public static TextBlock LoadFromRealFile( string path )
		{
			if( string.IsNullOrEmpty( path ) || !File.Exists( path ) )
				return null;
			string error;
			TextBlock root = TextBlock.Parse( File.ReadAllText( path ), out error );
			if( root == null )
				Log.Warning( string.Format( "TextBlockUtils: cannot parse \"{0}\": {1}", path, error ) );
			return root;
		}

		public static TextBlock LoadFromVirtualFile( string virtualPath )
		{
			string realPath = VirtualFileSystem.GetRealPathByVirtual( virtualPath );
			if( realPath == null )
				return null;
			return LoadFromRealFile( realPath );
		}
	}

	public static class AssemblyUtils
	{
		public static Assembly LoadAssemblyByRealFileName( string fileName )
		{
			return Assembly.LoadFrom( fileName );
		}
	}

	// Editor-only in the real engine (expandable collection properties); here a plain converter.
	public class CollectionTypeConverter : TypeConverter
	{
	}

	// Editor-only in the real engine (mesh picker in the property grid); never used headless.
	public class EditorMeshUITypeEditor : UITypeEditor
	{
	}
}
