/*
 * Shows an exit dialog tied to a ToggleSceneManager. On attach it fades in over half a second and
 * calls Shown once fully opaque. Exit starts a fade-out, after which it detaches, reports its name
 * to GameMap and calls Toggle(false); Escape does the same at once. It also offers subclasses a
 * pixel-mask hit test, alpha setting, translated messages and avatar-dialog dismissal.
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
	public class ToggleExitWindow : Control
	{
		protected String resourceName = "Gui\\MyGUI\\ToggleExitDialog.gui";
		protected Control window = null;
		protected WindowStatus m_status = WindowStatus.WindowHidden;
		protected GameEntities.ToggleSceneManager _toggler = null;
		
		public WindowStatus Status
		{
			get { return m_status; }
			set { m_status = value; }
		}

		public ToggleExitWindow(GameEntities.ToggleSceneManager toggler)
		{
			_toggler = toggler;
		}

		protected override void OnAttach()
		{
			base.OnAttach();

			window = ControlDeclarationManager.Instance.CreateControl(resourceName);
			Controls.Add(window);

			MouseCover = true;

			// The name comes from the loaded window, so OnDialogClosed reports the GUI's own name.
			Name = window.Name;

			m_status = WindowStatus.WindowFadeOn;

			ColorValue color = ColorMultiplier;
			color.Alpha = 0;
			ColorMultiplier = color;

			Button closeButton = (Button)window.Controls["Exit"];
			if (closeButton != null)
			{
				closeButton.Click += new Button.ClickDelegate(ClickClose);
			}
		}

		protected override void OnDetach()
		{
			base.OnDetach();
		}

		protected virtual void ClickClose(object sender)
		{
			m_status = WindowStatus.WindowFadeOff;
		}

		protected virtual void OnNotify(NotifyEvent a_event)
		{
			if (a_event == NotifyEvent.OnResize)
			{
				SetShouldDetach();
				GameEntities.GameMap.Instance.OnDialogClosed(Name);
			}
		}

		protected virtual void Shown()
		{
		}

		/// <summary>
		/// Returns true only when the back texture has a mask and the mask is set at the mouse
		/// position; a texture without a mask never counts as hit.
		/// </summary>
		protected bool PixelCollisionDetect(Control a_control)
		{
			TextureMaskManager.Mask mask = TextureMaskManager.GetMask(a_control.BackTexture.Name);
			if (mask != null)
			{
				if (mask.GetValue(a_control.MousePosition))
				{
					return true;
				}
			}
			return false;
		}

		protected void SetAlpha(Control a_control, float a_alpha)
		{
			ColorValue color = a_control.ColorMultiplier;
			color.Alpha = a_alpha;
			a_control.ColorMultiplier = color;
		}

		protected override void OnTick(float delta)
		{
			base.OnTick(delta);

			if (m_status == WindowStatus.WindowFadeOn)
			{
				ColorValue color = ColorMultiplier;
				color.Alpha += 2 * delta;
				// 2 × delta per tick gives a 0.5 s fade.
				if (color.Alpha >= 1)
				{
					color.Alpha = 1;
					m_status = WindowStatus.WindowShown;
				}
				ColorMultiplier = color;

				// Status switches to Shown in the same tick, so Shown runs once per fade-in.
				if (color.Alpha >= 1)
				{
					Shown();
				}
			}
			else if (m_status == WindowStatus.WindowFadeOff)
			{
				ColorValue color = ColorMultiplier;
				color.Alpha -= 2 * delta;
				// Detaching, reporting the close and toggling the scene all happen in the tick
				// where alpha reaches 0 or below.
				if(color.Alpha <= 0)
				{
					SetShouldDetach();
					GameEntities.GameMap.Instance.OnDialogClosed(Name);

					if(_toggler != null)
					{
						_toggler.Toggle( false );
					}
				}
				ColorMultiplier = color;

			}

			if (EntitySystemWorld.Instance != null)
			{
				EntitySystemWorld.Instance.Simulation = true;
				EntitySystemWorld.Instance.Tick();
			}
		}

		protected override bool OnKeyDown(KeyEvent e)
		{
			if (base.OnKeyDown(e))
				return true;

			if (e.Key == EKeys.Escape)
			{
				SetShouldDetach();
				GameEntities.GameMap.Instance.OnDialogClosed(Name);
				if (_toggler != null)
					_toggler.Toggle(false);
				return true;
			}

			return false;
		}

		protected override bool OnMouseDown(EMouseButtons button)
		{
			if(button == EMouseButtons.Left)
			{
				// A left press first dismisses an open avatar dialog, and base handling still runs
				// afterwards.
				TestForAvatarDialog();
			}

			return base.OnMouseDown(button);
		}

		/// <summary>
		/// The message key is sent as the name, and its translation from the PuzzleMessages group
		/// is sent as the text.
		/// </summary>
		protected void Say(string a_message)
		{
			GameEntities.GameMap.Instance.ShowWindow("DialogBig");
			GameEntities.GameMap.Instance.AddScreenMessage("Name:" + a_message);
			GameEntities.GameMap.Instance.AddScreenMessage("Message:" + LanguageManager.Instance.Translate("PuzzleMessages", a_message));
		}

		/// <summary>
		/// Returns true only when the parent is a HiddenObjectGameWindow whose avatar dialog is
		/// shown; that dialog is then hidden.
		/// </summary>
		protected bool TestForAvatarDialog()
		{
			HiddenObjectGameWindow hiddenObjectGameWindow = Parent as HiddenObjectGameWindow;
			if (hiddenObjectGameWindow != null)
			{
				if (hiddenObjectGameWindow.avatarDialogWin == WindowStatus.WindowShown)
				{
					hiddenObjectGameWindow.HideDialog("Default");
					return true;
				}
			}
			return false;
		}
	}
}
