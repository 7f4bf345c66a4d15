/*
 * Runs a find-the-objects puzzle: every control whose name starts with "Ninja" is a target, and a
 * left click inside it that passes PixelCollisionDetect hides it. Attaching the window counts the
 * targets and writes a block of notes whose keys all begin with "Ninjas", the stem that Closed
 * removes and completion strikes out. Each hit hands a callback to HOFunctorMgr. That callback
 * recounts the visible targets, rewrites the count note, and completes the puzzle once none are
 * visible.
 */
#region Using Directives
using System;
using System.Drawing.Imaging;
using Engine;
using Engine.MapSystem;
using Engine.EntitySystem;
using Engine.SoundSystem;
using Engine.UISystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.Utils;
using Engine.PhysicsSystem;
using Engine.ResourceManagement;
using Engine.FileSystem;
using Engine.Networking;

using EngineNetwork = Engine.Networking;
using GameEntities;
#endregion Using Directives


namespace Game
{
    public class NinjasWindow : PuzzleTemplate
    {
        public static float SmallSize = 0.018f;
        public static float MiddleSize = 0.022f;
        public static float BigSize = 0.026f;
        public static ColorValue Blue = new ColorValue(0.03f, 0.00f, 1.00f);
        public static ColorValue Brown = new ColorValue(0.62f, 0.00f, 0.00f);
        public static ColorValue Black = new ColorValue(0.00f, 0.00f, 0.00f);

        public static void AddMiddleNote(string a_key, string a_value)
        {
            GameEntities.GameMap.Instance.AddNote(a_key, LanguageManager.Instance.Translate("PuzzleMessages", a_value), MiddleSize, Blue);
        }

        /// <summary>
        /// Writes the count, then " x ", then the translation of a_value from the PuzzleMessages
        /// table, in the small brown style; for example 3 and "ninja" give "3 x " followed by the
        /// translated word.
        /// </summary>
        public static void AddSmallNote(string a_key, string a_value, int a_count)
        {
            GameEntities.GameMap.Instance.AddNote(a_key, a_count.ToString() + " x " + LanguageManager.Instance.Translate("PuzzleMessages", a_value), SmallSize, Brown);
        }

        public static void StrikeoutNotes(string a_key)
        {
            GameEntities.GameMap.Instance.StrikeoutNotes(a_key);
        }

        public static void RemoveNotes(string a_key)
        {
            GameEntities.GameMap.Instance.RemoveNotes(a_key);      
        }

        public NinjasWindow()
        {
            resourceName = "Gui\\MyGUI\\NinjasPuzzle.gui";
        }
        /// <summary>
        /// The resource name is appended to resourcePath and also becomes Name, which OnAttach and
        /// the recount use as the key of the window's root control.
        /// </summary>
        public NinjasWindow(string a_resource)
        {
            resourceName = resourcePath + a_resource;
            Name = a_resource;
        }

        protected override void OnAttach()
        {
            base.OnAttach();

            ShowBG();

            m_extraPos = m_origPos;
            MoveWindow(0.0f);

            int ninjasCount = 0;
            // Targets are counted only by name prefix, so the starting total includes every Ninja
            // control whether or not it is visible.
            foreach (Control c in Controls[Name].Controls)
            {
                if (c.Name.StartsWith("Ninja"))
                {
                    ninjasCount++;
                    c.MouseDown += delegate(Control sender, EMouseButtons button){  
                        Vec2 pos = EngineApp.Instance.MousePosition;
                        // The click must land inside the control's screen rectangle with the left
                        // button before the pixel test runs.
                        if (sender.GetScreenRectangle().IsContainsPoint(pos))
                        {
                            if (button == EMouseButtons.Left)
                            {
                                if (PixelCollisionDetect(sender))
                                {
                                    HideControl(sender);
                                    TestForComplite();
                                }
                            }
                        }
                    };
                }
            }

            AddMiddleNote("Ninjas_0", "\n");
            AddMiddleNote("Ninjas_A", "find_ninjas");
            AddMiddleNote("Ninjas_B", "\n");
            AddSmallNote("Ninjas_C", "ninja", ninjasCount);
        }

        protected override void Closed()
        {
            base.Closed();

            HideBG();

            RemoveNotes("Ninjas");
        }

        protected bool TestForComplite()
        {
            // The count comes from which Ninja controls are still visible, not from a counter, so
            // hidden controls count as found and a control hidden twice is never counted twice.
            GameEntities.HOFunctorMgr.Instance.AddFunctor(0.75f, new Func(delegate(object arg)
            {
                int ninjasCount = 0;
                bool allFound = true;
                foreach (Control c in Controls[Name].Controls)
                {
                    if (c.Name.StartsWith("Ninja"))
                    {
                        if (c.Visible)
                        {
                            allFound = false;
                            ninjasCount++;
                        }
                    }
                }
                // Rewrites the "Ninjas_C" note with the number of targets still visible.
                AddSmallNote("Ninjas_C", "ninja", ninjasCount);

                if (allFound)
                {
                    StrikeoutNotes("Ninjas");
                    PuzzleComplete();
                }

                return 0.0f;
            }), this);

            return false;
        }

        protected override void OnTick(float delta)
        {
            base.OnTick(delta);
        }
    }
}
