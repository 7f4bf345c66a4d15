/*
 * Base class for puzzle windows: on attach it builds the child layout named by resourceName, wires
 * the Close, Reset and Skip buttons, and starts a fade-in. OnTick drives the window through the
 * WindowStatus states. Fading in raises alpha and slides the window up to its layout position,
 * then calls Shown through OnNotify; fading out does the reverse, then detaches and reports the
 * close to GameMap, adding Complete to the name when PuzzleComplete ran. Child controls queued by
 * ShowControl or HideControl fade separately through animControls, tagged by their UserData, and
 * every attached instance sits in a shared static list so NotifyAll can broadcast events to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Engine;
using Engine.EntitySystem;
using Engine.FileSystem;
using Engine.SoundSystem;
using Engine.UISystem;
using Engine.MapSystem;
using Engine.MathEx;

namespace Game
{
	public class PuzzleTemplate : Control
	{
		protected string resourcePath = @"Gui\MyGUI\";
		protected string resourceName = @"Gui\MyGUI\PuzzleTemplate.gui";
        protected Control window = null;

		/// <summary>
		/// Becomes true once the fade-in finishes, and false when Close is clicked or the window
		/// closes on resize.
		/// </summary>
		public bool enabled = false;
        /// <summary>
        /// Set only by PuzzleComplete; it decides whether the close reported at the end of the
        /// fade-out carries the Complete suffix.
        /// </summary>
        protected bool complited = false;
        protected Vec2 m_origPos;
        protected Vec2 m_extraPos;
        /// <summary>
        /// Current fade state of the whole window; OnTick moves it from WindowFadeOn to
        /// WindowShown, and ClickClose or PuzzleComplete set WindowFadeOff.
        /// </summary>
        public WindowStatus m_status = WindowStatus.WindowHidden;
        public WindowStatus Status
        {
            get { return m_status; }
            set { m_status = value; }
        }

        protected bool closeOnResize = false;

        /// <summary>
        /// Alpha change per unit of tick delta for both the window and queued controls, so a full
        /// fade from 0 to 1 takes 0.5 units of delta.
        /// </summary>
        protected float animateControlSpeed = 2f;
        /// <summary>
        /// Controls being faded individually; each one's UserData holds its WindowStatus, and
        /// entries tagged Manual are dropped in OnTick.
        /// </summary>
        protected List<Control> animControls = new List<Control>();

		#region Constructor
        
		public PuzzleTemplate()
		{
		}
		public PuzzleTemplate(string a_resource)
		{
            resourceName = resourcePath + a_resource;
            Name = a_resource;
		}

		#endregion

		#region InitWindow

		protected override void OnAttach()
		{
			base.OnAttach();

            // Until this succeeds, window is null; on failure the method stops after a screen
            // message, so no fade starts, no buttons are wired and the instance is never added to
            // _attachedInstancies.
            window = ControlDeclarationManager.Instance.CreateControl(resourceName);

            if (window != null)
            {
                Controls.Add(window);
                // The window's name becomes this control's name, which is why later lookups use
                // Controls[Name] to reach the loaded layout.
                Name = window.Name;
            }
            else
            {
                GameEntities.GameMap.Instance.AddScreenMessage("error load window!");
                return;
            }

			MouseCover = true;

            m_status = WindowStatus.WindowFadeOn;

            // Starting at alpha 0 with status WindowFadeOn makes OnTick fade the window in from
            // fully transparent.
            ColorValue color = ColorMultiplier;
            color.Alpha = 0;
            ColorMultiplier = color;

            m_origPos = Position.Value;
            m_extraPos = m_origPos;
            // The start point lies 0.05 below the layout position; MoveWindow(0) places the window
            // there, so the fade-in slides it up.
            m_extraPos.Y += 0.05f;
            MoveWindow(0);

			Button closeButton = window.Controls["Close"] as Button;
			if (closeButton != null)
			{
				closeButton.Click += new Button.ClickDelegate(ClickClose);
			}
            // The list is static and shared by every puzzle instance, so all access to it goes
            // through a lock.
            lock (_attachedInstancies)
            {
                _attachedInstancies.Add(this);
            }

            Button resetButton = (Controls[Name].Controls["ResetButton\\ResetButton"]) as Button;
            if (resetButton != null)
            {
                // Reset is virtual; the base version only plays the failure sound.
                resetButton.Click += @sender => Reset();
            }
            ExtraButton skipButton = (Controls[Name].Controls["SkipButton"]) as ExtraButton;
            ExtraButton skipButtonBG = (Controls[Name].Controls["SkipButtonBG"]) as ExtraButton;
            //Hide skip button for dialogs
            bool isDialog = false;
            // Any window whose name contains Dialog counts as a dialog and never shows the skip
            // button.
            if (Name.Contains("Dialog")) isDialog = true;
            if (skipButton != null)
            {
                // In easy mode a non-dialog puzzle shows the skip button but starts it disabled,
                // and a click runs Skip and disables it again; otherwise the button stays hidden.
                if ((GameEngineApp.Instance.EasyMode) && (!isDialog))
                {
                    skipButton.Enable = false;
                    skipButton.Visible = true;
                    skipButton.Click += @sender =>
                    {
                        Skip();
                        skipButton.Enable = false;
                    };
                    if (skipButtonBG != null)
                    {
                        skipButtonBG.Visible = true;
                    }
                }
                else
                {
                    skipButton.Enable = true;
                    skipButton.Visible = false;
                    if (skipButtonBG != null)
                    {
                        skipButtonBG.Visible = false;
                    }
                }
            }
            
			GameEngineApp.Instance.ControlManager.PlaySound(@"HO/Sounds/main_note.ogg");

		}
        /// <summary>
        /// Passes the skip button's CurrentTime to GameMap as screen message text;
        /// SetSkipButtonTime is the method that writes such a time back onto the button.
        /// </summary>
        public void SaveSkipButton()
        {
            ExtraButton skipButton = (Controls[Name + @"\SkipButton"]) as ExtraButton;
            if (skipButton != null)
            {
                GameEntities.GameMap.Instance.AddScreenMessage(@"wnd:Delay 0.1 SkipButtonTime " + skipButton.CurrentTime.ToString());
                
            }
        }

        public void SetSkipButtonTime(float a_time)
        {
            ExtraButton skipButton = (Controls[Name].Controls["SkipButton"]) as ExtraButton;
            if (skipButton != null)
            {
                skipButton.CurrentTime = a_time;
            }
        }

		//needs override in derived class
		protected virtual void Reset()
		{
			GameEngineApp.Instance.ControlManager.PlaySound(@"HO/Sounds/main_logic_bad.ogg");
		}
		//needs override in derived class
        protected virtual void Skip()
        {
            GameEntities.GameMap.Instance.HelpUsed++;
            PuzzleComplete();
        }
        
		protected override void OnDetach()
		{
            // Each detach saves the skip button time, then removes this instance from the shared
            // list so NotifyAll no longer reaches it.
            SaveSkipButton(); 

			base.OnDetach();

            lock (_attachedInstancies)
            {
                int index = _attachedInstancies.FindIndex(item => item == this);
                if (index >= 0 && index < _attachedInstancies.Count)
                {
                    _attachedInstancies.RemoveAt(index);
                }
            }
		}
		#endregion

        protected virtual void ClickClose(object sender)
		{
			Control control = sender as Control;
            // The close takes effect only if the cursor is still over the button when the click
            // fires, and it starts the fade-out instead of detaching at once.
            if (control != null && control.GetScreenRectangle().IsContainsPoint(EngineApp.Instance.MousePosition))
			{
                m_status = WindowStatus.WindowFadeOff;
                enabled = false;
			}
		}

        /// <summary>
        /// Holds every puzzle whose OnAttach loaded its layout, until that puzzle's OnDetach.
        /// </summary>
        protected static List<PuzzleTemplate> _attachedInstancies = new List<PuzzleTemplate>();

        protected virtual void OnNotify(NotifyEvent a_event)
        {
            if (a_event == NotifyEvent.OnResize)
            {
                // With closeOnResize set, a resize closes the window at once and skips the fade:
                // it is marked for detach, Closed runs through the OnClosed branch, and GameMap is
                // told of the close without the Complete suffix.
                if (closeOnResize)
                {
                    SetShouldDetach();
                    OnNotify(NotifyEvent.OnClosed);
                    GameEntities.GameMap.Instance.OnDialogClosed(Name);
                    enabled = false;
                }
            }
            else if (a_event == NotifyEvent.OnOpened)
            {
                Shown();
            }
            else if (a_event == NotifyEvent.OnClosed)
            {
                Closed();
            }
        }
        protected virtual void Shown()
        {
        }

        protected virtual void Closed()
        {
            GameEntities.HOFunctorMgr.Instance.RemoveFunctor(this);
        }

		protected bool PixelCollisionDetect(Control a_control)
		{
			// The mask is looked up by the name of the control's back texture; with no mask the
			// test fails, so a control without one never registers a hit.
			TextureMaskManager.Mask mask = TextureMaskManager.GetMask(a_control.BackTexture.Name);

			if (mask != null)
			{
                // Sampled at the control's own MousePosition, so a hit follows the mask's set
                // pixels within the rectangle.
                if (mask.GetValue(a_control.MousePosition))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// True only for a left button with the cursor inside the sender's screen rectangle and on
		/// a set pixel of its texture mask.
		/// </summary>
		protected bool MouseLeftClickTest(Control sender, EMouseButtons button)
		{
			Vec2 mousePos = EngineApp.Instance.MousePosition;

			if (sender.GetScreenRectangle().IsContainsPoint(mousePos))
                if (button == EMouseButtons.Left)
				{
                    if (PixelCollisionDetect(sender))
					{
						return true;
					}
				}
			return false;
		}

        protected void HideControl(Control a_control)
        {
            if (a_control == null)
                return;
            // A control already fading off is left alone, and so are its children.
            if (a_control.UserData != null)
                if ((WindowStatus)a_control.UserData == WindowStatus.WindowFadeOff)
                    return;
            // Removing before adding keeps each control in the list once, even if it was fading
            // in; the alpha is not reset, so the fade-off starts from the current value.
            animControls.Remove(a_control);
            a_control.UserData = WindowStatus.WindowFadeOff;
            animControls.Add(a_control);

            foreach (Control control in a_control.Controls)
            {
                HideControl(control);
            }
        }
        protected void HideControl(string a_name)
        {
            Control control = Controls[a_name];
            if (control != null)
            {
                HideControl(control);
            }
        }
        protected void HideBG()
        {
            // Looks the HUD background up in the parent, so the window must already have a parent.
            Control bg = Parent.Controls["HUD\\BG"];
            if (bg != null)
            {
                bg.BackColor = new ColorValue(0f, 0f, 0f, 0.75f);
                bg.Visible = false;
            }
        }

        protected void ShowControl(Control a_control)
        {
            if (a_control == null)
                return;
            if (a_control.UserData != null)
                if ((WindowStatus)a_control.UserData == WindowStatus.WindowFadeOn)
                    return;
            animControls.Remove(a_control);
            // Unlike HideControl, this first drops alpha to 0 and makes the control visible, so
            // the fade-in always starts from transparent.
            ColorValue color = a_control.ColorMultiplier;
            color.Alpha = 0;
            a_control.ColorMultiplier = color;
            a_control.Visible = true;
            a_control.UserData = WindowStatus.WindowFadeOn;
            animControls.Add(a_control);

            foreach (Control control in a_control.Controls)
            {
                ShowControl(control);
            }
        }
        protected void ShowControl(string a_name)
        {
            Control control = Controls[a_name];
            if (control != null)
            {
                ShowControl(control);
            }
        }

        protected void ShowBG()
        {
            Control bg = Parent.Controls["HUD\\BG"];
            if (bg != null)
            {
                bg.BackColor = new ColorValue(0f, 0f, 0f, 0.75f);
                bg.Visible = true;
            }
        }


        protected void MoveWindow(float factor)
        {
            // Factor 0 gives the lowered start point and 1 gives the layout position; OnTick
            // passes the window alpha, so alpha 0.5 puts the window 0.025 below its place.
            Vec2 pos = Vec2.Lerp(m_extraPos, m_origPos, factor);
            Control.ScaleValue v = Position;
            v.Value = pos;
            Position = v;
        }


        protected void PuzzleComplete()
        {
            complited = true;
            m_status = WindowStatus.WindowFadeOff;
            GameEngineApp.Instance.ControlManager.PlaySound(@"HO/Sounds/main_logic_right.ogg");
        }
        protected void PuzzleComplete(float a_time)
        {
            // Schedules completion after a_time through HOFunctorMgr instead of completing now.
            GameEntities.HOFunctorMgr.Instance.AddFunctor(a_time, arg => { PuzzleComplete(); return 0; }, null);
        }
        
        protected void SetAlpha(Control a_control, float a_alpha)
        {
            ColorValue c = a_control.ColorMultiplier;
            c.Alpha = a_alpha;
            a_control.ColorMultiplier = c;
        }

        private static bool EraseUnnecessary(Control a_control)
        {
            // Predicate for RemoveAll in OnTick; a control is dropped once its fade has ended and
            // it is tagged Manual.
            if ((WindowStatus)a_control.UserData == WindowStatus.Manual)
            {
                return true;
            }
            return false;
        }

		protected override void OnTick(float delta)
        {
            base.OnTick(delta);
            
            //Hidden Object Window animation
            ColorValue color;
            if (m_status == WindowStatus.WindowFadeOn)
            {
                color = ColorMultiplier;
                // Example: with delta 0.1, alpha rises by 2 * 0.1 = 0.2 per tick and reaches 1 on
                // the fifth tick, where it is clamped.
                color.Alpha += animateControlSpeed * delta;
                if (color.Alpha >= 1)
                {
                    color.Alpha = 1;
                    m_status = WindowStatus.WindowShown;
                    
                    enabled = true;
                }
                ColorMultiplier = color;
                // All descendants of window get the same alpha on each fade tick as the window's
                // own ColorMultiplier.
                SetAlpha(color.Alpha);

                MoveWindow(color.Alpha);

                // OnOpened is sent after alpha and position are final, so Shown in subclasses runs
                // with the window fully in place.
                if (color.Alpha >= 1)
                {
                    OnNotify(NotifyEvent.OnOpened);
                }
            }
            else if (m_status == WindowStatus.WindowFadeOff)
            {
                color = ColorMultiplier;
                color.Alpha -= animateControlSpeed * delta;
                // On reaching 0 the window is marked for detach and Closed runs; GameMap then
                // receives Name plus Complete if PuzzleComplete ran, and Name alone otherwise.
                if (color.Alpha <= 0)
                {
                    SetShouldDetach();
                    OnNotify(NotifyEvent.OnClosed);
                    if (complited)
                    {
                        GameEntities.GameMap.Instance.OnDialogClosed(Name + "Complete");
                    }
                    else
                    {
						GameEntities.GameMap.Instance.OnDialogClosed(Name);
                    }
                }
                ColorMultiplier = color;
                SetAlpha(color.Alpha);

                MoveWindow(color.Alpha);
            }
            //Controls animation
            if (animControls.Count > 0)
            {
                Control removed = null;
                // The list cannot change during foreach, so finished controls are only tagged
                // Manual here and are removed together after the loop.
                foreach (Control control in animControls)
                {
                    if ((WindowStatus)(control.UserData) == WindowStatus.WindowFadeOff)
                    {
                        color = control.ColorMultiplier;
                        color.Alpha -= animateControlSpeed * delta;
                        if (color.Alpha <= 0)
                        {
                            color.Alpha = 0;
                            control.UserData = WindowStatus.Manual;
                            control.Visible = false;
                            removed = control;
                        }
                        control.ColorMultiplier = color;
                    }
                    else if ((WindowStatus)(control.UserData) == WindowStatus.WindowFadeOn)
                    {
                        color = control.ColorMultiplier;
                        color.Alpha += animateControlSpeed * delta;
                        if (color.Alpha >= 1)
                        {
                            color.Alpha = 1;
                            control.UserData = WindowStatus.Manual;
                            control.Visible = true;
                            removed = control;
                        }
                        control.ColorMultiplier = color;
                    }
                    else if ((WindowStatus)(control.UserData) == WindowStatus.Manual)
                    {
                        removed = control;
                    }
                }
                if (removed != null)
                {
                    // Removes every Manual entry, not only the last one recorded in removed.
                    animControls.RemoveAll(EraseUnnecessary);
                }
            }

			// Whenever an entity world exists, each tick of this window switches its simulation on
			// and advances it one step.
			if (EntitySystemWorld.Instance != null)
            {
                EntitySystemWorld.Instance.Simulation = true;
                EntitySystemWorld.Instance.Tick();
            }
		}

        protected override bool OnKeyDown(KeyEvent e)
        {
            if (base.OnKeyDown(e)) return true;

            if (e.Key == EKeys.Escape)
            {
                // Escape closes at once without a fade and reports the plain Name, even for a
                // solved puzzle.
                SetShouldDetach();
                OnNotify(NotifyEvent.OnClosed);
				GameEntities.GameMap.Instance.OnDialogClosed(Name);
				return true;
            }
            else
            {
                // With cheats on, C completes the puzzle and D adds 120 EffectStar controls with
                // random colours and positions to the window's Background control.
                if (GameEngineApp.Instance.Cheats)
                {
                    if (e.Key == EKeys.C)
                    {
                        PuzzleComplete();
                        return true;
                    }
                    if (e.Key == EKeys.D)
                    {
                        for (int i = 0; i < 120; i++)
                        {
                            ColorValue randomColor = new ColorValue(
                                World.Instance.Random.NextFloat(),
                                World.Instance.Random.NextFloat(),
                                World.Instance.Random.NextFloat());
                            Vec2 pos = new Vec2(World.Instance.Random.NextFloatCenter(), World.Instance.Random.NextFloatCenter() - 1f);
                            EffectStar star = new EffectStar(pos, World.Instance.Random.Next(6), randomColor);
                            star.m_effectType = 1;
                            window.Controls["Background"].Controls.Add(star);

                        }
                        return true;
                    }
                }
                return false;
            }
        }

        protected override bool OnMouseDown(EMouseButtons button)
        {
            if (button == EMouseButtons.Left)
            {
                // Its result is ignored; the click still reaches base.OnMouseDown whether or not a
                // dialog was hidden.
                TestForAvatarDialog();
            }

            return base.OnMouseDown(button);
        }

        protected bool TestForAvatarDialog()
        {
            //if parent is HiddenObjectGameWindow
            HiddenObjectGameWindow poiskWin = Parent as HiddenObjectGameWindow;
            if (poiskWin != null)
            {
                //if dialog is showing now
                if (poiskWin.avatarDialogWin == WindowStatus.WindowShown)
                {
                    poiskWin.HideDialog(@"Default");
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sends the event to each attached puzzle while holding the lock on the shared list.
        /// </summary>
        public static void NotifyAll(NotifyEvent a_event)
        {
            lock (_attachedInstancies)
            {
                foreach (PuzzleTemplate puzzle in _attachedInstancies)
                {
                    puzzle.OnNotify(a_event);
                }
            }
        }

        /// <summary>
        /// Walks all descendants of window using the list as a stack instead of recursion, and sets
        /// each one's alpha to the given value.
        /// </summary>
        protected void SetAlpha(float alpha)
        {
            //get all controls
            List<Control> allCtrls = new List<Control>();

            allCtrls.AddRange(window.Controls);

            //cycle
            while (allCtrls.Count > 0)
            {
                Control ctrl = allCtrls[allCtrls.Count - 1];
                allCtrls.RemoveAt(allCtrls.Count - 1);

                ColorValue c = ctrl.ColorMultiplier;
                c.Alpha = alpha;
                ctrl.ColorMultiplier = c;

                if (ctrl.Controls != null)
                {
                    if (ctrl.Controls.Count > 0)
                    {
                        allCtrls.AddRange(ctrl.Controls);
                    }
                }
            }
        }
	}
}
