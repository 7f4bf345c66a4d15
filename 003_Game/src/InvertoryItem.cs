/*
 * Shows an inventory icon that appears after a half-second delay, fades and zooms in, and can
 * later fade out and remove itself. The constructor stores a texture-scaled position and the icon
 * file name, which is used as both Text and Name. OnAttach loads that file from the icons folder,
 * sizes the control to the texture's source size and makes it transparent. OnTick then drives
 * m_status; inside this class it only moves from fade-on to shown, so fade-off and hidden must be
 * set on the public field from outside.
 */
using System;
using Engine.MathEx;
using Engine.FileSystem;
using Engine.Renderer;
using Engine.UISystem;


namespace Game
{
    /// <summary>
	/// Defines a GUI window.
	/// </summary>
    public class InvertoryItem : Engine.UISystem.Control
    {
        public Engine.UISystem.Control.ScaleValue m_pos;

        /// <summary>
        /// Starts at minus half a second, so the icon stays hidden until that much tick time has
        /// passed.
        /// </summary>
        float localTime = -0.5f;


        protected string command;
        public string Command
		{
			get { return command; }
			set { command = value; }
		}




        public WindowStatus m_status = WindowStatus.WindowFadeOn;

        public InvertoryItem( Engine.MathEx.Vec2 a_pos, string a_texture)
        {
            
           
            m_pos.Type = Engine.UISystem.Control.ScaleType.Texture;
            m_pos.Value = a_pos;
            Text = a_texture;
            Name = a_texture;
           

        }


		protected override void OnAttach()
        {
			base.OnAttach();

            BackTexture = TextureManager.Instance.Load(@"Gui\MyGUI\Icons\" + Text, Engine.Renderer.Texture.Type.Type2D);
            Engine.UISystem.Control.ScaleValue size = Size;
            size.Type = Engine.UISystem.Control.ScaleType.Texture;
            size.Value = new Vec2(BackTexture.SourceSize.X, BackTexture.SourceSize.Y);
            Size = size;
            Position = m_pos;

            ColorValue c = ColorMultiplier;
            c.Alpha = 0;
            ColorMultiplier = c;
        }

        protected override void OnTick(float delta)
        {
            localTime += delta;

            if(localTime < 0)
            {
                Visible = false;
                return;
            }


            if (m_status == WindowStatus.WindowFadeOn)
            {
                Visible = true;

                ColorValue c = ColorMultiplier;

                // Alpha rises by delta on each tick, so the fade-in takes about one second; the
                // fade-off below subtracts twice as much and takes about half a second.
                c.Alpha += delta;
                if (c.Alpha > 1)
                {
                    c.Alpha = 1;
                    m_status = WindowStatus.WindowShown;
                }

                ColorMultiplier = c;



                float coef = c.Alpha;

                Engine.MathEx.Rect r = BackTextureCoord;

                // The coordinates span 1 - 1/alpha to 1/alpha. At alpha 0.5 that is -1 to 2, three
                // times the usual 0-to-1 range, so the image is shown at a third of its size and
                // grows to full size as alpha reaches 1.
                r.Bottom = 1 / coef;
                r.Top = 1 - 1 / coef;
                r.Left = 1 - 1 / coef;
                r.Right = 1 / coef;

                BackTextureCoord = r;
            }

            if (m_status == WindowStatus.WindowFadeOff)
            {
                Visible = true;

                ColorValue c = ColorMultiplier;

                c.Alpha -= 2 * delta;
                if (c.Alpha < 0)
                {

                    c.Alpha = 0;
                    // Detaches as soon as alpha falls below zero, before the coordinate step would
                    // divide by it.
                    SetShouldDetach();
                    return;
                }

                ColorMultiplier = c;

                float coef = c.Alpha;

                Engine.MathEx.Rect r = BackTextureCoord;

                r.Bottom = 1 / coef;
                r.Top = 1 - 1 / coef;
                r.Left = 1 - 1 / coef;
                r.Right = 1 / coef;

                BackTextureCoord = r;
            }

            if (m_status == WindowStatus.WindowHidden)
            {
                Visible = false;
                SetShouldDetach();
            }

        }
    }
}
