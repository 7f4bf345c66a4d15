/*
 * Draws localized text anchored within the control, with an optional six-copy shadow and optional
 * splitting into lines. OnRenderUI picks an anchor from the alignment properties and hands each
 * line to RenderString. RenderString draws the shadow copies and then the text, all tinted by the
 * control's total color multiplier. The alignment passed to AddText matches the anchor, so
 * centered text is centered on the control's midpoint.
 */
using System;
using System.ComponentModel;

using Engine;
using Engine.UISystem;
using Engine.MathEx;
using Engine.Renderer;

namespace Game
{
	public class MenuTextBox : Control
	{
		HorizontalAlign textHorizontalAlign = HorizontalAlign.Center;
		VerticalAlign textVerticalAlign = VerticalAlign.Center;
		ColorValue textColor = new ColorValue( 1, 1, 1 );

		bool shadow;
		ScaleValue shadowOffset;
		ColorValue shadowColor = new ColorValue( 0, 0, 0 );
		bool supportLocalization = true;
		bool wordWrap;
		Font font;

		[Category( "Text Box" ), Serialize()]
		[DefaultValue( HorizontalAlign.Center )]
		public HorizontalAlign TextHorizontalAlign
		{
			get { return textHorizontalAlign; }
			set { textHorizontalAlign = value; }
		}

		[Category( "Text Box" ), Serialize()]
		[DefaultValue( VerticalAlign.Center )]
		public VerticalAlign TextVerticalAlign
		{
			get { return textVerticalAlign; }
			set { textVerticalAlign = value; }
		}

		[Serialize]
		[Category( "Text Box" )]
		public Font Font
		{
			get { return font; }
			set { font = value; }
		}

		[Category( "Text Box" ), Serialize()]
		[DefaultValue( true )]
		public bool SupportLocalization
		{
			get { return supportLocalization; }
			set { supportLocalization = value; }
		}

		[DefaultValue( false )]
		[Serialize()]
		[Category( "Text Shadow" )]
		public bool Shadow
		{
			get { return shadow; }
			set { shadow = value; }
		}

		[Serialize()]
		[Category( "Text Shadow" )]
		public ScaleValue ShadowOffset
		{
			get { return shadowOffset; }
			set { shadowOffset = value; }
		}

		[DefaultValue( typeof( ColorValue ), "0 0 0" ), Serialize()]
		[Category( "Text Shadow" )]
		public ColorValue ShadowColor
		{
			get { return shadowColor; }
			set { shadowColor = value; }
		}

		[RefreshProperties( RefreshProperties.Repaint ), Category( "Word Wrap" ), Serialize()]
		[DefaultValue( false )]
		public bool WordWrap
		{
			get { return wordWrap; }
			set { wordWrap = value; }
		}

		protected override void OnRenderUI( GuiRenderer renderer )
		{
			// A zero screen-scale offset converted to local units gives the starting point for the
			// anchor.
			ScaleValue positionOffset = new ScaleValue( ScaleType.Screen, new Vec2( 0, 0 ) );
			Vec2 localPos = GetLocalOffsetByValue( positionOffset );

			string localizedText;
			if( SupportLocalization )
				localizedText = LanguageManager.Instance.Translate( "UISystem", Text );
			else
				localizedText = Text;

			// The anchor moves 0, 0.5 or 1 in local units, matching the alignment AddText is
			// given.
			switch( TextHorizontalAlign )
			{
			case HorizontalAlign.Left:
				localPos.X += 0;
				break;
			case HorizontalAlign.Center:
				localPos.X += .5f;
				break;
			case HorizontalAlign.Right:
				localPos.X += 1;
				break;
			}

			switch( TextVerticalAlign )
			{
			case VerticalAlign.Top:
				localPos.Y += 0;
				break;
			case VerticalAlign.Center:
				localPos.Y += .5f;
				break;
			case VerticalAlign.Bottom:
				localPos.Y += 1;
				break;
			}

			if( !wordWrap )
			{
				RenderString( renderer, localPos, localizedText );
			}
			else
			{
				Vec2 pos = GetScreenPosition();
				localPos = ScreenToLocal( pos );
				// Font may be unset, so the line height comes from the renderer's default font.
				Font font = this.font;
				if( font == null )
					font = renderer.DefaultFont;
				// Both \n and \r split the text, and empty entries are dropped, so CRLF pairs and
				// blank lines yield no empty lines.
				string[] strings = localizedText.Split( new string[] { "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries );

				// The anchor is rebuilt here because this branch recomputed localPos from the
				// screen position.
				switch( TextHorizontalAlign )
				{
				case HorizontalAlign.Left:
					localPos.X += 0;
					break;
				case HorizontalAlign.Center:
					localPos.X += .5f;
					break;
				case HorizontalAlign.Right:
					localPos.X += 1;
					break;
				}

				switch( TextVerticalAlign )
				{
				case VerticalAlign.Top:
					localPos.Y += 0;
					break;
				case VerticalAlign.Center:
					localPos.Y += .5f;
					break;
				case VerticalAlign.Bottom:
					localPos.Y += 1;
					break;
				}

				pos = LocalToScreen( localPos );
				// The whole block shifts up so it is centered or bottom-aligned on the anchor:
				// three centered lines of height 0.03 move up 0.03.
				switch( TextVerticalAlign )
				{
				case VerticalAlign.Center:
					pos.Y -= font.Height * ( strings.Length - 1 ) * .5f;
					break;
				case VerticalAlign.Bottom:
					pos.Y -= font.Height * ( strings.Length - 1 );
					break;
				}

				foreach( string str in strings )
				{
					// Each line goes back to local units because RenderString takes a local
					// position.
					localPos = ScreenToLocal( pos );
					RenderString( renderer, localPos, str );
					pos.Y += font.Height;
				}
			}
		}

		/// <summary>
		/// Draws one string at a local position: shadow copies when Shadow is set, then the text in
		/// textColor.
		/// </summary>
		void RenderString( GuiRenderer renderer, Vec2 localPos, string localizedText )
		{
			ColorValue color;

			//render shadow
			if( shadow )
			{
				// The color is clamped to 0..1 because the multiplier product can leave that
				// range.
				color = shadowColor * GetTotalColorMultiplier();
				color.Clamp( new ColorValue( 0, 0, 0, 0 ), new ColorValue( 1, 1, 1, 1 ) );

				// The shadowOffset field is changed for each copy, so its value is saved here and
				// restored at the end.
				ScaleValue backup = ShadowOffset;

				renderer.AddText( font, localizedText, LocalToScreen( localPos + GetLocalOffsetByValue( ShadowOffset ) ), TextHorizontalAlign, TextVerticalAlign, color );

				// Starting from offset (x, y), the copies land at (x, y), (-x, y), (-x, -y), (x,
				// -y), (0, -y) and (0, y).
				Vec2 offset = ShadowOffset.Value;
				offset.X *= -1;
				shadowOffset.Value = offset;
				renderer.AddText( font, localizedText, LocalToScreen( localPos + GetLocalOffsetByValue( ShadowOffset ) ), TextHorizontalAlign, TextVerticalAlign, color );

				offset.Y *= -1;
				shadowOffset.Value = offset;
				renderer.AddText( font, localizedText, LocalToScreen( localPos + GetLocalOffsetByValue( ShadowOffset ) ), TextHorizontalAlign, TextVerticalAlign, color );

				offset.X *= -1;
				shadowOffset.Value = offset;
				renderer.AddText( font, localizedText, LocalToScreen( localPos + GetLocalOffsetByValue( ShadowOffset ) ), TextHorizontalAlign, TextVerticalAlign, color );

				offset.X = 0;
				shadowOffset.Value = offset;
				renderer.AddText( font, localizedText, LocalToScreen( localPos + GetLocalOffsetByValue( ShadowOffset ) ), TextHorizontalAlign, TextVerticalAlign, color );

				offset.Y *= -1;
				shadowOffset.Value = offset;
				renderer.AddText( font, localizedText, LocalToScreen( localPos + GetLocalOffsetByValue( ShadowOffset ) ), TextHorizontalAlign, TextVerticalAlign, color );

				ShadowOffset = backup;
			}

			// The text is added after the shadow copies so it sits on top of them.
			color = textColor * GetTotalColorMultiplier();
			color.Clamp( new ColorValue( 0, 0, 0, 0 ), new ColorValue( 1, 1, 1, 1 ) );

			//render text
			renderer.AddText( font, localizedText, LocalToScreen( localPos ), TextHorizontalAlign, TextVerticalAlign, color );
		}
	}
}
