/*
 * Runs a find-the-object puzzle on the KremPuzzle.gui layout. The base class loads and fades the
 * window, and the puzzle completes when the mouse is released over the control found as
 * HiddenKrem. That control is made visible in Shown, which the base class calls when the fade-in
 * ends, and hidden again on a close click or detach. Around each render of its children, the
 * Shelves pane is switched into a custom shader mode fed with a time phase and the cursor
 * position, then switched back.
 */
using System.Collections.Generic;
using Engine;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.SoundSystem;
using Engine.UISystem;
using Engine.Renderer;

namespace Game
{
    public class KremWindow : PuzzleTemplate
    {
        public KremWindow()
        {
            resourceName = @"Gui\MyGUI\KremPuzzle.gui";
        }

        protected override void OnAttach()
        {
            base.OnAttach();

            // Looked up after base.OnAttach, because window only exists once the base class has
            // created it; it stays null if absent, and every later use is guarded.
            _kremBottle = Utilites.FindCtrl(window, @"HiddenKrem");
            if (_kremBottle != null)
            {
                _kremBottle.MouseUp += OnMouseUpHiddenKrem;
            }

            _shelvesPane = window.Controls["Shelves"];
        }

        protected override void OnDetach()
        {
            if (_kremBottle != null)
            {
                _kremBottle.Visible = false;
            }
            base.OnDetach();
        }

        protected override void ClickClose(object sender)
        {
            if (_kremBottle != null)
            {
                _kremBottle.Visible = false;
            }

            base.ClickClose(sender);
        }

        protected override void Shown()
        {
            if (_kremBottle != null)
            {
                _kremBottle.Visible = true;
            }

            base.Shown();
        }

        protected override void OnTick(float delta)
        {
            base.OnTick(delta);
        }

        /// <summary>
        /// Completes the puzzle unconditionally and always returns true.
        /// </summary>
        protected bool TestForComplite()
        {
            PuzzleComplete();
            return true;
        }

        protected void OnMouseUpHiddenKrem(Control sender, EMouseButtons button)
        {
            // Counts only when the cursor is still inside the control's screen rectangle at
            // release.
            if (sender.GetScreenRectangle().IsContainsPoint(EngineApp.Instance.MousePosition))
            {
                TestForComplite();
            }
        }

        protected override void OnMouseMove()
        {
            base.OnMouseMove();
        }

        protected override void OnBeforeRenderUIWithChildren(GuiRenderer renderer)
        {
            if (_shelvesPane != null)
            {
                List<GuiRenderer.CustomShaderModeParameter> parameters = new List<GuiRenderer.CustomShaderModeParameter>();

                // Phase climbs from 0 toward 1 over every 60 units of EngineApp.Instance.Time and
                // then wraps; for example, a time of 90 gives 1.5 % 1 = 0.5.
                float phase = EngineApp.Instance.Time / 60.0f % 1f;
                Vec2 mousePosition = EngineApp.Instance.MousePosition;

                parameters.Add(new GuiRenderer.CustomShaderModeParameter("parameter", new Vec4(phase, mousePosition.X, mousePosition.Y, 0f)));
                // Enabled here and disabled in OnAfterRenderUIWithChildren, so the shader mode is
                // set only around this window's own render pass with its children.
                _shelvesPane.EnableCustomShaderMode(true, @"Materials\Common\KremGuiRendering.cg_hlsl", null, parameters);
            }

            base.OnBeforeRenderUIWithChildren(renderer);
        }

        protected override void OnRenderUI(GuiRenderer renderer)
        {
            base.OnRenderUI(renderer);
        }

        protected override void OnAfterRenderUIWithChildren(GuiRenderer renderer)
        {
            base.OnAfterRenderUIWithChildren(renderer);
            
            if (_shelvesPane != null)
            {
                _shelvesPane.DisableCustomShaderMode();
            }
        }

        private Control _shelvesPane = null;
        private Control _kremBottle = null;
    }
}
