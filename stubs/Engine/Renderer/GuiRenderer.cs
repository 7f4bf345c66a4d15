// Stand-in for the absent engine's Engine.Renderer GUI drawing (headless): the renderer draws nothing but
// keeps the texts drawn in the frame (the `screen` command prints them); fonts have fixed monospace metrics
// so text layout and line wrapping are deterministic.
using System.Collections.Generic;
using Engine.MathEx;

namespace Engine.Renderer
{
	public enum HorizontalAlign
	{
		Left,
		Center,
		Right,
		HA_Center = Center,
	}

	public enum VerticalAlign
	{
		Top,
		Center,
		Bottom,
		VA_Center = Center,
	}

	/// <summary>
	/// A font of a given height (screen units, 0..1 of the screen height). Every character is
	/// half as wide as the font is high.
	/// </summary>
	public class Font
	{
		string name;
		float height;

		public Font( string name, float height )
		{
			this.name = name;
			this.height = height;
		}

		public string Name
		{
			get { return name; }
		}

		public float Height
		{
			get { return height; }
		}

		public float GetCharacterWidth( GuiRenderer renderer, char character )
		{
			return height * 0.5f;
		}

		public float GetTextLength( GuiRenderer renderer, string text )
		{
			if( string.IsNullOrEmpty( text ) )
				return 0;
			return text.Length * height * 0.5f;
		}

		public override string ToString()
		{
			return name + " " + height.ToString( System.Globalization.CultureInfo.InvariantCulture );
		}
	}

	/// <summary>Fonts cached by name and height.</summary>
	public class FontManager
	{
		static FontManager instance = new FontManager();
		Dictionary<string, Font> fonts = new Dictionary<string, Font>();

		public static FontManager Instance
		{
			get { return instance; }
		}

		public Font LoadFont( string name, float height )
		{
			string key = ( name ?? "" ).ToLowerInvariant() + "|" + height.ToString( System.Globalization.CultureInfo.InvariantCulture );
			Font font;
			if( !fonts.TryGetValue( key, out font ) )
			{
				font = new Font( name, height );
				fonts[ key ] = font;
			}
			return font;
		}
	}

	/// <summary>The GUI renderer passed to OnRenderUI. It keeps the texts drawn; other drawing calls are no-ops.</summary>
	public class GuiRenderer
	{
		public struct TriangleVertex
		{
			public Vec2 Position;
			public ColorValue Color;
			public Vec2 TexCoord;

			public TriangleVertex( Vec2 position, ColorValue color, Vec2 texCoord )
			{
				Position = position;
				Color = color;
				TexCoord = texCoord;
			}
		}

		public class CustomShaderModeParameter
		{
			string name;
			Vec4 value;

			public CustomShaderModeParameter( string name, Vec4 value )
			{
				this.name = name;
				this.value = value;
			}

			public string Name
			{
				get { return name; }
			}

			public Vec4 Value
			{
				get { return value; }
			}
		}

		Font defaultFont = FontManager.Instance.LoadFont( "Default", 0.03f );
		List<KeyValuePair<string, Vec2>> texts = new List<KeyValuePair<string, Vec2>>();

		public Font DefaultFont
		{
			get { return defaultFont; }
		}

		/// <summary>The texts drawn in this frame, each with its screen position; the application clears it.</summary>
		internal List<KeyValuePair<string, Vec2>> Texts
		{
			get { return texts; }
		}

		public void AddText( string text, Vec2 position, HorizontalAlign horizontalAlign, VerticalAlign verticalAlign, ColorValue color )
		{
			texts.Add( new KeyValuePair<string, Vec2>( text, position ) );
		}

		public void AddText( Font font, string text, Vec2 position, HorizontalAlign horizontalAlign, VerticalAlign verticalAlign, ColorValue color )
		{
			AddText( text, position, horizontalAlign, verticalAlign, color );
		}

		public void AddLine( Vec2 start, Vec2 end, ColorValue color )
		{
		}

		public void AddTriangles( IList<TriangleVertex> vertices, Texture texture, bool clamp )
		{
		}
	}
}
