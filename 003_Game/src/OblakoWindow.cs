/*
 * Gives a panel for steering a cloud entity named "Oblako_0" over the map. On attach the panel
 * starts at Y 1 and slides to its declared position; HideForm slides it back before it detaches.
 * Direction buttons set bits in oblakoMove while they are held, and OnTick moves the cloud in X
 * and Y inside fixed bounds. The rain button shows a rain particle for five seconds, and during
 * that time each tick calls doAction on "badtree" objects inside the rain's bounds. The lightning
 * button flashes for one second and lights "Fakel" objects hit by a downward ray. Every OnTick
 * also ticks the entity world itself.
 */
using System;

using Engine;
using Engine.EntitySystem;
using Engine.UISystem;
using Engine.MathEx;
using Engine.MapSystem;  

using GameEntities;

namespace Game
{
    public class OblakoWindow : Engine.UISystem.Control
    {
        /// <summary>
        /// The cloud, looked up by name on attach. While it is null, moving, rain and lightning
        /// have no effect.
        /// </summary>
        GameEntities.HOCollected Oblako = null; 
        /// <summary>
        /// The window position from the declaration, where the slide-in stops.
        /// </summary>
        Engine.UISystem.Control.ScaleValue targetVal;
        Engine.UISystem.Control window = null;
        /// <summary>
        /// Slide state: FadeOn, then Shown, then FadeOff after HideForm, then Hidden, and then
        /// detach.
        /// </summary>
        WindowStatus winStatus;
        /// <summary>
        /// True while the rain particle is shown. It turns on the tree checks in OnTick.
        /// </summary>
        bool isRain = false;
        /// <summary>
        /// Flag values, so several directions can be held at once. For example, Up | Left = 6 moves
        /// the cloud diagonally.
        /// </summary>
        enum OblakoMove
        {
            None = 0,
            Down = 1,
            Up = 2,
            Left = 4,
            Right = 8
        };
        OblakoMove oblakoMove = OblakoMove.None;

        protected override void OnAttach()
        {
             base.OnAttach();             

            window = Engine.UISystem.ControlDeclarationManager.Instance.CreateControl("Gui\\MyGUI\\Oblako.gui");             

            winStatus = WindowStatus.WindowFadeOn;

            targetVal = window.Position;
            ScaleValue startVal = targetVal;
            Engine.MathEx.Vec2 v = startVal.Value; 
            // The window starts at Y 1, and OnTick moves it up to targetVal's Y.
            v.Y = 1;
            startVal.Value = v;
            window.Position = startVal;

            Controls.Add(window);

            ((Button)window.Controls["buttonDOWN"]).MouseDown += delegate(Control sender, EMouseButtons button)
            {
                // Pressing adds a bit. Releasing any direction button clears every bit, so letting
                // go of one of two held buttons stops both.
                oblakoMove |= OblakoMove.Down;
            };
            ((Button)window.Controls["buttonUP"]).MouseDown += delegate(Control sender, EMouseButtons button)
            {
                oblakoMove |= OblakoMove.Up;
            };
        
            ((Button)window.Controls["buttonLEFT"]).MouseDown += delegate(Control sender, EMouseButtons button)
            {
                oblakoMove |= OblakoMove.Left;
            };
            ((Button)window.Controls["buttonRIGHT"]).MouseDown += delegate(Control sender, EMouseButtons button)
            {
                oblakoMove |= OblakoMove.Right;
            };

            ((Button)window.Controls["buttonDOWN"]).MouseUp += new Engine.UISystem.Control.MouseButtonDelegate(DirectionButton_Up);
            ((Button)window.Controls["buttonUP"]).MouseUp += new Engine.UISystem.Control.MouseButtonDelegate(DirectionButton_Up);
            ((Button)window.Controls["buttonLEFT"]).MouseUp += new Engine.UISystem.Control.MouseButtonDelegate(DirectionButton_Up);
            ((Button)window.Controls["buttonRIGHT"]).MouseUp += new Engine.UISystem.Control.MouseButtonDelegate(DirectionButton_Up);

            ((Button)window.Controls["buttonRain"]).Click += new Button.ClickDelegate(RainButton_Click);
            ((Button)window.Controls["buttonMolnia"]).Click += new Button.ClickDelegate(MolniaButton_Click);
            ((Button)window.Controls["Close"]).Click += new Button.ClickDelegate(CloseButton_Click);

            // The cast expects the entity named "Oblako_0" to be an HOCollected. Its "Shadow" mesh
            // is shown while the panel is open and hidden again by HideForm.
            Oblako = (GameEntities.HOCollected)Entities.Instance.GetByName("Oblako_0");
            if (Oblako != null)
            {
                MapObjectAttachedObject mesh = Oblako.GetAttachedMeshByAlias("Shadow");
                if (mesh != null) mesh.Visible = true;
            }
            
            // Simulation is turned on both here and in OnCreate, so the world runs while the panel
            // is up.
            EntitySystemWorld.Instance.Simulation = true;

        }

        protected override bool OnCreate()
        {
            bool Ret = base.OnCreate();
            EntitySystemWorld.Instance.Simulation = true;
            return Ret; 
        }
        void MyButton_Click(Control sender)
        {
          HideForm();

          EntitySystemWorld.Instance.ResetExecutedTime();

        }
       
        void RainButton_Click(Control sender)
        {
            if (Oblako != null)
            {
                // Only an attached object with alias "Rain" that is a particle is used. Any other
                // attached type is ignored.
                MapObjectAttachedObject attachedParticle = Oblako.GetAttachedObjectByAlias("Rain");
                if (attachedParticle != null)
                {
                    MapObjectAttachedParticle rain = attachedParticle as MapObjectAttachedParticle;              
                    if (rain != null)
                    {
                        rain.Visible = true;
                        isRain = true;
                        // 5 s after the last press the rain is hidden and isRain cleared. isRain
                        // only ever becomes true inside this null-checked branch.
                        HOFunctorMgr.Instance.RemoveFunctor(rain);
                        // The timer carries rain as its argument, which is what the RemoveFunctor
                        // call above is given.
                        HOFunctorMgr.Instance.AddFunctor(5, (object arg) =>
                        {
                            rain.Visible = false;
                            isRain = false;
                            return 0;

                        }, rain);  
                    }
                }
            }            
        }

        void MolniaButton_Click(Control sender)
        {
            if (Oblako != null)
            {
                MapObjectAttachedObject attachedParticle = Oblako.GetAttachedObjectByAlias("Molnia");
                if (attachedParticle != null)
                {
                    MapObjectAttachedParticle lightning = attachedParticle as MapObjectAttachedParticle;
                    if (lightning != null)
                    {
                        lightning.Visible = true;
                        // Unlike rain, no earlier timer is removed first, so each press adds
                        // another one-second hide timer.
                        HOFunctorMgr.Instance.AddFunctor(1, (object arg) =>
                        {
                            lightning.Visible = false;
                            return 0;
                        }, null);  
                        // The ray starts at the cloud and points straight down along the direction
                        // vector (0, 0, -100).
                        Ray ray = new Ray();
                        ray.Origin = Oblako.Position;
                        ray.Direction = new Vec3(0, 0, -100);
                        Map.Instance.GetObjects(ray, (obj, scale) =>
                            {
                                if (obj != null)
                                {
                                    // Only objects named "Fakel..." that have a "Fire" attachment
                                    // are lit. Those that are also HOCollected get Status 1 and
                                    // then doAction.
                                    if (obj.Name.StartsWith("Fakel"))
                                    {
                                        MapObjectAttachedObject Flame = obj.GetAttachedObjectByAlias("Fire");
                                        if (Flame != null)
                                        {
                                            Flame.Visible = true;
                                            HOCollected fakel = obj as HOCollected;
                                            if (fakel != null)
                                            {
                                                fakel.Status = 1;
                                                fakel.doAction();
                                            }
                                        }
                                    }
                                }
                                return obj != null;
                            });
                        
                    }
                }
            }
        }

        void DirectionButton_Up(Control sender, EMouseButtons button)
        {
            // Clears every direction bit, not just the one for the released button.
            oblakoMove = OblakoMove.None;
        }

        void CloseButton_Click(Control sender)
        {
            HideForm();
        }

        protected override bool OnKeyDown(KeyEvent e)
        {
            if (base.OnKeyDown(e))
                return true;

            if (e.Key == EKeys.F8)
            {                
                    // F8 turns the world simulation on or off while the panel is open.
                    EntitySystemWorld.Instance.Simulation = !EntitySystemWorld.Instance.Simulation;
                    return true;                
            }
            if (e.Key == EKeys.Escape)
            {
                HideForm();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Works in two steps. When the panel is shown, it only starts the slide-out. OnTick calls
        /// it again once the panel has passed Y 1, and then it hides the children and detaches. A
        /// call during either slide leaves the state unchanged, but the shadow mesh is hidden on
        /// every call.
        /// </summary>
        public void HideForm()
        {


            if (winStatus == WindowStatus.WindowShown)
            {
                winStatus = WindowStatus.WindowFadeOff;

            }
            else
                if (winStatus == WindowStatus.WindowHidden)
                {
                    foreach (Engine.UISystem.Control control in Controls)
                    {
                        control.Visible = false;
                    }
                    SetShouldDetach();
                }
            if (Oblako != null)
            {
                MapObjectAttachedMesh Shadow = Oblako.GetAttachedMeshByAlias("Shadow");
                if (Shadow != null) Shadow.Visible = false;
            }
        }


        /// <summary>
        /// Each frame runs in this order: cloud movement, rain checks, panel slide, then a tick of
        /// the entity world.
        /// </summary>
        protected override void OnTick(float delta)
        {
            base.OnTick(delta);
            {
                if (Oblako != null)
                {
                    if (oblakoMove != OblakoMove.None)
                    {
                        Vec3 newPos = Oblako.Position;
                        // The cloud moves 10 units per second, so a delta of 0.1 moves it 1 unit.
                        // Down and Up change X, Left and Right change Y, and opposite buttons
                        // cancel each other.
                        float deltaSpeed = 10;
                        if ((oblakoMove & OblakoMove.Down) == OblakoMove.Down)
                        {
                            newPos.X -= delta * deltaSpeed;
                        }
                        if ((oblakoMove & OblakoMove.Up) == OblakoMove.Up)
                        {
                            newPos.X += delta * deltaSpeed;
                        }
                        if ((oblakoMove & OblakoMove.Left) == OblakoMove.Left)
                        {
                            newPos.Y += delta * deltaSpeed;
                        }
                        if ((oblakoMove & OblakoMove.Right) == OblakoMove.Right)
                        {
                            newPos.Y -= delta * deltaSpeed;
                        }
                       
                            // The cloud is kept inside X -10 to 16 and Y -25 to -10. For example,
                            // a Y of -9.5 becomes -10.
                            if (newPos.X > 16) newPos.X = 16;
                            if (newPos.X < -10) newPos.X = -10;
                            if (newPos.Y > -10) newPos.Y = -10;
                            if (newPos.Y < -25) newPos.Y = -25;
                      
                        Oblako.Position = newPos;
                    }
                }

            }
            if (isRain)
            {
                // Oblako is set here, because isRain only becomes true inside RainButton_Click's
                // non-null branch.
                MapObjectAttachedObject attachedParticle = Oblako.GetAttachedObjectByAlias("Rain");
                if (attachedParticle != null)
                {
                    MapObjectAttachedParticle rain = attachedParticle as MapObjectAttachedParticle;
                    if (rain != null)
                    {
                        if (rain.SceneNode != null)
                        {
                            Bounds rainBounds = rain.SceneNode.GetWorldBounds();
                            // This runs every frame while it rains, so a "badtree" that stays
                            // under the rain gets doAction again on each tick.
                            Map.Instance.GetObjects(rainBounds, (obj) =>
                            {
                                if (obj != null)
                                {
                                    if (obj.Name.StartsWith("badtree"))
                                    {
                                        HOCollected tree = obj as HOCollected;
                                        if (tree != null)
                                        {
                                            tree.doAction();
                                        }
                                    }
                                }
                            });
                        }
                    }
                }
            }

            if (winStatus == WindowStatus.WindowFadeOn)
            {
                 ScaleValue pos = window.Position;
                 Vec2 v = pos.Value; 
                 // The panel slides 0.5 units per second. From Y 1 to a target of 0.3 takes 1.4
                 // seconds.
                 v.Y -= 0.5f * delta;
                if (v.Y < targetVal.Value.Y)
                {
                    // Snapping to the target keeps the panel from overshooting its declared
                    // position.
                    v.Y = targetVal.Value.Y;
                    winStatus = WindowStatus.WindowShown;
                }

                pos.Value = v;
                window.Position = pos;
            }
            else if (winStatus == WindowStatus.WindowFadeOff)
            {
                ScaleValue pos = window.Position;
                Vec2 v = pos.Value; 
                v.Y += 0.5f * delta;
                // Past Y 1 the state becomes Hidden and HideForm detaches the panel. The position
                // is still written for this frame.
                if (v.Y > 1)
                {
                    winStatus = WindowStatus.WindowHidden;
                    HideForm();
                }
                pos.Value = v;
                window.Position = pos;
            }
            // The world is ticked from this control every frame, whatever the panel's state.
            if (EntitySystemWorld.Instance != null)
                EntitySystemWorld.Instance.Tick();
        }

    }
}
