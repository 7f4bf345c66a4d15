/*
 * Draws word-wrapped text with justified lines and horizontal rules. On the first render,
 * RecalcStrings translates Text if asked, breaks it into entries by measured character widths and
 * caches them in strings. OnRenderUI then draws each entry by its align code: 0 is left-aligned, 1
 * is stretched to the box width, and 2 is a rule made by an underscore. Nothing in this class
 * clears the cache, so the layout is built once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Engine;
using Engine.UISystem;
using Engine.MathEx;
using Engine.Renderer;

namespace Game
{
	public class ExtraTextBox : Control
	{
		/// <summary>
		/// One laid-out entry: its text, its measured width, the width left over to the box edge
		/// (used when stretching) and its align code.
		/// </summary>
		public class MyString
		{
			public string str;
			public float strLength = 0;
			public float strBalance = 0;
			public int align = 0;
		}

		Font font;

		[Serialize]
		[Category( "Text Box" )]
		public Font Font
		{
			get { return font; }
			set { font = value; }
		}

		bool supportLocalization = true;
		[Serialize]
		[Category( "Text Box" )]
		[DefaultValue( true )]
		public bool SupportLocalization
		{
			get { return supportLocalization; }
			set { supportLocalization = value; }
		}

		List<MyString> strings = new List<MyString>();

		protected override void OnAttach()
		{
			base.OnAttach();
		}

		protected override void OnRenderUI( GuiRenderer renderer )
		{
			base.OnRenderUI( renderer );

			// Font may be unset, so drawing falls back to the renderer's default font, as layout does.
			Font font = this.font;
			if( font == null )
				font = renderer.DefaultFont;

			Vec2 vPos = GetScreenPosition();

			if( strings.Count == 0 )
				RecalcStrings( renderer );

			foreach( MyString myStr in strings )
			{
				if( myStr.align == 0 )
					renderer.AddText( font, myStr.str, vPos, HorizontalAlign.Left, VerticalAlign.Top, ColorMultiplier );
				else if( myStr.align == 1 ) // Strtch
				{
					String[] strContent = myStr.str.Split( ' ' );

					if( strContent.Length == 1 )
						renderer.AddText( font, myStr.str, vPos, HorizontalAlign.Left, VerticalAlign.Top, ColorMultiplier );

					if( strContent.Length > 1 ) //As line must be greater then 2 word
					{
						Vec2 vStrPos = vPos;
						// Leftover width is shared among the gaps: three words with strBalance 30
						// give gapCount 2 and add 15 after each word.
						float gapCount = strContent.Length - 1;
						foreach( String str in strContent )
						{
							renderer.AddText( font, str, vStrPos, HorizontalAlign.Left, VerticalAlign.Top, ColorMultiplier );
							vStrPos.X += font.GetTextLength( renderer, str ) + font.GetCharacterWidth( renderer, ' ' );
							vStrPos.X += 1.0f / gapCount * myStr.strBalance;
						}
					}
				}
				else if( myStr.align == 2 ) //line
				{
					Vec2 vStartPos = vPos;
					// The rule sits a quarter font height below the pen. The pen then moves up
					// half a height instead of down a full one, matching the half height
					// RecalcStrings subtracts for each rule.
					vStartPos.Y += font.Height / 4.0f;
					Vec2 vEndPos = vStartPos;
					vEndPos.X += myStr.strLength;
					renderer.AddLine( vStartPos, vEndPos, ColorMultiplier );
					vPos.Y -= font.Height * 0.5f;
					continue;
				}
				vPos.Y += font.Height;
			}
		}

		protected void RecalcStrings( GuiRenderer renderer )
		{
			Vec2 size = GetScreenSize();

			float intervalSize = 0;

			Font fnt = font;
			if( fnt == null )
				fnt = renderer.DefaultFont;

			string text;
			if( SupportLocalization )
				text = LanguageManager.Instance.Translate( "UISystem", Text );
			else
				text = Text;

			strings.Clear();

			float fullHeight = 0;
			int strCount = 0;
			string curWord = "";
			float curWordWidth = 0;
			string curString = "";
			float curStringWidth = 0;
			// Characters build curWord; a space commits it to curString, and a character that
			// would push the line to the box width ends the line.
			foreach( char c in text.ToCharArray() )
			{
				if( c == ' ' )
				{
					if( curWord != "" )
					{
						curString += " " + curWord;
						curStringWidth += fnt.GetCharacterWidth( renderer, ' ' ) + curWordWidth;
						curWord = "";
						curWordWidth = 0;
					}
					else
					{
						curString += " ";
						curStringWidth += fnt.GetCharacterWidth( renderer, ' ' );
					}
				}
				else if( c == '\n' )
				{
					// Lines ended by a newline keep align 0, so the last line of a paragraph stays
					// left-aligned while wrapped lines are stretched.
					curString += " " + curWord;
					curStringWidth += curWordWidth;

					strCount++;

					MyString mystr = new MyString();
					curString = curString.Replace( "\n", "" );
					mystr.str = curString.Trim();
					mystr.strLength = curStringWidth;
					strings.Add( mystr );
					fullHeight += fnt.Height + intervalSize;
					// Layout stops once the lines fill the box height; the rest of the text is
					// dropped.
					if( fullHeight >= size.Y )
						break;
					curString = "";
					curStringWidth = 0;
					curWord = "";
					curWordWidth = 0;
				}
				else if( c == '_' ) //line
				{
					// An underscore replaces the pending line text (but not the current word) and
					// adds a full-width rule that takes half a line of height.
					curString = " ";
					curStringWidth = 0;
					MyString mystr = new MyString();
					curString = curString.Replace( "\n", "" );
					mystr.str = curString.Trim();
					mystr.strLength = size.X;
					mystr.strBalance = 0;
					mystr.align = 2;
					strings.Add( mystr );
					fullHeight -= fnt.Height * 0.5f;
				}
				else
				{
					if( curStringWidth + curWordWidth + fnt.GetCharacterWidth( renderer, c ) >= size.X )
					{
						// A word wider than the box becomes a line on its own and is split at the
						// character that overflows.
						if( curString == "" )
						{
							curString = curWord;
							curStringWidth = curWordWidth;
							curWord = "";
							curWordWidth = 0;
						}

						strCount++;

						MyString mystr = new MyString();
						curString = curString.Replace( "\n", "" );
						mystr.str = curString.Trim();
						mystr.strLength = curStringWidth;
						// strBalance is the slack that stretch mode spreads: a box width of 200
						// and a line width of 170 leave 30.
						mystr.strBalance = size.X - curStringWidth;
						mystr.align = 1;
						strings.Add( mystr );
						fullHeight += fnt.Height + intervalSize;
						if( fullHeight >= size.Y )
							break;
						curString = "";
						curStringWidth = 0;
					}

					curWord += c;
					curWordWidth += fnt.GetCharacterWidth( renderer, c );
				}
			}

			string last = curString + " " + curWord;
			last = last.Trim();
			if( last != "" )
			{
				// The trailing text becomes a left-aligned entry only while height remains.
				if( fullHeight < size.Y )
				{
					curStringWidth += curWordWidth;
					MyString mystr = new MyString();
					last = last.Replace( "\n", "" );
					mystr.str = last;
					mystr.strLength = curStringWidth;
					strings.Add( mystr );
				}
				strCount++;
			}
		}
	}
}
