/*
 * One-choice puzzle. A left click on an enabled "Skafandr" control completes the puzzle if it is
 * "Skafandr7". Any other choice hides Info and shows and enables ResetButton. Reset detaches this
 * window and posts the "wnd:SkafandrPuzzle" screen message to the game map.
 */
namespace Game
{
	using System;
	using Engine;
	using Engine.Renderer;
	using Engine.UISystem;
	using Engine.Utils;
	using Engine.MapSystem;
	using Engine.MathEx;
	using GameEntities;

	public class SkafandrWindow :PuzzleTemplate
	{
		public SkafandrWindow()
		{
			resourceName = "Gui\\MyGUI\\SkafandrPuzzle.gui";
		}

		protected override void OnAttach() 
		{
			base.OnAttach();
			foreach (Control ctrl in base.Controls[Name].Controls)
			{
				if (ctrl.Name.StartsWith("Skafandr"))
				{
					ctrl.MouseDown += delegate (Control sender, EMouseButtons button)
					{
						Vec2 mousePosition = EngineApp.Instance.MousePosition;
						if (sender.GetScreenRectangle().IsContainsPoint(mousePosition))
						{
							switch (button)
							{
							case EMouseButtons.Left:
								if (sender.Enable)
								{
									if (sender.Name == "Skafandr7")
									{
										PuzzleComplete(0.5f);
									}
									else
									{
										HideControl("SkafandrPuzzle\\Info");
										ShowControl("SkafandrPuzzle\\ResetButton");
										base.Controls[Name + "\\ResetButton"].Enable = true;
									}
								}
								break;
							}
						}

					};
				}
			}
		}

		protected override void Reset()
		{
			base.Reset();
			this.SetShouldDetach();
			GameMap.Instance.AddScreenMessage("wnd:SkafandrPuzzle");
		}

		/// <summary>
		/// Always false, so completion comes only from clicking the right control.
		/// </summary>
		protected bool TestForComplite()
		{
			return false;
		}

		protected override void OnTick(float delta)
		{
			base.OnTick(delta);
			if (!enabled)
			{
			}
		}
	}
}
