/*
 * Runs a toggle puzzle in which each button's Text lists space-separated image control names, and
 * clicking the button flips each named image between shown and hidden. Enable mirrors each image's
 * visibility, so after every click TestForComplite scans the Image controls. Once all of them are
 * enabled, it stops further input and reports completion through PuzzleComplete(1).
 */
using System;

using Engine;
using Engine.Renderer;
using Engine.FileSystem;
using Engine.UISystem;
using Engine.MathEx;
using Engine.EntitySystem;



namespace Game
{
	public class ConverterWindow : PuzzleTemplate
	{

		private bool active = true;


		public ConverterWindow()
		{
			resourceName = "Gui\\MyGUI\\ConverterPandaPuzzle.gui";
		}

		public ConverterWindow(string a_resource)
		{
			resourceName = resourcePath + a_resource;
		}

		protected override void OnAttach()
		{
			base.OnAttach();

			// Button action registration
			foreach (Control ctrl in (Controls[Name].Controls))
			{
				if (ctrl.Name.StartsWith("Button"))
				{
					Engine.UISystem.Button btnControl = ctrl as Button;
					if (btnControl != null)
					{
						btnControl.Click += new Button.ClickDelegate(this.Button_Click);
					}
				}

				// Enable is seeded from Visible so that it can serve as the "shown" flag that
				// TestForComplite counts; images hidden at start must be switched on by clicks.
				if (ctrl.Name.StartsWith("Image"))
				{
					ctrl.Enable = ctrl.Visible;
				}
			}

		}

		protected virtual void Button_Click(object sender)
		{

			Control clicked = sender as Control;

			if (clicked == null)
				return;

			// Once the puzzle is solved, active is false and clicks no longer change any image.
			if (!active) return;

			// Get how many image will change it state
			string[] imageNames = clicked.Text.Split(' ');

			foreach (string imageName in (imageNames))
			{
				Control toShowHide = Controls[Name].Controls[imageName];
				if (toShowHide != null)
				{
					if (toShowHide.Visible)
					{
						HideControl(toShowHide);
						toShowHide.Enable = false;
					}
					else
					{
						ShowControl(toShowHide);
						toShowHide.Enable = true;
					}
				}
			}

			TestForComplite();
		}



		protected bool TestForComplite()
		{
			bool complete = true;

			foreach (Control ctrl in (Controls[Name].Controls))
			{
				if (ctrl.Name.StartsWith("Image"))
				{
					if (!ctrl.Enable)
					{
						complete = false;
					}
				}
			}

			if (complete)
			{
				// Clearing active first means a click that arrives later cannot undo the solved
				// state.
				active = false;

				PuzzleComplete(1);
			}

			return false;
		}

		protected override void OnTick(float delta)
		{
			base.OnTick(delta);

			if (!enabled)
				return;
		}

	}
}
