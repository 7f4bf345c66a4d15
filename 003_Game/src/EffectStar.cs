/*
 * Runs a short-lived star sprite for UI effects. OnAttach loads one of six star textures and sizes
 * the control to that texture in pixels. It then places the star either at a relative point,
 * centred by alignment, or at a caller-given ScaleValue. OnTick runs one of two animations chosen
 * by m_effectType: type 0 waits out a random negative delay, then fades and zooms over half a
 * second, while type 1 moves along Y and fades with its position. Both animations end with
 * SetShouldDetach, so the star removes itself.
 */
namespace Game
{
    using Engine;
    using Engine.EntitySystem;
    using Engine.MathEx;
    using Engine.UISystem;
    using System;

    public class EffectStar : Control
    {
        /// <summary>
        /// Starts negative so the star waits before it appears. For example, a random value of 0.5
        /// gives -1.5, so with effect type 0 the star stays hidden for 1.5 seconds of ticks.
        /// </summary>
        public float localTime = (World.Instance.Random.NextFloat() * 2f) - 2.5f;
        /// <summary>
        /// Chooses the OnTick animation: 0 for the timed twinkle and 1 for the moving fade. Any
        /// other value leaves the star hidden and idle.
        /// </summary>
        public int m_effectType = 0;
        private ColorValue m_color;
        private Vec2 m_pos;
        private Control.ScaleValue m_scalePos;
        private int m_type = 0;

        public EffectStar(Vec2 a_pos, int a_type, ColorValue a_color)
        {
            this.m_pos = a_pos;
            this.m_color = a_color;
            this.m_type = a_type;
        }

        public EffectStar(Control.ScaleValue a_pos, int a_type, ColorValue a_color)
        {
            // NaN in X tells OnAttach to use m_scalePos instead of m_pos.
            this.m_pos = new Vec2(float.NaN, float.NaN);
            this.m_scalePos = a_pos;
            this.m_color = a_color;
            this.m_type = a_type;
        }

        protected override void OnAttach()
        {
            base.OnAttach();
            // Stays hidden until OnTick reaches the visible phase.
            base.Visible = false;
            // Types 0 to 5 each load their own texture. The size step below reads
            // BackTexture.SourceSize, so a texture must be set by then.
            switch (this.m_type)
            {
                case 0:
                    base.BackTexture = Engine.Renderer.TextureManager.Instance.Load(@"Gui\MyGUI\Effects\star0.dds", Engine.Renderer.Texture.Type.Type2D, 0);
                    break;

                case 1:
                    base.BackTexture = Engine.Renderer.TextureManager.Instance.Load(@"Gui\MyGUI\Effects\star1.dds", Engine.Renderer.Texture.Type.Type2D, 0);
                    break;

                case 2:
                    base.BackTexture = Engine.Renderer.TextureManager.Instance.Load(@"Gui\MyGUI\Effects\star2.dds", Engine.Renderer.Texture.Type.Type2D, 0);
                    break;

                case 3:
                    base.BackTexture = Engine.Renderer.TextureManager.Instance.Load(@"Gui\MyGUI\Effects\star3.dds", Engine.Renderer.Texture.Type.Type2D, 0);
                    break;

                case 4:
                    base.BackTexture = Engine.Renderer.TextureManager.Instance.Load(@"Gui\MyGUI\Effects\star4.dds", Engine.Renderer.Texture.Type.Type2D, 0);
                    break;

                case 5:
                    base.BackTexture = Engine.Renderer.TextureManager.Instance.Load(@"Gui\MyGUI\Effects\star5.dds", Engine.Renderer.Texture.Type.Type2D, 0);
                    break;
            }
            base.ColorMultiplier = this.m_color;
            Control.ScaleValue size = base.Size;
            size.Type = Control.ScaleType.Pixels;
            size.Value = new Vec2(base.BackTexture.SourceSize.X, base.BackTexture.SourceSize.Y);
            base.Size = size;
            if (float.IsNaN(this.m_pos.X))
            {
                base.Position = this.m_scalePos;
                // When position and size are both in pixels, the point moves back by half the size
                // and becomes the star's centre: a 32 by 32 texture at (100, 100) gets its
                // top-left at (84, 84).
                if (base.Position.Type == base.Size.Type)
                {
                    Vec2 topLeft = base.Position.Value;
                    topLeft -= base.Size.Value * 0.5f;
                    Control.ScaleValue position = base.Position;
                    position.Value = topLeft;
                    base.Position = position;
                }
            }
            else
            {
                // A plain Vec2 is read as a relative position, and centre alignment centres the
                // star on that point.
                Control.ScaleValue position = base.Position;

                position.Type = Control.ScaleType.Relative;
                position.Value = this.m_pos;
                base.Position = position;
                base.VerticalAlign = Engine.Renderer.VerticalAlign.VA_Center;
                base.HorizontalAlign = Engine.Renderer.HorizontalAlign.HA_Center;
            }
        }

        protected override void OnTick(float delta)
        {
            this.localTime += delta;
            if (this.m_effectType == 0)
            {
                float f;
                // Effect 0 timeline: hidden while localTime is negative, drawn from 0 to 0.5,
                // detached after that.
                if (this.localTime < 0f)
                {
                    base.Visible = false;
                    return;
                }
                if (this.localTime < 0.5f)
                {
                    ColorValue colorMultiplier;
                    base.Visible = true;
                    // Alpha rises from 0 to 1 over the first 0.25 seconds and falls back over the
                    // next 0.25. At 0.1 it is 0.4; at 0.4 it is 1 - 0.6 = 0.4.
                    if (this.localTime < 0.25f)
                    {
                        colorMultiplier = base.ColorMultiplier;
                        colorMultiplier.Alpha = this.localTime * 4f;
                        base.ColorMultiplier = colorMultiplier;
                    }
                    else
                    {
                        colorMultiplier = base.ColorMultiplier;
                        colorMultiplier.Alpha = 1f - ((this.localTime - 0.25f) * 4f);
                        base.ColorMultiplier = colorMultiplier;
                    }
                    // f runs from 0 to 1 across the visible phase. The texture rectangle spans 1 -
                    // 1/f to 1/f, so at f = 0.5 it covers -1 to 2, and it narrows to the full 0 to
                    // 1 image as f reaches 1.
                    f = this.localTime * 2f;
                    Rect backTextureCoord = base.BackTextureCoord;
                    backTextureCoord.Bottom = 1f / f;
                    backTextureCoord.Top = 1f - (1f / f);
                    backTextureCoord.Left = 1f - (1f / f);
                    backTextureCoord.Right = 1f / f;
                    base.BackTextureCoord = backTextureCoord;
                    return;
                }
                base.SetShouldDetach();
                return;
            }
            if (this.m_effectType == 1)
            {
                ColorValue hiddenColor;
                ColorValue fadeColor;
                // Effect 1 treats the position as relative, adds delta to Y on each tick and shows
                // the full texture. Its fade is driven by Y, not by localTime.
                Control.ScaleValue position = base.Position;

                position.Type = Control.ScaleType.Relative;
                this.m_pos = position.Value;
                this.m_pos.Y += delta;
                position.Value = this.m_pos;
                base.Position = position;
                base.BackTextureCoord = new Rect(0f, 0f, 1f, 1f);
                // shiftedY maps Y from -0.5..0.5 onto 0..1, so alpha peaks at 1 when Y is 0. Y =
                // -0.25 and Y = 0.25 both give alpha 0.5, and once Y reaches 0.5 the star
                // detaches.
                float shiftedY = this.m_pos.Y + 0.5f;
                if (shiftedY < 0f)
                {
                    base.Visible = false;
                    hiddenColor = base.ColorMultiplier;

                    hiddenColor.Alpha = 0f;
                    base.ColorMultiplier = hiddenColor;
                    return;
                }
                if (shiftedY < 0.5f)
                {
                    base.Visible = true;
                    fadeColor = base.ColorMultiplier;

                    fadeColor.Alpha = shiftedY * 2f;
                    base.ColorMultiplier = fadeColor;
                    return;
                }
                if (shiftedY < 1f)
                {
                    fadeColor = base.ColorMultiplier;

                    fadeColor.Alpha = 1f - ((shiftedY - 0.5f) * 2f);
                    base.ColorMultiplier = fadeColor;
                    return;
                }
                base.SetShouldDetach();
                base.Visible = false;
            }
        }
    }
}
