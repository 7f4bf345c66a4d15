/*
 * Memory puzzle that replays a melody and then asks the player to press the same note buttons in
 * the same order. The layout's Text holds the expected sequence as space-separated button names,
 * and the Start button's click sound sets the replay length, split evenly between the notes.
 * Start_Click resets progress and arms the replay, OnTick lights each note button in turn and
 * re-enables Start after a cool-down, and Note_Click checks each press against notes[currentNote].
 * The sequence ends in PuzzleComplete, or in a ResetButton after the first mistake. Reset detaches
 * the window and posts a screen message naming its resource.
 */
#region Using Directives

using System;
using Engine;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.UISystem;
using Engine.FileSystem;
using Engine.SoundSystem;
using GameEntities;

#endregion

namespace Game
{
    public class MusicWindow : PuzzleTemplate
    {
        /// <summary>
        /// notes is the expected sequence of button names. currentNote indexes the next one to
        /// press, and active gates Note_Click.
        /// </summary>
        string[] notes = null;
        string name = null;
        int currentNote = 0;
        bool active = false;

        //=========================================================================================
        public MusicWindow(string a_name)
        {
            resourceName = resourcePath + a_name;
            name = a_name;
        }

        //=========================================================================================
        protected override void OnAttach()
        {
            base.OnAttach();

            if (string.IsNullOrEmpty(Name) == false)
            {
                foreach (Control control in Controls[Name].Controls)
                {
                    if (control.Name.StartsWith("Note") == true)
                    {
                        Button button = control as Button;
                        if (button != null)
                        {
                            button.Click += new Button.ClickDelegate(Note_Click);
                        }
                    }
                }

                ((Button)window.Controls["Start"]).Click += new Button.ClickDelegate(Start_Click);

                // Each entry must equal a note button's Name, since Note_Click compares presses
                // against Name.
                notes = window.Text.Split(' ');

                string startSound = ((Button)window.Controls["Start"]).SoundClick;
                // A noteIndex at or beyond notes.Length keeps OnTick's replay idle. It is raised
                // to notes.Length below whenever a start sound is set.
                noteIndex = 1;
                if (notes != null && notes.Length > 0 && !string.IsNullOrEmpty(startSound))
                {
                    // Create the sound.
                    Sound sound = SoundWorld.Instance.SoundCreate(startSound, SoundMode.Mode3D);
                    if (sound != null && sound.Length > 0)
                    {
                        // The sound is split evenly between notes: a 6-second sound over 3 notes
                        // gives 2 seconds per note. Without a sound of positive length, timeStep
                        // and timeAll stay 0.
                        timeStep = sound.Length / notes.Length;
                        timeAll = sound.Length;
                    }

                    noteIndex = notes.Length;
                }
            }
        }

        //=========================================================================================
        protected virtual void Start_Click(object sender)
        {
            // active is set before the cool-down check, so note presses are accepted even when a
            // new replay is refused.
            active = true;

            if (Time < NextTime)
                return;

            Button button = sender as Button;
            if (button == null)
                return;

            button.Enable = false;
            // Start stays disabled until Time passes NextTime, one sound length later, and OnTick
            // re-enables it.
            NextTime = Time + timeAll;
            currentNote = 0;

            ShowControl(Name + "\\Info");
            HideControl(Name + "\\Hand");
            ShowControl(Name + "\\Hand2");

            // Zeroing time and noteIndex starts OnTick's highlight replay from the first note.
            time = 0;
            noteIndex = 0;
        }
        //=========================================================================================
        protected virtual void Note_Click(object sender)
        {
            if (!active)
                return;

            Button button = sender as Button;
            if (button == null)
                return;

            // No bounds check is needed here. Once currentNote reaches notes.Length,
            // TestForComplite clears active and the guard above stops further presses.
            if (button.Name == notes[currentNote])
            {
                currentNote++;
                TestForComplite();
            }
            else
            {
                // A wrong press ends the attempt until Start is used again, which resets
                // currentNote to 0.
                active = false;
                HideControl(Name + "\\Info");
                ShowControl(Name + "\\ResetButton");
            }
        }

        protected override void Reset()
        {
            base.Reset();
            // Detaches this window, then posts a screen message carrying the resource name given
            // to the constructor.
            SetShouldDetach();
            GameMap.Instance.AddScreenMessage("wnd:MusicPuzzle " + name);
        }

        //=========================================================================================
        protected bool TestForComplite()
        {
            if (currentNote >= notes.Length)
            {
                active = false;
                // Completion is signalled only through PuzzleComplete, and the method returns
                // false in every case.
                PuzzleComplete(1.0f);
            }

            return false;
        }

        private float time = 0.0f;
        private float timeStep = 0.0f;
        private float timeAll = 0.0f;
        private int noteIndex = 0;
        private float NextTime = 0;

        //=========================================================================================
        protected override void OnTick(float delta)
        {
            base.OnTick(delta);

            Button startBtn = (Button)window.Controls["Start"];
            if (startBtn != null)
            {
                // NextTime < Time marks the end of the cool-down that Start_Click set.
                if (!startBtn.Enable && NextTime < Time)
                {
                    startBtn.Enable = true;
                }
            }

            if (notes != null)
            {
                // During the replay each note button shows its pressed look (Push, or Over when
                // there is no Push) while time is below the end of its slot. It is then restored
                // and noteIndex moves on. With 2-second slots, note 0 is lit until time reaches 2
                // and note 1 until 4.
                if (noteIndex < notes.Length)
                {
                    time += delta;
                    // Once the whole sound length has passed, the current note is restored and
                    // noteIndex jumps to the end, stopping the replay.
                    if (time > timeAll)
                    {
                        ((Button)window.Controls[notes[noteIndex]]).ActiveControl.Visible = true;
                        ((Button)window.Controls[notes[noteIndex]]).DefaultControl.Visible = true;

                        if (((Button)window.Controls[notes[noteIndex]]).PushControl != null)
                        {
                            ((Button)window.Controls[notes[noteIndex]]).PushControl.Visible = false;
                        }
                        else if (((Button)window.Controls[notes[noteIndex]]).OverControl != null)
                        {
                            ((Button)window.Controls[notes[noteIndex]]).OverControl.Visible = false;
                        } 
                        
                        noteIndex = notes.Length;
                    }
                    else if (time < (noteIndex + 1) * timeStep)
                    {
                        ((Button)window.Controls[notes[noteIndex]]).ActiveControl.Visible = false;
                        ((Button)window.Controls[notes[noteIndex]]).DefaultControl.Visible = false;

                        if (((Button)window.Controls[notes[noteIndex]]).PushControl != null)
                        {
                            ((Button)window.Controls[notes[noteIndex]]).PushControl.Visible = true;
                        }
                        else if (((Button)window.Controls[notes[noteIndex]]).OverControl != null)
                        {
                            ((Button)window.Controls[notes[noteIndex]]).OverControl.Visible = true;
                        } 
                    }
                    else
                    {
                        ((Button)window.Controls[notes[noteIndex]]).ActiveControl.Visible = true;
                        ((Button)window.Controls[notes[noteIndex]]).DefaultControl.Visible = true;

                        if (((Button)window.Controls[notes[noteIndex]]).PushControl != null)
                        {
                            ((Button)window.Controls[notes[noteIndex]]).PushControl.Visible = false;
                        } 
                        else if (((Button)window.Controls[notes[noteIndex]]).OverControl != null)
                        {
                            ((Button)window.Controls[notes[noteIndex]]).OverControl.Visible = false;
                        } 
                        
                        noteIndex++;
                    }
                }
            }
        }
    }
}
