/*
 * Holds the game's helper routines and several modal GUI windows: profile-name entry, save
 * confirmation and a crane control panel. Each window builds its layout from a .gui resource in
 * OnAttach, wires its named child buttons and detaches itself through SetShouldDetach when done.
 * Profile subclasses choose the layout by setting resource before attach and decide acceptance by
 * overriding OK. KranWindow drives a crane entity from two scroll bars, slides itself on and off
 * screen through WindowStatus states advanced in OnTick, and ticks the entity world every frame
 * while open.
 */
using System;
using System.Collections.Generic;
using Engine.Renderer;
using Engine.UISystem;
using Engine.MapSystem;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.SoundSystem;
using Engine;
using Engine.Utils;
using GameEntities;

namespace Game
{
    /// <summary>
    /// Static helpers for sequences, random numbers, control lookup and control overlap.
    /// </summary>
    public sealed class Utilites
    {
        /// <summary>
        /// Shared generator for GetRandomNumber, created once by the static constructor.
        /// </summary>
        private static Random _random = null;
        static Utilites()
        {
            _random = new Random();
        }

        /// <summary>
        /// Shuffles by giving each item a random double key, sorting the keys ascending and reading
        /// the items back in key order; the result is a new list and the input is enumerated once.
        /// </summary>
        public static IEnumerable<SomeType> RandomizeOrder<SomeType>(IEnumerable<SomeType> someTypes)
        {
            Random random = new Random(DateTime.Now.Millisecond);
            Dictionary<double, SomeType> itemsByKey = new Dictionary<double, SomeType>();
            foreach (SomeType someType in someTypes)
                itemsByKey[random.NextDouble()] = someType;

            List<double> keys = new List<double>(itemsByKey.Count);
            keys.AddRange(itemsByKey.Keys);
            // Ascending comparison written out so it returns exactly -1, 0 or +1.
            keys.Sort(delegate(double a, double b) { return (a - b) > 0 ? +1 : (a - b) == 0 ? 0 : -1; });

            List<SomeType> ordered = new List<SomeType>(itemsByKey.Count);
            foreach (double key in keys)
            {
                ordered.Add(itemsByKey[key]);
            }
            return ordered;
        }

        /// <summary>
        /// Compares element by element with Equals; two nulls are equal, one null is not, and
        /// sequences of different length are not equal even when one is a prefix of the other.
        /// </summary>
        public static bool IsEqual<SomeType>(IEnumerable<SomeType> someTypes1, IEnumerable<SomeType> someTypes2)
        {
            if (someTypes1 == null && someTypes2 == null)
                return true;

            if (someTypes1 != null && someTypes2 != null)
            {
                IEnumerator<SomeType> enumer1 = someTypes1.GetEnumerator();
                IEnumerator<SomeType> enumer2 = someTypes2.GetEnumerator();

                bool next1;
                // next1 is kept so that, once the loop stops, the code can tell whether the first
                // or the second sequence ran out.
                while ((next1 = enumer1.MoveNext()) && enumer2.MoveNext())
                {
                    if (!enumer1.Current.Equals(enumer2.Current))
                        return false; 
                }

                // Equal only when both sequences ended together.
                return !next1 && !enumer2.MoveNext();
            }

            return false;
        }

        /// <summary>
        /// Depth-first, pre-order search by name that ignores case; the window itself is checked
        /// before its children, and the first match found is returned. Null window or empty name
        /// gives null.
        /// </summary>
        public static Control FindCtrl(Control a_wnd, string a_ctrlName)
        {
            if (!string.IsNullOrEmpty(a_ctrlName) && a_wnd != null)
            {
                if (string.Compare(a_wnd.Name, a_ctrlName, true) == 0)
                {
                    return a_wnd;
                }

                Control foundCtrl = null;
                foreach (Control ctrl in a_wnd.Controls) 
                {
                    foundCtrl = FindCtrl(ctrl, a_ctrlName);

                    if (foundCtrl != null)
                    {
                        return foundCtrl;
                    }    
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// Uniform value from minValue up to, but not including, maxValue, since NextDouble is
        /// below 1; for example 2 and 5 with a draw of 0.5 give 3.5.
        /// </summary>
        public static float GetRandomNumber(float minValue, float maxValue)
        {
            return minValue + (maxValue - minValue) * (float)_random.NextDouble();
        }

        public static bool IsControlsIntersects(Control a_ctrl1, Control a_ctrl2)
        { 
            Vec2 diff; 
            return IsControlsIntersects(a_ctrl1, a_ctrl2, out diff);
        }

        /// <summary>
        /// Builds each control's rectangle from Position and Size and reports whether they overlap;
        /// a_diff is always set, to zero when either control is null.
        /// </summary>
        public static bool IsControlsIntersects(Control a_ctrl1, Control a_ctrl2, out Vec2 a_diff)
        {
            a_diff = new Vec2(0, 0);

            if (a_ctrl1 != null && a_ctrl2 != null)
            {
                Rect rect1 = new Rect(a_ctrl1.Position.Value, a_ctrl1.Position.Value + a_ctrl1.Size.Value);
                Rect rect2 = new Rect(a_ctrl2.Position.Value, a_ctrl2.Position.Value + a_ctrl2.Size.Value);

                // Vector from the centre of the first rectangle to the centre of the second; for
                // (0,0)-(2,2) and (1,1)-(3,3) the centres are (1,1) and (2,2), giving (1,1).
                a_diff = 0.5f * (rect2.Minimum + rect2.Maximum) - 0.5f * (rect1.Minimum + rect1.Maximum);

                return rect1.IsIntersectsRect(rect2);
            }

            return false;
        }

        /// <summary>
        /// Piecewise curve over t: a sine ramp below k1, a straight line from k1 to k2, and a full
        /// sine period after k2, divided by n. At t = 0 the result is 0, and the pieces meet at k1
        /// (value k1*tau) and at k2.
        /// </summary>
        private static double Ease(double t, double k1, double k2)
        {
            double s, n;

            double pi = Math.PI;
            double halfpi = pi * 0.5;
            double tau = 2 * Math.PI;

            // Fixed divisor that depends only on k1 and k2; for k1 = 0.2 and k2 = 0.8 it is 0.6 +
            // 0.4*pi, about 1.857.
            n = k2 - k1 + (1 - k2 + k1) * pi;

            if (t < k1)
            {
                s = k1 * tau * (Math.Sin(halfpi * (t / k1 - 1)) + 1);
            }
            else if (t < k2)
            {
                s = k1 * (tau - 1) + t;
            }
            else
            {
                s = k1 * tau + k2 - k1 + (1 - k2) * tau * Math.Sin((t - k2) / (1 - k2) * tau);
            }

            return s / n;
        }
    }

    #region Profiles
    /// <summary>
    /// Modal name-entry dialog; its layout must contain buttons named OK and Cancel, and may
    /// contain an EditBox named Edit.
    /// </summary>
    public class Profile : Control //Profile - Control
    {
        /// <summary>
        /// Layout path that subclasses set in their constructors; it must be set before the control
        /// is attached, because OnAttach loads it.
        /// </summary>
        protected string resource = null;
        private Control window = null;
        private EditBox editBox = null;
        private string _name = string.Empty;
        public string ProfileName 
        {
            get { return _name; }
            set { _name = value; }
        }

        public Profile()
        {

        }

        public Profile(string a_name)
        { 
            _name = a_name;
        }


        protected override void OnAttach()
        {
            base.OnAttach();

            TopMost = true;
            MouseCover = true;

            // The layout is created on every attach, so the button handlers are wired to the new
            // instance each time.
            window = ControlDeclarationManager.Instance.CreateControl(resource);
            this.Controls.Add(window);

            ((Button)window.Controls["OK"]).Click += OK_Click;
            ((Button)window.Controls["Cancel"]).Click += Cancel_Click;

            editBox = window.Controls["Edit"] as EditBox; 
            
            if (editBox != null)
            {
                editBox.TextChange += editBox_TextChange;
                
                // A name passed to the constructor pre-fills the edit box.
                if (_name != string.Empty) 
                { 
                    editBox.Text = _name;
                }
            }

            BackColor = new ColorValue(0, 0, 0, 0.75f);
        }

        public void DisableButton(string a_name)
        {
            if (window != null)
            {
                ((Button)window.Controls[a_name]).Enable = false;
            }
        }

        /// <summary>
        /// OK is enabled only while the text has non-whitespace characters.
        /// </summary>
        void editBox_TextChange(Control sender)
        {
            string val = sender.Text.Trim();

            if (val.Length == 0)
            {
                ((Button)window.Controls["OK"]).Enable = false;
            }
            else
            {
                ((Button)window.Controls["OK"]).Enable = true;
            }
        }


        protected virtual bool OK()
        {
            return true;
        }

        /// <summary>
        /// The stored name is the raw edit text, not trimmed; the dialog closes only when OK()
        /// returns true.
        /// </summary>
        void OK_Click(Button sender)
        {
            if (editBox != null)
            {
                _name = editBox.Text;
            }

            if (OK())
            {
                this.SetShouldDetach();
            }
        }

        void Cancel_Click(Button sender)
        {
            this.SetShouldDetach();
        }


        /// <summary>
        /// Ctrl combinations are left unhandled. Backspace deletes the last character, Enter runs
        /// the same path as the OK button and Escape cancels.
        /// </summary>
        protected override bool OnKeyDown(KeyEvent e)
        {
            if (EngineApp.Instance.IsKeyPressed(EKeys.ControlKey))
                return false;

            if (base.OnKeyDown(e))
                return true;

            if (e.Key == EKeys.Back)
            {
                if (editBox != null)
                {
                    if (editBox.Text.Length > 0)
                    {
                        editBox.Text = editBox.Text.Remove(editBox.Text.Length - 1);
                    }
                }
            }

            if (e.Key == EKeys.Return)
            {
                OK_Click(null);
                return true;
            }
            else if (e.Key == EKeys.Escape)
            {
                Cancel_Click(null);
                return true;
            }

            return false;
        }

        protected override bool OnKeyPress(KeyPressEvent e)
        {
            if (EngineApp.Instance.IsKeyPressed(EKeys.ControlKey))
                return false;

            // Character 8 is backspace, which OnKeyDown already handles, so it is not appended.
            // Every other character is added to the edit box, and the event is still reported as
            // unhandled.
            if (e.KeyChar == 8)
            { 
            }
            else if (editBox != null)
            {
                editBox.Text += e.KeyChar;
            }

            return false;
        }
    }
    #endregion

    #region ProfileAdd
    /// <summary>
    /// Dialog for creating a new profile from the entered name.
    /// </summary>
    public class ProfileAdd : Profile
    {
        public ProfileAdd()
        {
            resource = "Gui\\MyGUI\\ProfileAdd.gui";
        }

        public ProfileAdd(string a_name)
            : base(a_name)
        {
            resource = "Gui\\MyGUI\\ProfileAdd.gui";
        }


        /// <summary>
        /// An existing name opens a ProfileExist child and keeps the dialog open; otherwise the
        /// profile is created and made current, and the dialog closes.
        /// </summary>
        protected override bool OK()
        {
            if (HOUserProfileManager.Instance.GetUserProfile(ProfileName) != null)
            {
                Controls.Add(new ProfileExist(ProfileName));
                return false;
            }
            else
            {
                HOUserProfileManager.Instance.CreateUserProfile(ProfileName);
                GameEngineApp.CurrentProfileName = ProfileName;
                return true;
            }
        }
    }
    #endregion

    #region ConfirmSaveWindow
    public class HOConfirmSaveWindow : Control
    {
        Control window;
        string fileName;
        /// <summary>
        /// True only after OK was pressed and the save was requested; Cancel and Escape leave it
        /// false.
        /// </summary>
        public bool Result = false;

        public HOConfirmSaveWindow(string a_fileName)
        {
            fileName = a_fileName;
        }

        protected override void OnAttach()
        {
            base.OnAttach();

            window = ControlDeclarationManager.Instance.CreateControl("Gui\\MyGUI\\HOConfirmSave.gui");
            Controls.Add(window);

            BackColor = new ColorValue(0, 0, 0, 0.75f);
            MouseCover = true;

            ((Button)window.Controls["OK"]).Click += OK_Click;
            ((Button)window.Controls["Cancel"]).Click += Cancel_Click;
        }

        void OK_Click(Button sender)
        {
            Result = true;
            // Saves through the current user profile under the file name given at construction.
            HOUserProfileManager.Instance.CurentUserProfile.SaveGame(fileName);
            this.SetShouldDetach();
        }

        void Cancel_Click(Button sender)
        {
            this.SetShouldDetach();
        }

        protected override bool OnKeyDown(KeyEvent e)
        {
            if (base.OnKeyDown(e))
                return true;

            if (e.Key == EKeys.Escape)
            {
                SetShouldDetach();
                return true;
            }

            return false;
        }
    }
    #endregion

    #region KranWindow
    /// <summary>
    /// Crane control panel: sliding window, two scroll bars for hanger position and a magnet
    /// button.
    /// </summary>
    public class KranWindow : Control
    {
        HOCrane krane = null;
        Control window = null;
        /// <summary>
        /// The position from the layout, kept as the resting spot that the slide-in animation stops
        /// at.
        /// </summary>
        Control.ScaleValue targetVal;
        WindowStatus winStatus;

        protected override void OnAttach()
        {
            base.OnAttach();

            window = ControlDeclarationManager.Instance.CreateControl("Gui\\MyGUI\\ControlWindowBig.gui");
            winStatus = WindowStatus.WindowFadeOn;

            // The window starts at Y = 1, the same height at which the slide-out ends, and OnTick
            // moves it up to targetVal.
            targetVal = window.Position;
            Control.ScaleValue val = targetVal;
            Vec2 pos = val.Value;
            pos.Y = 1;
            val.Value = pos;
            window.Position = val;

            this.Controls.Add(window);

            ((Button)window.Controls["Button"]).Click += new Button.ClickDelegate(MyButton_Click);
            ((Button)window.Controls["Close"]).Click += new Button.ClickDelegate(CloseButton_Click);

            // The crane is looked up by the entity name Krane; when none exists every crane action
            // is skipped and the magnet button closes the window.
            krane = (HOCrane)Entities.Instance.GetByName("Krane");

            /// ScrollBar
            ScrollBar horizScrollBar = (ScrollBar)window.Controls["HorizScroll"];

            if (krane != null)
            {
                horizScrollBar.Value = krane.GetHorizontalValue();
                horizScrollBar.ValueRange = krane.HorizontalLimits;

                // The value is assigned again once the crane's limits are in place as the range.
                horizScrollBar.Value = krane.HorizontalValue;
            }

            // One flag shared by both scroll handlers; it is raised while a handler writes the
            // crane's actual position back into the bar, so the ValueChange that this write raises
            // is ignored.
            bool notHandle = false;

            horizScrollBar.ValueChange += delegate(ScrollBar sender)
            { 
                // Rounds to one decimal by formatting and parsing in the same culture; 3.14159
                // becomes 3.1.
                float newVal = float.Parse(sender.Value.ToString("F1"));					
                
                if (krane != null)
                {
                    if (!notHandle)
                    {
                        float hangerPos = krane.SetHorizontalValue(newVal);

                        // When the crane reached exactly the requested value, the crane's glow
                        // highlight is removed.
                        if (hangerPos == newVal)
                        {
                            GlowTextureManager.Instance.RemoveGlow(krane);
                        }

                        notHandle = true;
                        horizScrollBar.Value = hangerPos;
                        notHandle = false;
                    }
                }
            };


            ScrollBar vertScrollBar = (ScrollBar)window.Controls["VertScroll"];

            if (krane != null)
            {
                vertScrollBar.Value = krane.GetVerticalValue();
                vertScrollBar.ValueRange = krane.VerticalLimits;

                vertScrollBar.Value = krane.VerticalValue;
            }

            notHandle = false;

            vertScrollBar.ValueChange += delegate(ScrollBar sender)
            {
                float newVal = float.Parse(sender.Value.ToString("F1"));

                if (krane != null)
                {
                    if (!notHandle)
                    {
                        float hangerPos = krane.SetVerticalValue(newVal);

                        if (hangerPos == newVal)
                        {
                            GlowTextureManager.Instance.RemoveGlow(krane);
                        }

                        notHandle = true;
                        vertScrollBar.Value = hangerPos;
                        notHandle = false;
                    }
                }
            };

            if (krane != null)
            {
                vertScrollBar.Value = krane.GetVerticalValue();
                // Optional MyVertScroll and MyHorizScroll controls in the layout supply their
                // ranges as the crane's limits.
                if (window.Controls["MyVertScroll"] != null)
                {
                    ScrollBar vertScroll = window.Controls["MyVertScroll"] as ScrollBar;

                    if (vertScroll != null)
                    {
                        krane.SetVerticalLimits(vertScroll.ValueRange.Minimum,
                                                vertScroll.ValueRange.Maximum);
                    }
                }

                if (window.Controls["MyHorizScroll"] != null)
                {
                    ScrollBar horizScroll = window.Controls["MyHorizScroll"] as ScrollBar;

                    if (horizScroll != null)
                    {
                        krane.SetHorizontalLimits(horizScroll.ValueRange.Minimum,
                                                  horizScroll.ValueRange.Maximum);
                    }
                }
            }

            // Unpauses the simulation so that the crane moves while the panel is open.
            EntitySystemWorld.Instance.SystemPauseOfSimulation = false;
        }

        protected override void OnDetach()
        {
            base.OnDetach();

            if (krane != null)
            {
                // Releases whatever the magnet holds when the panel closes.
                krane.ResetMagnetedBody();
            }
        }

        void MyButton_Click(object sender)
        {
            if (krane != null)
            {
                krane.ToggleMagnit(1.0f);
            }
            else
            {
                HideForm();
            }
        }

        void CloseButton_Click(object sender)
        {
            HideForm();
        }

        protected override bool OnKeyDown(KeyEvent e)
        {
            if (base.OnKeyDown(e))
                return true;

            if (e.Key == EKeys.Escape)
            {
                HideForm();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shown starts the slide-out, and Hidden hides the children and detaches; calls made
        /// during the slide-in have no effect.
        /// </summary>
        public void HideForm()
        {
            if (winStatus == WindowStatus.WindowShown)
            {
                winStatus = WindowStatus.WindowFadeOff;
            }
            else if (winStatus == WindowStatus.WindowHidden)
            {
                foreach (Control ctrl in this.Controls)
                    ctrl.Visible = false;

                SetShouldDetach();
            }
        }

        protected override void OnTick(float delta)
        {
            base.OnTick(delta);

            if (winStatus == WindowStatus.WindowFadeOn)
            {
                Control.ScaleValue val = window.Position;
                Vec2 pos = val.Value;

                // Moves up 0.5 per unit of delta; from Y = 1 to a target of 0.4 takes 1.2 units,
                // and any overshoot is clamped to the target.
                pos.Y -= 0.5f * delta;
                if (pos.Y < targetVal.Value.Y)
                { 
                    pos.Y = targetVal.Value.Y;
                    winStatus = WindowStatus.WindowShown;
                }

                val.Value = pos;
                window.Position = val;
            }
            else if (winStatus == WindowStatus.WindowFadeOff)
            {
                Control.ScaleValue val = window.Position;
                Vec2 pos = val.Value;

                pos.Y += 0.5f * delta;
                // Once past Y = 1 the state becomes Hidden, and HideForm is called again so that
                // it detaches.
                if (pos.Y > 1)
                {
                    winStatus = WindowStatus.WindowHidden;
                    HideForm();
                }

                val.Value = pos;
                window.Position = val;
            }

            // Drives the entity world from this control each frame, keeping simulation on while
            // the panel is open.
            if (EntitySystemWorld.Instance != null)
            {
                EntitySystemWorld.Instance.Simulation = true;
                EntitySystemWorld.Instance.Tick();
            }

            if (krane != null)
            {
                krane.Update(delta);

                // Shows the pushed look of the magnet button while it is magnetising and the
                // active look otherwise.
                if (krane.IsMagneting)
                {
                    ((Button)window.Controls["Button"]).PushControl.Visible = true;
                    ((Button)window.Controls["Button"]).PushControl.TopMost = true;
                }
                else
                {
                    ((Button)window.Controls["Button"]).ActiveControl.Visible = true;
                    ((Button)window.Controls["Button"]).ActiveControl.TopMost = true;
                }
            }
        }
    }
    #endregion
}
