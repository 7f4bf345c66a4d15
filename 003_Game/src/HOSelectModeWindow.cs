/*
 * Shows a modal difficulty choice over a 75% black backdrop. Mouse down on any child whose name
 * starts with "Flag" sets EasyMode, true only for "FlagEasy", and then requests the Level1 map
 * load. The flags start with zero alpha and change their multiplier on hover. Escape or Space
 * close the overlay without choosing a mode.
 */
using System;
using Engine.Utils;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.SoundSystem;
using Engine.EntitySystem;
using Engine.PhysicsSystem;
using Engine.MapSystem;
using Engine.Utils;
using Engine.Networking;
using Engine.UISystem;
using Engine;
using GameCommon;
using GameEntities;

namespace Game
{
    public class HOSelectModeWindow : Control
    {
        protected override void OnAttach()
        {
            base.OnAttach();

            TopMost = true;


            MouseCover = true;


            Control window = ControlDeclarationManager.Instance.CreateControl("Gui\\MyGUI\\HOSelectMode.gui");
            Controls.Add(window);

            BackColor = new ColorValue(0, 0, 0, 0.75f);

            

            // Flags are looked up among the children of the control found under this control's own
            // Name.
            foreach (Control control in Controls[Name].Controls)
            {
                if (control.Name.StartsWith("Flag"))
                {
                    control.MouseDown += delegate (Control sender, EMouseButtons button)
                    {
                        if(sender.Name == "FlagEasy")
                        { 
                        GameEngineApp.Instance.EasyMode = true;
                        }
                        else
                        {
                            GameEngineApp.Instance.EasyMode = false;

                        }

                        GameEngineApp.Instance.SetNeedMapLoad(@"Maps\Level1\Map.map");
                    };

					control.MouseEnter += delegate (Control sender)
					{

                        // Hover sets a plain white multiplier, while leaving and the initial setup
                        // set alpha to 0.
                        sender.ColorMultiplier = new ColorValue(1, 1, 1);


                    };

					control.MouseLeave += delegate (Control sender)
					{
						sender.ColorMultiplier = new ColorValue(1, 1, 1, 0.0f);

                    };

                    control.ColorMultiplier = new ColorValue(1, 1, 1, 0);

                }
            }
        }

		/// <summary>
		/// Both arguments are ignored; the key handler passes null and Left just to detach the
		/// overlay.
		/// </summary>
		private void Click(Control sender, EMouseButtons button)
		{
            SetShouldDetach();
		}


        protected override bool OnKeyDown(KeyEvent e)
        {
            if (base.OnKeyDown(e))
                return true;

            if (e.Key == EKeys.Escape)
            {
                Click(null, EMouseButtons.Left);
                return true;
            }
            if (e.Key == EKeys.Space)
            {
                Click(null, EMouseButtons.Left);
                return true;
            }

            return false;
        }
	}
}
