/*
 * Runs a path puzzle over buttons named "button" plus an id, where each button's Text lists its
 * neighbours' ids separated by spaces. On attach, the first already active button becomes the
 * current node. Each click hides the inactive buttons, marks the clicked button active and
 * disabled, and reveals the bridge between the previous and new node. Unless every button is now
 * active, it then shows the new node's inactive neighbours. When the current node has no inactive
 * neighbour, ResetButton is shown and Restart hidden; both buttons report Name + "Reset" to the
 * map and detach the window.
 */
using System;
using Engine;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.SoundSystem;
using Engine.UISystem;
using Engine.Renderer;
using Engine.MapSystem;
using GameEntities;

namespace Game
{
	/// <summary>
	/// Defines a GUI control.
	/// </summary>
	public class ElWindow : PuzzleTemplate
    {
        Button currentItem = null;


		/////////////////////////////////////////
		//Control methods and properties

		public ElWindow(string a_resource)
        {
            resourceName = resourcePath + a_resource;
		}

		protected override void OnAttach()
        {
            
			base.OnAttach();

			foreach (Control control in Controls[Name].Controls)
			{
				if (control.Name.StartsWith("button"))
				{
					Button btn = control as Button;
					if(btn != null)
                    {
                        btn.Click += ClickButton;
                    }
				}

			}

			((Button)Controls[Name].Controls["ResetButton\\ResetButton"]).Click += delegate(Button sender)
			{
				this.SetShouldDetach();
				GameMap.Instance.OnDialogClosed(Name + "Reset");
			};

			Button restartButton = Controls[Name].Controls["Restart"] as Button;
			if(restartButton != null)
            {
				restartButton.Click += delegate(Button sender)
				{
					this.SetShouldDetach();
					GameMap.Instance.OnDialogClosed(Name + "Reset");
				};
			}
            currentItem = FindFirstActiveButton();

        }

        private void ClickButton(object sender)
		{
            DisableAndHideButtons();

            // Ids are names with "button" removed, so a move from button3 to button5 gives prev
            // "3" and cur "5". Prev must be read before currentItem is replaced.
            string prev = "";

            if(currentItem != null)
            {
                prev = currentItem.Name;
                prev = prev.Replace("button", "");
            }

            Button newitem = sender as Button;
            if(newitem != null)
            {
                newitem.Active = true;
                newitem.Visible = true;
                newitem.Enable = false;
                currentItem = newitem;
            }
            string cur = "";
            if (currentItem != null)
            {
                cur = currentItem.Name;
                cur = cur.Replace("button", "");
            }

            if(!TestForComplite())
            {
                ActivateAndShowButtons();
            }

            // A bridge may be named in either order: for 3 then 5, "bridge_3_5" is tried first and
            // then "bridge_5_3", and a missing bridge is simply skipped.
            Control bridge = Controls[Name].Controls["bridge_" + prev + "_" + cur];
            if(bridge == null)
            {
                 bridge = Controls[Name].Controls["bridge_" + cur + "_" + prev ];
            }
            if(bridge != null)
            {
                bridge.Visible = true;
            }
        }

        void DisableAndHideButtons()
        {
            foreach (Control control in Controls[Name].Controls)
            {
                Button btn = control as Button;
                if (btn != null)
                {
                    // Active buttons are left visible, so the path already walked stays on screen.
                    if(btn.Active == false && btn.Name.StartsWith("button"))
                    {
                        btn.Enable = false;
                        btn.Visible = false;
                    }
                }
            }
        }

        void ActivateAndShowButtons()
        {
            // Stays true only if none of the current node's listed neighbours is an inactive
            // button, meaning the walk has nowhere left to go.
            bool complete = true;
            
            string[] neighbourIds = currentItem.Text.Split(new char[] { ' ' });
            foreach(string id in neighbourIds)
        {
                // A lookup that yields no Button is skipped by the null check below.
                Control neighbourControl = Controls[Name].Controls["button" + id];
                Button neighbour = neighbourControl as Button;
                if (neighbour != null )
                {
                    if(neighbour.Active == false)
                    { 
                        neighbour.Visible = true;
                        neighbour.Enable = true;

					complete = false;
                    }
                }
            }

            if(complete)
            {
                ShowControl(Controls[Name].Controls["ResetButton"]);
                HideControl(Controls[Name].Controls["Restart"]);
            }

        }

        /// <summary>
        /// Returns the first child Button, in child order, that is already active and named
        /// "button…", or null when there is none. That button is the starting node of the walk.
        /// </summary>
        Button FindFirstActiveButton()
        {

        foreach (Control control in Controls[Name].Controls)
        {
            Button btn = control as Button;
            if (btn != null)
            {
				        if (btn.Active)
				        {
                    if( btn.Name.StartsWith("button"))
                    { 
					            return btn;
                    }
                }
			}
        }
        return null;
        }



        /// <summary>
        /// Complete only when every child Button named "button…" is active. Non-Button children and
        /// other button names are ignored, and completion calls PuzzleComplete.
        /// </summary>
        protected bool TestForComplite()
        {
            bool complete = true;
            foreach (Control control in Controls[Name].Controls)
            {
                Button btn = control as Button;
                if (btn != null)
                {
                    if(btn.Active == false)
                    { 
                        if(btn.Name.StartsWith("button"))
                        { 
                        complete = false;
                    }
                }
            }

            }


            if(complete)
            {
                PuzzleComplete();
            }
            return complete;
        }



		protected override void OnTick(float delta)
		{

            base.OnTick(delta);

            if(!enabled)
                return;
            

		}		

	}
}
