// Stand-in for the absent engine's small Engine root types (headless): log, settings, version,
// attributes and the language manager.
using System;
using System.Collections.Generic;
using Engine.MathEx;

namespace Engine
{
	// One line per message on stdout. Fatal only reports; it does not throw or exit.
	public static class Log
	{
		public static void Info( string text )
		{
			Console.WriteLine( "Info: " + text );
		}

		public static void Warning( string text )
		{
			Console.WriteLine( "Warning: " + text );
		}

		public static void Error( string text )
		{
			Console.WriteLine( "Error: " + text );
		}

		public static void Fatal( string text )
		{
			Console.WriteLine( "Fatal: " + text );
		}
	}

	public static class EngineDebugSettings
	{
		static bool drawGui = true;

		public static bool DrawGui
		{
			get { return drawGui; }
			set { drawGui = value; }
		}
	}

	public static class EngineVersionInformation
	{
		public static string Version
		{
			get { return "Headless stand-in 1.0"; }
		}

		public static string Copyright
		{
			get { return "Engine stand-in"; }
		}

		public static string WWW
		{
			get { return "-"; }
		}
	}

	public static class DisplaySettings
	{
		static readonly Vec2i[] videoModes = new Vec2i[]
		{
			new Vec2i( 800, 600 ),
			new Vec2i( 1024, 768 ),
			new Vec2i( 1280, 720 ),
			new Vec2i( 1280, 1024 ),
			new Vec2i( 1920, 1080 ),
		};

		public static IEnumerable<Vec2i> VideoModes
		{
			get { return videoModes; }
		}
	}

	// Marks control properties that layouts (.gui) may set.
	[AttributeUsage( AttributeTargets.Property | AttributeTargets.Field )]
	public sealed class SerializeAttribute : Attribute
	{
	}

	// Marks static properties/fields persisted in the engine configuration (group path + name).
	[AttributeUsage( AttributeTargets.Property | AttributeTargets.Field )]
	public sealed class ConfigAttribute : Attribute
	{
		readonly string groupPath;
		readonly string name;

		public ConfigAttribute( string groupPath, string name )
		{
			this.groupPath = groupPath;
			this.name = name;
		}

		public string GroupPath
		{
			get { return groupPath; }
		}

		public string Name
		{
			get { return name; }
		}
	}

	// The language file Languages\Language.txt (a block per group, "key = text"), read when first used; a
	// text that it does not list translates to itself.
	public sealed class LanguageManager
	{
		static readonly LanguageManager instance = new LanguageManager();
		Engine.Utils.TextBlock texts;

		public static LanguageManager Instance
		{
			get { return instance; }
		}

		public string Translate( string group, string text )
		{
			if( texts == null )
				texts = Engine.Utils.TextBlockUtils.LoadFromVirtualFile( @"Languages\Language.txt" ) ?? new Engine.Utils.TextBlock();
			Engine.Utils.TextBlock block = texts.FindChild( group );
			return block != null ? block.GetAttribute( text, text ) : text;
		}
	}
}
