/*
 * Rotating-tile puzzle: each child of the named layout control whose name begins with "Part"
 * starts turned by a random multiple of 90 degrees. Left and right clicks turn a part by +90 or
 * -90 degrees with a short animation. Each part's current angle lives in its UserData as a boxed
 * float, which the attach code, the animation functor and the completion check all share. When a
 * turned part's animation ends, a full turn is folded back to 0 and the puzzle completes once
 * every part reads exactly 0.
 */
#region Using Directives

using System;
using Engine;
using Engine.MathEx;
using Engine.EntitySystem;
using Engine.UISystem;
using GameEntities;

#endregion

namespace Game
{
    public class FreskaWindow : PuzzleTemplate
    {
        //=========================================================================================
        public FreskaWindow(string a_resource)
        {
            resourceName = resourcePath + a_resource;
        }

        //=========================================================================================
        protected override void OnAttach()
        {
            base.OnAttach();

            // The first pass sets the random start angles. The second pass wires the click
            // handlers, so every part already holds a float before any click can arrive.
            foreach (Control control in Controls[Name].Controls)
            {
                if (control.Name.StartsWith("Part") == true)
                {
                    // UserData must hold a float before RotatePart unboxes it with a (float) cast.
                    // Next(4) gives 0 to 3, so the start angle is 0, 90, 180 or 270.
                    control.UserData = 0.0f;
                    RotatePart(control, (World.Instance.Random.Next(4)*90.0f));
                }
            }

            foreach (Control control in Controls[Name].Controls)
            {
                if (control.Name.StartsWith("Part") == true)
                {
                    control.MouseDown += delegate(Control sender, EMouseButtons button)
                    {
                        Vec2 point = EngineApp.Instance.MousePosition;

                        // The hit test uses this window's rectangle, not the part's, so a press
                        // only counts while the pointer is inside the puzzle window.
                        if (GetScreenRectangle().IsContainsPoint(point))
                        {
                            // RotatePartSmoothly disables a part for the length of its turn, so a
                            // second click cannot start an overlapping animation on it.
                            if ((button == EMouseButtons.Left)&&(sender.Enable))
                            {
                                RotatePartSmoothly(sender, 90.0f);
                                GameEngineApp.Instance.ControlManager.PlaySound("HO/Sounds/main_rock_logic.ogg");
                            }
                            else if ((button == EMouseButtons.Right)&&(sender.Enable))
                            {
                                RotatePartSmoothly(sender, -90.0f);
                                GameEngineApp.Instance.ControlManager.PlaySound("HO/Sounds/main_rock_logic.ogg");
                            }
                        }
                    };
                }
            }
        }

        //=========================================================================================
        private void RotatePart(Control sender, float a_angle)
        {
            Rect screenR = sender.GetScreenRectangle();
            // The pivot is the centre of the part's on-screen rectangle, recomputed on every call.
            Vec2 pos = 0.5f * (screenR.Minimum + screenR.Maximum);
            sender.UserData = (float)sender.UserData + a_angle;
          
            // Folding happens before Rotate, so the part is drawn at the folded angle. A 270 start
            // plus a later +90 therefore shows as 0, not 360.
            RecalcAngle(sender);

            (sender as ControlEx).Rotate((float)sender.UserData, pos);
        }

        private void RotatePartSmoothly(Control sender, float a_angle)
        {
            // destAngle is fixed here from the angle before the turn, and the functor clamps to
            // it. The final stored value is therefore an exact multiple of 90 even though the
            // steps are fractional.
            float destAngle = (float)sender.UserData + a_angle;
            float angle = (float)sender.UserData;
            // The part is re-enabled only by the functor's final step, once destAngle is reached.
            sender.Enable = false;
            
            HOFunctorMgr.Instance.AddFunctor(0.0001f, delegate(object arg)
                {
                    float time = 0.0001f;

                    // Each call advances by three times the requested turn per unit of
                    // Entity.TickDelta. A +90 turn moves 270 degrees per unit of tick time until
                    // it passes destAngle and is clamped.
                    angle += a_angle * 3 * Entity.TickDelta;

                    if (a_angle > 0)
                    {
                        if (angle > destAngle)
                        {
                            angle = destAngle;
                            time = 0.0f;
                            sender.Enable = true;
                        }
                    }
                    else
                    {
                        if (angle < destAngle)
                        {
                            angle = destAngle;
                            time = 0.0f;
                            sender.Enable = true;
                        }
                    }

                    Rect screenR = sender.GetScreenRectangle();
                    Vec2 pos = 0.5f * (screenR.Minimum + screenR.Maximum);
                    sender.UserData = angle;

                    (sender as ControlEx).Rotate((float)sender.UserData, pos);
                    
                    // Only on the final step is the part's angle folded and completion checked.
                    // The functor returns 0.0001 while turning and 0 on that step.
                    if(time == 0.0f)
                    {
                        RecalcAngle(sender);
                        TestForComplite();
                    }

                    return time;
                }, this);
        }

        private void RecalcAngle(Control sender)
        {
            float curAngle = (float)sender.UserData;
            // Finished angles run from -270 to 270 plus the full turns 360 and -360, so only full
            // turns are reset here. -90 and 270 stay distinct values, and only 0 counts as solved.
            if (curAngle >= 359)
            {
                curAngle = 0;
            }
            if (curAngle <= -359)
            {
                curAngle = 0;
            } 
            sender.UserData = curAngle;
        }

        //=========================================================================================
        protected bool TestForComplite()
        {
            bool complete = true;

            foreach (Control control in Controls[Name].Controls)
            {
                if (control.Name.StartsWith("Part") == true)
                {
                    // Exact comparison works because finished turns are clamped to multiples of
                    // 90, and full turns are written back as 0.
                    if ((float)control.UserData != 0.0f)
                    {
                        complete = false;
                    }
                }
            }

            if (complete)
            {
                PuzzleComplete();
            }

            return complete;
        }

        //=========================================================================================
        protected override void OnTick(float delta)
        {
            base.OnTick(delta);
        }
    }
}
