/*
 * Shows an NPC avatar and message that fade in over half a second, fade out the same way, then
 * detach and report their name to GameMap.OnDialogClosed. A press anywhere on the control, the
 * Close button or Hide starts the fade-out. Escape or C closes at once without fading. Every tick
 * also keeps entity simulation on and ticks the world.
 */
using System;
using Engine.UISystem;
using Engine;
using Engine.Renderer;
using Engine.MathEx;
using Engine.DataManagementSystem;
using Engine.FileSystem;
using Engine.EntitySystem;

namespace Game
{
	/// <summary>
	/// Implements NPC window dialog
	/// </summary>
	public class NPCDialogWindow : Control
	{
		private string avatar;
		private string message;
		private string resourceName = "Gui\\MyGUI\\NPCDialog.gui";

		private float localTime = 0;

		public WindowStatus m_status = WindowStatus.WindowFadeOn;
		public NPCDialogWindow(string a_name, string a_avatar, string a_text)
		{
			Name = a_name;
			// The avatar is given without extension; ".png" is appended and the file is loaded
			// from the NPC GUI folder.
			avatar = a_avatar + ".png";
			message = a_text;
		}

		public NPCDialogWindow()
		{

		}

		protected override void OnAttach()
		{
			base.OnAttach();

			var window = ControlDeclarationManager.Instance.CreateControl(resourceName);
			window.Controls["Message"].Text = message;
			window.Controls["Avatar"].BackTexture = TextureManager.Instance.
				Load("Gui\\MyGUI\\NPC\\" + avatar, Texture.Type.Type2D, 0); 
			Controls.Add(window);
			Button closeButton = window.Controls["Close"] as Button;
			if(closeButton != null)
			{
				closeButton.Click += new Button.ClickDelegate(CloseButton_Click);
			}
			// A press anywhere on the dialog starts the fade-out, the same as Close.
			MouseDown += delegate(Control sender, EMouseButtons button)
			{
				m_status = WindowStatus.WindowFadeOff;
			};

			// The dialog starts fully transparent, and OnTick raises its alpha.
			ColorValue color = ColorMultiplier;
			color.Alpha = 0;
			ColorMultiplier = color;
		}

		void CloseButton_Click(object sender)
		{
			Hide();
		}

		public void Hide()
		{
			m_status = WindowStatus.WindowFadeOff;
		}

		protected override bool OnKeyDown(KeyEvent e)
		{
			if (base.OnKeyDown(e))
				return true;

			if (e.Key == EKeys.Escape)
			{
				SetShouldDetach();
				GameEntities.GameMap.Instance.OnDialogClosed(Name);
				return true;
			}
			if (e.Key == EKeys.C)
			{
				SetShouldDetach();
				GameEntities.GameMap.Instance.OnDialogClosed(Name);
				return true;
			}

			return false;
		}

		protected override void OnTick(float delta)
		{
			base.OnTick(delta);

			localTime += delta;

			if(localTime < 0)
			{
				Visible = false;
			}
			else if (m_status == WindowStatus.WindowFadeOn)
			{
				this.Visible = true;
				ColorValue color = ColorMultiplier;
				// Alpha changes by 2 × delta, so a fade lasts 0.5 s, e.g. 0.2 per tick at delta
				// 0.1.
				color.Alpha += 2 * delta;
				if (color.Alpha > 1)
				{
					color.Alpha = 1;
					m_status = WindowStatus.WindowShown;
				}
				ColorMultiplier = color;
				float alpha = color.Alpha;
				// Texture coordinates widen as 1 / alpha, e.g. alpha 0.5 gives -1 to 2, which
				// draws the image shrunk. At alpha 1 they are 0 to 1, which draws it at full size.
				Rect coord = BackTextureCoord;
				coord.Bottom = 1 / alpha;
				coord.Top = 1 - 1 / alpha;
				coord.Left = 1 - 1 / alpha;
				coord.Right = 1 / alpha;
				BackTextureCoord = coord;
			}
			else if (m_status == WindowStatus.WindowFadeOff)
			{
				this.Visible = true;
				ColorValue color = ColorMultiplier;
				color.Alpha -= 2 * delta;
				if (color.Alpha < 0)
				{
					color.Alpha = 0;
					SetShouldDetach();
					GameEntities.GameMap.Instance.OnDialogClosed(Name);
					// Returning here skips the world tick for the frame in which the dialog
					// closes.
					return; 
				}
				ColorMultiplier = color;
				float alpha = color.Alpha;
				Rect coord = BackTextureCoord;
				coord.Bottom = 1 / alpha;
				coord.Top = 1 - 1 / alpha;
				coord.Left = 1 - 1 / alpha;
				coord.Right = 1 / alpha;
				BackTextureCoord = coord;
			}

			if (EntitySystemWorld.Instance != null)
			{
				EntitySystemWorld.Instance.Simulation = true;
				EntitySystemWorld.Instance.Tick();
			}
		}
	}
}
