/*
 * Runs an ordering puzzle in which the "Part" controls must be clicked in numeric order, starting
 * with Part1. A correct click disables that part and queues a MoveTask that glides it to the
 * Helper1 control. That task's finish callback queues a second glide to Helper2, after which the
 * part is hidden and counted. OnTick advances the queued tasks every frame through two lists that
 * swap roles, so callbacks can add tasks while a list is being walked. A wrong click swaps the
 * Info panel for a reset button, and the next click on any part calls Reset.
 */
#region Using Directives

using System.Collections.Generic;
using Engine;
using Engine.UISystem;
using Engine.MathEx;
#endregion Using Directives


namespace Game
{
    public class KosmonaftWindow : PuzzleTemplate
    {
        /// <summary>
        /// Two task lists used in turn: OnTick walks one, while tasks still running and any task
        /// queued by a finish callback go into the other, so no list is changed during its own
        /// foreach.
        /// </summary>
        protected List<MoveTask>[] tasks = new List<MoveTask>[2] { new List<MoveTask>(), new List<MoveTask>() };
        private int _currentIndex = 0;
        /// <summary>
        /// Number of the part the player must click next; "Part" + currentNumber is compared with
        /// the clicked control's name.
        /// </summary>
        private int currentNumber = 1;
        /// <summary>
        /// Count of parts that have finished both glides; TestForComplite compares it with six.
        /// </summary>
        private int landedNumber = 0;

        public KosmonaftWindow()
        {
            resourceName = "Gui\\MyGUI\\KosmonaftPuzzle.gui";
        }

        public delegate void TaskFinished(Control control);


        /// <summary>
        /// Glides one control toward a fixed target position at a constant speed, one Process call
        /// per tick, and runs an optional callback once on arrival.
        /// </summary>
        public class MoveTask
        {
            private Vec2 targetPosition;
            private bool enabled = true;
            private Control control = null;
            private TaskFinished taskFinished = null;


            public MoveTask(Control a_control, Vec2 a_position, TaskFinished func)
            {
                this.control = a_control;
                this.targetPosition = a_position;
                this.taskFinished = func;
            }


            public MoveTask(Control a_control, Control a_targetControl, TaskFinished func)
            {
                this.control = a_control;
                // The target is the helper's position minus half of the moving control's own size.
                this.targetPosition = a_targetControl.Position.Value - (a_control.Size.Value * 0.5f);
                this.taskFinished = func;
            }


            /// <summary>
            /// Returns true while the task should stay queued and false once the control has
            /// arrived.
            /// </summary>
            public bool Process(float delta)
            {
                Control.ScaleValue cpos = control.Position;
                Vec2 pos = cpos.Value;
                Vec2 diff = targetPosition - pos;
                Vec2 normDiff = diff.GetNormalize();
                float speed = 150.0f;

                // Snaps when this tick's step would pass the target. Example: with 2 units left
                // and delta 0.016, the step is 2.4, so the control lands exactly on the target and
                // the callback fires.
                if ((normDiff * delta * speed).LengthFast() > diff.LengthFast())
                {
                    pos = targetPosition;
                    enabled = false;
                    if (taskFinished != null)
                        taskFinished(control);
                }
                else
                {
                    pos += normDiff * delta * speed;
                }

                cpos.Value = pos;
                control.Position = cpos;

                return enabled;
            }
        }


        protected override void OnAttach()
        {
            base.OnAttach();

            foreach (Control c in Controls[Name].Controls)
            {
                if (c.Name.StartsWith("Part"))
                {
                    c.MouseDown +=  delegate(Control sender, EMouseButtons button) {
                        // After a wrong click the Info panel is hidden, so any click on a part
                        // while it stays hidden starts Reset instead of counting as a move.
                        if (!Controls[Name + "\\Info"].Visible)
                        {
                            Reset();
                            return;
                        }

                        if(MouseLeftClickTest(sender, button)){
                            // A part is disabled as soon as its glide starts, so clicking it again
                            // during or after the glide does nothing.
                            if (sender.Enable)
                            {
                                if (sender.Name == "Part" + currentNumber)
                                {
                                    // Added from the mouse event into the list the next OnTick
                                    // walks. The nested callback runs inside OnTick after the
                                    // lists have swapped, so the Helper2 glide lands in the list
                                    // for the following tick.
                                    tasks[_currentIndex].Add(new MoveTask(sender, Controls[Name].Controls["Helper1"], delegate(Control arg)
                                    {
                                        tasks[_currentIndex].Add(new MoveTask(sender, Controls[Name].Controls["Helper2"], delegate(Control arg1)
                                        {
                                            HideControl(sender);
                                            TestForComplite();
                                        }));
                                    }));

                                    sender.Enable = false;
                                    ++currentNumber;
                                }
                                else
                                {
                                    GameEngineApp.Instance.ControlManager.PlaySound("HO/Sounds/main_logic_bad.ogg");
                                    HideControl(Name + "\\Info");
                                    ShowControl(Name + "\\ResetButton");
                                    Controls[Name + "\\ResetButton"].Enable = true;

                                    Button btn = Controls[Name + "\\ResetButton\\ResetButton"] as Button;
                                    if (btn != null)
                                        btn.Enable = true;
                                }
                            }
                        }
                    };
                }
            }
        }


        /// <summary>
        /// In easy mode this restores the Info panel and disables the reset control so play can go
        /// on. Otherwise it calls SetShouldDetach and posts a screen message for the puzzle.
        /// currentNumber and landedNumber are left as they are.
        /// </summary>
        protected override void Reset()
        {
            Button btn = Controls[Name + "\\ResetButton\\ResetButton"] as Button;
            if (btn != null)
                btn.Enable = false;

            if (GameEngineApp.Instance.EasyMode)
            {
                HideControl(Name + "\\ResetButton");
                ShowControl(Name + "\\Info");
                Controls[Name + "\\ResetButton"].Enable = false;
            }
            else
            {
                SetShouldDetach();
                GameEntities.GameMap.Instance.AddScreenMessage("wnd:KosmonaftPuzzle");
            }
        }


        /// <summary>
        /// Called as each part finishes gliding; the puzzle completes when the sixth part has
        /// landed.
        /// </summary>
        protected bool TestForComplite()
        {
            if (++landedNumber == 6)
            {
                PuzzleComplete(2.0f);
            }

            return false;
        }

        protected override void OnTick(float delta)
        {
            base.OnTick(delta);

            if (!enabled)
                return;

            // The list filled since the last tick is walked now. Flipping _currentIndex first
            // makes every Add during this tick, including those from finish callbacks, go to the
            // other list.
            int processingIndex = _currentIndex;
            _currentIndex ^= 1;
            foreach (MoveTask task in tasks[processingIndex])
            {
                if (task.Process(delta))
                {
                    tasks[_currentIndex].Add(task);
                }
            }
            // Tasks still running were copied to the other list, so clearing drops only the
            // finished ones.
            tasks[processingIndex].Clear();
        }
    }
}
