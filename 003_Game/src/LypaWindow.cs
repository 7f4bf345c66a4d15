/*
 * Runs a find-the-items puzzle on top of PuzzleTemplate: items belong to five groups by name
 * prefix, and clicking one hides and disables it. A screen-message counter per group is then
 * updated with the items still enabled. When a group has none left its "ico_" control is hidden
 * and disabled, and once no icon is enabled the puzzle completes.
 */
using System;
using Engine.UISystem;
using Engine;
using Engine.Renderer;
using Engine.MathEx;
using Engine.DataManagementSystem;
using Engine.FileSystem;
using Engine.EntitySystem;
using GameEntities;

namespace Game
{
	/// <summary>
	/// Lyflyanka - This minigame is a puzzle. 
	/// </summary>
	public class LypaWindow : Game.PuzzleTemplate
	{
		public LypaWindow()
		{
			resourceName = "Gui\\MyGUI\\LypaPuzzle.gui";
		}

		/// <summary>
		/// Counts the enabled controls named group-01 to group-03, e.g. "Star" checks Star-01,
		/// Star-02 and Star-03. Missing controls are not counted.
		/// </summary>
		protected void CounterUpdate(string a_name)
		{
			int count = 0;
			for (int i = 1; i < 4; i++)
			{
				String name = a_name + "-0" + i;
				Control control = window.Controls[name];
				if (control != null)
				{
					if (control.Enable)
					{
						count++;
					}
				}
			}

			GameMap.Instance.AddScreenMessage("counter_update:" + a_name + "," + count);

			if(count == 0)
			{
				String name = "ico_" + a_name;
				Control control = window.Controls[name];
				if (control != null)
				{
					HideControl(control);
					control.Enable = false;
				}
			}
		}

		protected override void OnAttach()
		{
			base.OnAttach();

			ShowBG();
			
			m_extraPos = m_origPos;
			MoveWindow(0);

			// One counter per group, matching the five prefixes wired below.
			GameMap.Instance.AddScreenMessage("counter_add:Star, 30, 190, 3");
			GameMap.Instance.AddScreenMessage("counter_add:Nynchaki, 30, 250, 3");
			GameMap.Instance.AddScreenMessage("counter_add:Kimano, 30, 310, 3");
			GameMap.Instance.AddScreenMessage("counter_add:Passport, 30, 370, 3");
			GameMap.Instance.AddScreenMessage("counter_add:Sword, 30, 430, 3");

			foreach (var puzzlePart in Controls[Name].Controls)
			{
				if (puzzlePart.Name.StartsWith("Kimano") || puzzlePart.Name.StartsWith("Nynchaki") || puzzlePart.Name.StartsWith("Star") || puzzlePart.Name.StartsWith("Passport") || puzzlePart.Name.StartsWith("Sword"))
				{
					puzzlePart.MouseDown += delegate(Control sender, EMouseButtons button)
					{
						Vec2 mousePoint = EngineApp.Instance.MousePosition;
						if (sender.GetScreenRectangle().IsContainsPoint(mousePoint))
							if (button == EMouseButtons.Left)
								if (sender.Enable)
								{
									HideControl(sender);
									sender.Enable = false;

									// The group is taken from the control's Text, not its Name, so
									// each item's text must equal its group prefix.
									CounterUpdate(sender.Text);
									TestForComplite();								
								}
					};
				}
			}
		}

		protected override void Closed()
		{
			base.Closed();
			// Clears every counter added in OnAttach.
			GameMap.Instance.AddScreenMessage("counter_fast_remove_all");
			HideBG();
		}

		/// <summary>
		/// Completes when no control whose name contains "ico_" is still enabled. It returns false
		/// in every case, so the result carries no information.
		/// </summary>
		protected bool TestForComplite()
		{
			bool allTaken = true;
			foreach (var puzzlePart in Controls[Name].Controls)
			{
				if (puzzlePart.Name.Contains("ico_"))
				{
					if (puzzlePart.Enable)
					{
						allTaken = false;
					}
				}

			}

			if (allTaken)
			{
				PuzzleComplete(1);
			}

			return false;
		}

		protected override void OnTick(float delta)
		{
			base.OnTick(delta);
		}
	}
}
