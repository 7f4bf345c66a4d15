/*
 * Runs a lock puzzle in which the seven controls whose names start with "zamok" must be clicked in
 * an order that is shuffled once on attach. A click inside the window on the lock expected at
 * currentZamok advances that index, and a left click also hides the lock's "close" child and shows
 * its "open" child. A click on any other lock plays a failure sound and calls Reset.
 * TestForComplite runs after each correct click; once the index reaches seven, the window detaches
 * and reports Name + "Complete" to the map.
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
	public class ChemodanWindow : PuzzleTemplate
    {
        /// <summary>
        /// Expected click order. These names must match the lock controls, and OnAttach shuffles
        /// the array in place.
        /// </summary>
        string[] zamokOrder = { "zamok1", "zamok2", "zamok3", "zamok4", "zamok5", "zamok6", "zamok7" };
        /// <summary>
        /// Index into zamokOrder of the next lock to click. Outside easy mode, Reset sets it back
        /// to zero.
        /// </summary>
        int currentZamok = 0;


		/////////////////////////////////////////
		//Control methods and properties

		public ChemodanWindow()
        {
            resourceName = "Gui\\MyGUI\\ChemodanPuzzle.gui";
		}

		protected override void OnAttach()
		{
			base.OnAttach();
            foreach (Control control in Controls["ChemodanPuzzle"].Controls)
			{
				if (control.Name.StartsWith("zamok"))
				{
					control.MouseDown += delegate(Control sender, EMouseButtons button)
					{
                        TestForAvatarDialog();

                        Engine.MathEx.Vec2 mousePos = Engine.EngineApp.Instance.MousePosition;
                        // The else below pairs with the name check, so a click outside the window
                        // rectangle does nothing, while a wrong lock inside it triggers a reset.
                        if (GetScreenRectangle().IsContainsPoint(mousePos))
						if (sender.Name == zamokOrder[currentZamok])
                        {
                            if(button == EMouseButtons.Left)
                            {
                                sender.Controls["open"].Visible = true;
                                sender.Controls["close"].Visible = false;
                            }
                            currentZamok++;
                            TestForComplite();
                        }
                        else
                        {
                            GameEngineApp.Instance.ControlManager.PlaySound("HO/Sounds/main_logic_bad.ogg");
                            Reset();
                        }
					};
					
				}

			}

            // Makes ten random pair swaps. Next() is non-negative, so % 7 gives indices 0 to 6,
            // and when both indices are equal the swap changes nothing.
            for (int i= 0; i < 10; i++)
            {
                int ind1 = World.Instance.Random.Next()%7;
                int ind2 = World.Instance.Random.Next() % 7;

                string tmp = zamokOrder[ind1];
                zamokOrder[ind1] = zamokOrder[ind2];
                zamokOrder[ind2] = tmp;
            }
		}


        protected override void Reset()
        {
            base.Reset();

            // In easy mode only the base reset runs, so a wrong click keeps the progress and the
            // opened locks.
            if (GameEngineApp.Instance.EasyMode)
            {
            }
            else
            {
                
                currentZamok = 0;

                foreach (Control control in Controls["ChemodanPuzzle"].Controls)
                {
                    if (control.Name.StartsWith("zamok"))
                    {
                        control.Controls["open"].Visible = false;
                        control.Controls["close"].Visible = true;
                    }
                }

            }
        }

        protected bool TestForComplite()
        {
            // Seven matches the length of zamokOrder. Adding a lock means changing both the array
            // and this bound.
            if (currentZamok >= 7)
            {
                this.SetShouldDetach();
                GameMap.Instance.OnDialogClosed(Name + "Complete");
                return true;
            }

            return false;
        }



		protected override void OnTick(float delta)
		{
            base.OnTick(delta);

            if(!enabled)
                return;
            

		}		

	}
}
