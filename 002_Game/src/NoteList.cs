/*
 * Stacks the map's screen notes from top to bottom and animates each one through a life cycle
 * driven by its status. OnTick advances each note's height or alpha in OnTickNote. OnRenderUI
 * first lets ProcessNote lay out new or updated notes, then draws those whose status shows text.
 * Each note moves the pen down by its current height, so the notes below slide as one grows or
 * shrinks. Layout results live on the note itself: its lines, parallel strikeout ranges and full
 * size.
 */
using System;
using System.Collections.Generic;
using Engine;
using Engine.EntitySystem;
using Engine.UISystem;
using Engine.MathEx;
using Engine.Renderer;
using GameEntities;

namespace Game
{
	public class NoteList : Control
	{

		protected override void OnRenderUI( GuiRenderer renderer )
		{
			base.OnRenderUI( renderer );

			// Notes belong to GameMap, so nothing renders without a map.
			if( GameMap.Instance != null )
				RenderNotes( renderer );
		}
		protected void RenderNotes( GuiRenderer renderer )
		{
			Vec2 pos = GetScreenPosition();

			foreach( GameMap.ScreenNote note in GameMap.Instance.notesList.Values )
			{
				ProcessNote( renderer, note );

				// Show and HideAlpha notes are not drawn but still take their current height,
				// leaving an empty band that opens or closes.
				if( note.status == GameMap.NoteStatus.ShowAlpha || note.status == GameMap.NoteStatus.ShowFull || note.status == GameMap.NoteStatus.Hide || note.status == GameMap.NoteStatus.Update )
					RenderNote( renderer, note, pos );

				pos.Y += note.currentSize.Y;
			}
		}

		protected void ProcessNote( GuiRenderer renderer, GameMap.ScreenNote a_note )
		{
			// Create starts a note at zero height so OnTickNote can grow it; Update skips the
			// animation and shows the note at full size at once.
			if( a_note.status == GameMap.NoteStatus.Create )
			{
				RecalcNote( renderer, a_note );
				a_note.status = GameMap.NoteStatus.Show;
				a_note.currentSize.X = a_note.Size.X;
				a_note.currentSize.Y = 0;
			}
			else if( a_note.status == GameMap.NoteStatus.Update )
			{
				RecalcNote( renderer, a_note );
				a_note.color.Alpha = 1;
				a_note.currentSize = a_note.Size;
				a_note.status = GameMap.NoteStatus.ShowFull;
			}
		}

		protected void OnTickNote( GameMap.ScreenNote a_note )
		{
			if( a_note.status == GameMap.NoteStatus.Create )
			{
			}
			else if( a_note.status == GameMap.NoteStatus.Show )
			{
				// Height grows by 0.1 per unit of tick delta, so a note 0.05 high opens in 0.5
				// units; it is then clamped and the fade-in starts.
				a_note.currentSize.Y += 0.1f * Entity.TickDelta;
				if( a_note.currentSize.Y >= a_note.Size.Y )
				{
					a_note.currentSize = a_note.Size;
					a_note.status = GameMap.NoteStatus.ShowAlpha;
				}
			}
			else if( a_note.status == GameMap.NoteStatus.ShowAlpha )
			{
				// Alpha rises by 0.5 per unit of tick delta, so a fade from 0 takes 2 units.
				a_note.color.Alpha += 0.5f * Entity.TickDelta;
				if( a_note.color.Alpha >= 1 )
				{
					a_note.color.Alpha = 1;
					a_note.status = GameMap.NoteStatus.ShowFull;
				}
			}
			else if( a_note.status == GameMap.NoteStatus.ShowFull )
			{
			}
			else if( a_note.status == GameMap.NoteStatus.Update )
			{
			}
			else if( a_note.status == GameMap.NoteStatus.Hide )
			{
				a_note.color.Alpha -= 0.5f * Entity.TickDelta;
				if( a_note.color.Alpha <= 0 )
				{
					a_note.color.Alpha = 0;
					a_note.status = GameMap.NoteStatus.HideAlpha;
				}
			}
			else if( a_note.status == GameMap.NoteStatus.HideAlpha )
			{
				a_note.currentSize.Y -= 0.1f * Entity.TickDelta;
				if( a_note.currentSize.Y <= 0 )
				{
					a_note.currentSize.Y = 0;
					a_note.status = GameMap.NoteStatus.Remove;
					// Removal is queued through HOFunctorMgr rather than done here, because
					// OnTickNote runs inside OnTick's loop over notesList.Values.
					HOFunctorMgr.Instance.AddFunctor( 0, new Func( delegate( object arg )
					{
						GameMap map = GameMap.Instance;
						map.notesList.Remove( a_note.key );
						return 0;
					} ), null );
				}
			}
		}

		protected void RecalcNote( GuiRenderer renderer, GameMap.ScreenNote a_note )
		{
			Vec2 size = GetScreenSize();

			float intervalSize = 0;

			// The note carries its own font name and height; the renderer's default font is used
			// when none loads.
			Font fnt = FontManager.Instance.LoadFont( a_note.font, a_note.fontHeight );
			if( fnt == null )
				fnt = renderer.DefaultFont;

			string text = a_note.text;

			a_note.lines.Clear();
			a_note.strikeouts.Clear();
			List<string> strings = new List<string>();

			float fullHeight = 0;
			int strCount = 0;
			string curWord = "";
			float curWordWidth = 0;
			string curString = "";
			float curStringWidth = 0;
			// The wrap rules match ExtraTextBox, except that each stored line also gets a
			// strikeout range from 0 to its measured width, keeping strikeouts parallel to lines.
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
				else
				{
					if( c == '\n' )
					{
						curString += " " + curWord;
						curStringWidth += curWordWidth;

						strCount++;

						strings.Add( curString.Trim() );
						a_note.strikeouts.Add( new Range( 0, curStringWidth ) );

						fullHeight += fnt.Height + intervalSize;
						if( fullHeight >= size.Y )
							break;
						curString = "";
						curStringWidth = 0;
						curWord = "";
						curWordWidth = 0;
					}

					// An underscore marks the note as struck through, adds a full-width line and
					// stops reading further characters.
					if( c == '_' ) //line
					{
						curString = " ";
						strings.Add( curString.Trim() );
						a_note.strikeouts.Add( new Range( 0, size.X ) );
						a_note.strikeout = true;
						break;
					}

					if( curStringWidth + curWordWidth + fnt.GetCharacterWidth( renderer, c ) >= size.X )
					{
						if( curString == "" )
						{
							curString = curWord;
							curStringWidth = curWordWidth;
							curWord = "";
							curWordWidth = 0;
						}

						strCount++;

						strings.Add( curString.Trim() );
						a_note.strikeouts.Add( new Range( 0, curStringWidth ) );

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
				if( fullHeight < size.Y )
				{
					curStringWidth += curWordWidth;

					strings.Add( last );
					a_note.strikeouts.Add( new Range( 0, curStringWidth ) );
				}
				strCount++;
			}

			a_note.lines = strings;
			a_note.linesCount = a_note.lines.Count;
			a_note.Size.X = size.X;
			// The full height is one font height per line; OnTickNote grows currentSize toward
			// this size.
			a_note.Size.Y = a_note.linesCount * ( fnt.Height + intervalSize );
		}

		/// <summary>
		/// Draws each line at font-height spacing; with strikeout set, a line runs half a font
		/// height down across that line's recorded width.
		/// </summary>
		protected void RenderNote( GuiRenderer renderer, GameMap.ScreenNote note, Vec2 screenPos )
		{
			float intervalSize = 0;

			Font font = FontManager.Instance.LoadFont( note.font, note.fontHeight );
			if( font == null )
				font = renderer.DefaultFont;

			for( int i = 0; i < note.lines.Count; i++ )
			{
				string str = note.lines[ i ];
				renderer.AddText( font, str, screenPos, HorizontalAlign.Left, VerticalAlign.Top, note.color );
				if( note.strikeout == true )
				{
					Range range = note.strikeouts[ i ];
					Vec2 start = screenPos;
					start.Y += font.Height / 2;
					Vec2 end = start;
					end.X += range.Maximum;
					renderer.AddLine( start, end, note.color );
				}
				screenPos.Y += font.Height + intervalSize;
			}
		}

		protected override void OnTick( float delta )
		{
			base.OnTick( delta );

			if( GameMap.Instance != null )
			{
				foreach( GameMap.ScreenNote note in GameMap.Instance.notesList.Values )
				{
					OnTickNote( note );
				}
			}
		}
	}
}
