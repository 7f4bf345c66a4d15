/*
 * Shows a picture control that loads its texture by name, sizes itself to that texture and fades
 * its alpha each tick. It starts fully transparent at attach and fades in while m_status is
 * WindowFadeOn. It detaches itself once faded off or when set to WindowHidden.
 */
using System;

using Engine;
using Engine.UISystem;
using Engine.Renderer;
using Engine.MathEx;

namespace Game
{
	/// <summary>
	/// Represents picture in a window or dialog, has fade on/of capabilities
	/// </summary>
	public class PicItem : Control
	{
		public ScaleValue	m_pos;
		protected string	command;
		private Vec2 picSize;

		public string Command
		{
			get { return command; }
			set { command = value; }
		}

		public Vec2 PicSize
		{
			get{ return picSize; }
			set { picSize = value; }
		}

		#region Items movement parameteres

		/// <summary>
		/// Accumulated tick time; while it is negative the picture stays hidden and its fade does
		/// not advance.
		/// </summary>
		private float localTime = 0.0f;

		public WindowStatus m_status = WindowStatus.WindowFadeOn;

		#endregion 

		/// <summary>
		/// Constructor for the PicItem
		/// </summary>
		/// <param name="a_pos"></param>
		/// <param name="a_texture"></param>
		public PicItem( Vec2 a_pos, string a_texture )
		{
			m_pos.Type = ScaleType.Texture;
			m_pos.Value = a_pos;
			Text = a_texture;
			Name = a_texture;
		}

		public PicItem( Vec2 a_pos, string a_name, string a_texture )
		{
			m_pos.Type = ScaleType.Texture;
			m_pos.Value = a_pos;
			Text = a_texture;
			Name = a_name;
		}

		/// <summary>
		/// Must be called before any rendering
		/// </summary>
		protected override void OnAttach()
		{
			base.OnAttach();

			// Loads from the Pics folder using the trimmed Text, which both constructors set to
			// the texture name.
			BackTexture = TextureManager.Instance.Load( "Gui\\MyGUI\\Pics\\" + Text.Trim(), Texture.Type.Type2D );

			ScaleValue size = Size;
			size.Type = ScaleType.Texture;

			// If no texture is loaded, Size keeps its previous value and picSize is not updated.
			if( BackTexture != null )
			{
				Vec2 sourceSize = new Vec2( BackTexture.SourceSize.X, BackTexture.SourceSize.Y );

				size.Value = sourceSize; 
				picSize = sourceSize;

				Size = size; 
			}

			Position = m_pos;

			ColorValue color = ColorMultiplier;
			color.Alpha = 0.0f;
			ColorMultiplier = color;
		}

		/// <summary>
		/// Fades the picture according to its status
		/// </summary>
		/// <param name="delta"></param>
		protected override void OnTick(float delta)
		{
			localTime += delta;


			if(localTime < 0.0f )
			{
				Visible = false;
				return;
			}

			if( m_status == WindowStatus.WindowFadeOn )
			{
				Visible = true;

				ColorValue color = ColorMultiplier;
				// Alpha rises by one per second, so a full fade-in takes about one second before
				// the status switches to WindowShown.
				color.Alpha += 1.0f * delta;

				if( color.Alpha > 1.0f )
				{
					color.Alpha = 1.0f;
					m_status = WindowStatus.WindowShown;
				}

				ColorMultiplier = color;
			}
			else
			if( m_status == WindowStatus.WindowFadeOff )
			{
				Visible = true;

				ColorValue color = ColorMultiplier;
				// Fading off runs twice as fast, about half a second from full alpha, and then
				// detaches without writing the clamped color back.
				color.Alpha -= 2.0f * delta;

				if( color.Alpha < 0.0f )
				{
					color.Alpha = 0.0f;
					SetShouldDetach();
					return;
				}

				ColorMultiplier = color;
			}
			else
			if( m_status == WindowStatus.WindowHidden )
			{
				Visible = false;
				SetShouldDetach();
			}
		}

	}
}
