/*
 * Shows a control panel for the entity named by entityName. The panel slides up from the bottom on
 * attach and slides back down when closed. Two scroll bars set the entity's horizontal and
 * vertical values, rounded to one decimal, and a button fires it. The status field drives the
 * slide: OnAttach sets fading-on, HideForm asks for fading-off, and OnTick moves the panel and
 * switches state. OnTick also advances the entity world every frame.
 */
using Engine;
using Engine.MathEx;
using Engine.Renderer;
using Engine.UISystem;
using Engine.EntitySystem;
using Engine.MapSystem;
using GameEntities;
using System;

namespace Game
{
	public class KatapultaWindow : Control
	{
		protected string entityName = "Katapulta_0";
		HOKatapulta katapulta = null;
		Control window = null;

		/// <summary>
		/// The panel's position as loaded from the .gui file; the slide-in stops at its Y.
		/// </summary>
		Control.ScaleValue targetVal;
		float oldHorizontalValue = 0;
		float oldVerticalValue = 0;
		WindowStatus winStatus;


		protected override void OnAttach()
		{
			base.OnAttach();

			window = ControlDeclarationManager.Instance.CreateControl("Gui\\MyGUI\\ControlWindow.gui");

			winStatus = WindowStatus.WindowFadeOn;

			targetVal = window.Position;
			Control.ScaleValue startVal = targetVal;
			Vec2 startPos = startVal.Value;
			// Starts the panel at Y = 1.0, the same edge OnTick slides it past when hiding.
			startPos.Y = 1.0f;
			startVal.Value = startPos;

			window.Position = startVal;

			base.Controls.Add(window);
			((Button)window.Controls["Button"]).Click += new Button.ClickDelegate(MyButton_Click);
			((Button)window.Controls["Close"]).Click += new Button.ClickDelegate(CloseButton_Click);

			// The entity may not exist; every later use checks katapulta for null.
			katapulta = (HOKatapulta)Entities.Instance.GetByName(entityName);

			ScrollBar horiz = (ScrollBar)window.Controls["HorizScroll"];
			Range range = new Range();
			range.Minimum = -30.0f;
			range.Maximum = 30.0f;
			if (katapulta != null) { range = katapulta.HorizontalLimits; oldHorizontalValue = katapulta.HorizontalValue; }
			else { range.Minimum = -30.0f; range.Maximum = 30.0f; }
			horiz.ValueRange = range;
			horiz.ValueChange += new ScrollBar.ValueChangeDelegate(
				delegate(ScrollBar sender)
					{
						// Formats to one decimal and parses back, so 12.34 reaches the entity as
						// 12.3.
						float rounded = float.Parse(sender.Value.ToString("F1"));

						if (katapulta != null) katapulta.SetHorizontalValue(rounded);
					});

			ScrollBar vert = (ScrollBar)window.Controls["VertScroll"];
			if (katapulta != null) { range = katapulta.VerticalLimits; oldVerticalValue = katapulta.VerticalValue; }
			else { range.Minimum = -30.0f; range.Maximum = 20.0f; }
			vert.ValueRange = range;
			vert.ValueChange += new ScrollBar.ValueChangeDelegate(
				delegate(ScrollBar sender)
				{
					float rounded = float.Parse(sender.Value.ToString("F1"));

					if (katapulta != null) katapulta.SetVerticalValue(rounded);
				});

			if (katapulta != null)
			{
				horiz.Value = katapulta.GetHorizontalValue();
				vert.Value = katapulta.GetVerticalValue();
				// Passes the entity's own current values back through its setters.
				katapulta.SetHorizontalValue(katapulta.GetHorizontalValue());
				katapulta.SetVerticalValue(katapulta.GetVerticalValue());
			}

			EntitySystemWorld.Instance.Simulation = true;
		}

		protected override bool OnCreate()
		{
			bool result = base.OnCreate();

			EntitySystemWorld.Instance.Simulation = true;

			return result;
		}

		private void MyButton_Click(Object sender)
		{
			// HideForm only starts the slide-out, so the entity fires while the panel is still
			// moving.
			HideForm();
			EntitySystemWorld.Instance.ResetExecutedTime();
			if (katapulta != null) katapulta.Fire();
		}

		private void CloseButton_Click(Object sender)
		{
			HideForm();
		}

		protected override bool OnKeyDown(KeyEvent e)
		{
			// Child controls get the key first; F8 and Escape only apply if they did not use it.
			if (base.OnKeyDown(e)) return true;

			if ((e.Key == EKeys.F8))
			{
				EntitySystemWorld.Instance.Simulation = !EntitySystemWorld.Instance.Simulation;
				return true;
			}
			else if ((e.Key == EKeys.Escape))
			{
				HideForm();
				return true;
			}

			return false;
		}

		public void HideForm()
		{
			// Hiding has two phases. From Shown it only requests the slide-out. OnTick then calls
			// here again once the state is Hidden, which hides the children and detaches. During
			// the slide-in this does nothing.
			if (winStatus == WindowStatus.WindowShown)
				winStatus = WindowStatus.WindowFadeOff;
			else if (winStatus == WindowStatus.WindowHidden)
			{
				foreach (Control c in Controls)
					c.Visible = false;
				SetShouldDetach();
			}
		}

		/// <summary>
		/// Called every frame if the control is shown.
		/// </summary>
		/// <param name="delta">Time in seconds since last call.</param>
		protected override void OnTick(float delta)
		{
			base.OnTick(delta);

			if (winStatus == WindowStatus.WindowFadeOn)
			{
				Control.ScaleValue position = window.Position;
				Vec2 pos = position.Value;
				// Moves 0.5 units per second, so from Y = 1.0 to a target Y of 0.3 takes 1.4
				// seconds.
				pos.Y -= 0.5f * delta;
				if (pos.Y < (targetVal.Value.Y))
				{
					pos.Y = targetVal.Value.Y;
					winStatus = WindowStatus.WindowShown;
				}
				position.Value = pos;
				window.Position = position;
			}
			else if (winStatus == WindowStatus.WindowFadeOff)
			{
				Control.ScaleValue position = window.Position;
				Vec2 pos = position.Value;
				pos.Y += 0.5f * delta;
				// The Y position is not clamped. Reaching Hidden calls HideForm again to finish
				// the detach.
				if (pos.Y > 1.0f)
				{
					winStatus = WindowStatus.WindowHidden;
					HideForm();
				}
				position.Value = pos;
				window.Position = position;
			}

			// The entity world advances from this control's tick while the panel is shown.
			if (EntitySystemWorld.Instance != null) EntitySystemWorld.Instance.Tick();
		}
	}
}
