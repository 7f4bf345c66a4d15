/*
 * Implements a rotating-ring puzzle window. OnAttach finds ring buttons by name, gives each ring
 * the four gem controls nearest its button, links rings that share gems, records the starting
 * colour layout as the goal and then scrambles the rings with instant random turns. A click on a
 * ring button turns its gems one slot forward, and a left or right mouse-up over the button turns
 * them one slot back, each over half a second and only while no ring is moving. Each tick advances
 * the rings; when any turn ends, every ring is checked and PuzzleComplete is called if all match.
 */
namespace Game
{
    using Engine;
    using Engine.MathEx;
    using Engine.UISystem;
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    public class SeifWindow : PuzzleTemplate
    {
        protected const float RING_SPEED = 10f;
        public const int NumDimondsInRing = 4;
        /// <summary>
        /// Holds one entry per control whose name contains strelka in any case; it is filled in
        /// OnAttach.
        /// </summary>
        private List<QuaterRing> _rings = new List<QuaterRing>();

        public SeifWindow()
        {
            this.resourceName = @"Gui\MyGUI\SeifPuzzle.gui";
        }

        public SeifWindow(string a_resource)
        {
            this.resourceName = a_resource;
        }

        /// <summary>
        /// A click turns the ring forward through its slot order over 0.5 seconds.
        /// </summary>
        private void ButtonClick(Button sender)
        {
            this.DoRotate(sender, true);
        }

        /// <summary>
        /// The release counts only if the pointer is still over the button, and it turns the ring
        /// backward. If Click and MouseUp both fire for one press, whichever runs first starts the
        /// turn, and DoRotate refuses the other because a ring is then rotating.
        /// </summary>
        private void ButtonMouseUp(Control sender, EMouseButtons button)
        {
            if (sender.GetScreenRectangle().IsContainsPoint(EngineApp.Instance.MousePosition))
            {
                Button senderButton = sender as Button;
                if ((senderButton != null) && ((button == EMouseButtons.Left) || (button == EMouseButtons.Right)))
                {
                    this.DoRotate(senderButton, false);
                }
            }
        }

        /// <summary>
        /// Finds the ring owned by sender while checking every ring. A turn starts only when no
        /// ring is rotating, so gems in shared slots are never moved by two rings at once.
        /// </summary>
        private void DoRotate(Button sender, bool clockWise)
        {
            QuaterRing ring = null;
            bool noneRotating = true;
            foreach (QuaterRing candidate in this._rings)
            {
                if (candidate.Button == sender)
                {
                    ring = candidate;
                }
                noneRotating &= !candidate.IsRotating;
            }
            if (noneRotating && (ring != null))
            {
                ring.Rotate(0.5f, clockWise);
            }
        }

        /// <summary>
        /// Scrambles the solved layout: each ring, from last to first, gets 1 or 2 instant turns in
        /// one random direction. Next(1, 3) excludes 3.
        /// </summary>
        private void GeneratePuzzle()
        {
            int index = this._rings.Count;
            Random random = new Random();
            while (index-- > 0)
            {
                int turns = random.Next(1, 3);
                bool clockWise = random.Next(2) == 1;
                while (turns-- > 0)
                {
                    // A duration of 0 with a tick of 0.0001 makes OnTick finish at once, which
                    // snaps the gems to their next slots and updates neighbours. The return value
                    // is ignored, so no completion check runs while scrambling.
                    this._rings[index].Rotate(0f, clockWise);
                    this._rings[index].OnTick(0.0001f);
                }
            }
        }

        protected override void OnAttach()
        {
            base.OnAttach();
            RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant;
            Regex ringRegex = new Regex(@"strelka\d*", options);
            List<Control> gemCandidates = new List<Control>();
            List<Control> nearestGems = new List<Control>();
            // Named controls are split into two groups: ring buttons become QuaterRings and get
            // both handlers, and every other named control becomes a gem candidate.
            foreach (Control control in this.window.Controls)
            {
                if (!string.IsNullOrEmpty(control.Name))
                {
                    if (ringRegex.Match(control.Name).Success)
                    {
                        this._rings.Add(new QuaterRing { Button = control });
                        Button button = control as Button;
                        if (button != null)
                        {
                            button.Click += new Button.ClickDelegate(this.ButtonClick);
                            button.MouseUp += new Control.MouseButtonDelegate(this.ButtonMouseUp);
                        }
                    }
                    else
                    {
                        gemCandidates.Add(control);
                    }
                }
            }
            if (this._rings.Count > 0)
            {
                foreach (QuaterRing ring in this._rings)
                {
                    Rect rect = ring.Button.GetScreenRectangle();
                    Vec2 center = rect.GetCenter();
                    Dictionary<Control, float> distanceByGem = new Dictionary<Control, float>();
                    Dictionary<float, Control> gemByDistance = new Dictionary<float, Control>();
                    List<float> sortedDistances = new List<float>();
                    // A name containing Red, Green or Blue in any case marks a gem. Distance is
                    // measured from the centre of the gem's screen rectangle to the ring button's
                    // screen centre.
                    Regex gemRegex = new Regex(@"(Red|Green|Blue)+\d*", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                    foreach (Control gem in gemCandidates)
                    {
                        if (gemRegex.Match(gem.Name).Success)
                        {
                            rect = gem.GetScreenRectangle();
                            center = (rect.Minimum + rect.Maximum) * 0.5f;
                            float distance = (center - ring.Center).Length();
                            // Equal distances are nudged by 1e-5 until they are unique, because
                            // gemByDistance is keyed by distance and a tie would overwrite a gem.
                            while (gemByDistance.ContainsKey(distance))
                            {
                                distance += 1E-05f;
                            }
                            distanceByGem[gem] = distance;
                            gemByDistance[distance] = gem;
                            // Insertion sort keeps sortedDistances ascending, so its first four
                            // entries are the four closest gems.

                            int index = -1;
                            for (int j = 0; j < sortedDistances.Count; j++)
                            {
                                if (distance < sortedDistances[j])
                                {
                                    index = j;
                                    break;
                                }
                            }
                            if (index < 0)
                            {
                                sortedDistances.Add(distance);
                            }
                            else
                            {
                                sortedDistances.Insert(index, distance);
                            }
                        }
                    }
                    // With fewer than four gems, nearestGems stays empty and VerifyControls gives
                    // the ring no slots.
                    if (sortedDistances.Count >= 4)
                    {
                        for (int k = 0; k < 4; k++)
                        {
                            if (gemByDistance.ContainsKey(sortedDistances[k]))
                            {
                                nearestGems.Add(gemByDistance[sortedDistances[k]]);
                            }
                        }
                    }
                    ring.VerifyControls(nearestGems);
                    // nearestGems is reused for the next ring.
                    nearestGems.Clear();
                }
                // Each unordered pair of rings is compared once, and InitSharedPositions records
                // the link on both rings.
                for (int i = 0; i < (this._rings.Count - 1); i++)
                {
                    for (int n = i + 1; n < this._rings.Count; n++)
                    {
                        this._rings[i].InitSharedPositions(this._rings[n]);
                    }
                }
                // Scrambling comes after VerifyControls, so each ring's goal colours are the
                // layout the window was loaded with.
                this.GeneratePuzzle();
            }
        }

        protected override void OnTick(float delta)
        {
            base.OnTick(delta);
            bool turnFinished = false;
            foreach (QuaterRing ring in this._rings)
            {
                // Uses |= rather than || so that every ring is ticked even after one reports a
                // finished turn.
                turnFinished |= ring.OnTick(delta);
            }
            if (turnFinished)
            {
                this.TestForComplite();
            }
        }

        /// <summary>
        /// &amp;= still calls TestForComplete on each ring, and PuzzleComplete fires only when all
        /// of them match.
        /// </summary>
        protected bool TestForComplite()
        {
            bool complete = true;
            foreach (QuaterRing ring in this._rings)
            {
                complete &= ring.TestForComplete();
            }
            if (complete)
            {
                base.PuzzleComplete();
            }
            return complete;
        }

        /// <summary>
        /// Models a ring of four gem slots. _order holds the slot positions in cycle order,
        /// _controls maps each slot position to the gem now in it, _positions maps each slot to its
        /// expected colour, and _orderChunks[i] is the edge from slot i to slot i + 1, wrapping
        /// around. Neighbour rings share some slot positions and must be told when a shared slot
        /// gets a new gem.
        /// </summary>
        public class QuaterRing
        {
            private Control _button = null;
            private Dictionary<Vec2, string> _positions = new Dictionary<Vec2, string>();
            private Dictionary<Vec2, Control> _controls = new Dictionary<Vec2, Control>();
            private List<QuaterRing> _neigbourRings = new List<QuaterRing>();
            private List<Vec2> _order = new List<Vec2>();
            private List<RingChunk> _orderChunks = new List<RingChunk>();
            private List<Vec2> _sharedPositions = new List<Vec2>();
            /// <summary>
            /// Index 0 is the elapsed turn time and index 1 is the turn's duration.
            /// </summary>
            private float[] _rotateTime = new float[2];
            /// <summary>
            /// Null while idle; otherwise true for a forward turn and false for a backward one.
            /// </summary>
            private bool? _clockWise;

            /// <summary>
            /// Adds the positions that are not yet listed, using exact Vec2 equality, and reports
            /// whether any were new. Null or empty input returns false.
            /// </summary>
            public bool AddSharedPositions(List<Vec2> positions)
            {
                if ((positions != null) && (positions.Count > 0))
                {
                    bool added = false;
                    foreach (Vec2 p in positions)
                    {
                        if (this._sharedPositions.FindIndex(delegate(Vec2 pt)
                        {
                            return pt == p;
                        }) < 0)
                        {
                            this._sharedPositions.Add(p);
                            added = true;
                        }
                    }
                    return added;
                }
                return false;
            }

            /// <summary>
            /// Replaces the gem at pt only when pt is shared and is already a slot of this ring, so
            /// a neighbour can never add slots here.
            /// </summary>
            public void ChangeControl(Vec2 pt, Control c)
            {
                int index = this._sharedPositions.FindIndex(delegate(Vec2 p)
                {
                    return p == pt;
                });
                if ((index > -1) && this._controls.ContainsKey(pt))
                {
                    this._controls[pt] = c;
                }
            }

            /// <summary>
            /// Shared slots are positions that are keys in both rings' _controls; shared gems are
            /// the same controls, so their positions match exactly. On any overlap, both rings
            /// record the positions and add each other as neighbours without duplicates.
            /// </summary>
            public void InitSharedPositions(QuaterRing ring)
            {
                List<Vec2> positions = new List<Vec2>();
                foreach (Vec2 p in ring._controls.Keys)
                {
                    if (this._controls.ContainsKey(p))
                    {
                        positions.Add(p);
                    }
                }
                if (positions.Count > 0)
                {
                    this.AddSharedPositions(positions);
                    if (this._neigbourRings.FindIndex(delegate(QuaterRing m)
                    {
                        return m == ring;
                    }) < 0)
                    {
                        this._neigbourRings.Add(ring);
                    }
                    ring.AddSharedPositions(positions);
                    if (ring._neigbourRings.FindIndex(m => m == this) < 0)
                    {
                        ring._neigbourRings.Add(this);
                    }
                }
            }

            /// <summary>
            /// Calls made during a turn are ignored, so the running turn keeps its direction and
            /// timing.
            /// </summary>
            public void Rotate(float time, bool clockWise)
            {
                if (!this.IsRotating)
                {
                    this._rotateTime[0] = 0f;
                    this._rotateTime[1] = time;
                    this._clockWise = clockWise;
                }
            }

            /// <summary>
            /// Returns true only on the tick that completes a turn.
            /// </summary>
            public bool OnTick(float delta)
            {
                if (this._clockWise.HasValue)
                {
                    this._rotateTime[0] += delta;
                    bool finished = false;
                    // Elapsed time is clamped to the duration. The turn ends only when elapsed
                    // time exceeds the duration, not when it merely equals it.
                    if (this._rotateTime[0] > this._rotateTime[1])
                    {
                        this._rotateTime[0] = this._rotateTime[1];
                        finished = true;
                    }
                    for (int i = 0; i < this._order.Count; i++)
                    {
                        Vec2 pos = this._order[i];
                        if (this._clockWise.GetValueOrDefault(true))
                        {
                            if (finished)
                            {
                                int next = i + 1;
                                if (next == this._order.Count)
                                {
                                    next = 0;
                                }
                                pos = this._order[next];
                            }
                            else
                            {
                                // Forward turn: the gem in slot i moves along chunk i by the
                                // elapsed fraction of its length. With a duration of 0.5 and 0.25
                                // elapsed, it is halfway to slot i + 1; on the final tick it lands
                                // exactly on that slot, wrapping to slot 0.
                                pos += ((this._rotateTime[0] / this._rotateTime[1]) * this._orderChunks[i].Length) * this._orderChunks[i].Direction;
                            }
                        }
                        else
                        {
                            // Backward turn: the gem travels chunk i - 1 in reverse toward slot i
                            // - 1 and ends exactly on it. Slot 0 wraps to the last slot.
                            int prev = i - 1;
                            if (prev < 0)
                            {
                                prev = this._order.Count - 1;
                            }
                            if (finished)
                            {
                                pos = this._order[prev];
                            }
                            else
                            {
                                pos -= ((this._rotateTime[0] / this._rotateTime[1]) * this._orderChunks[prev].Length) * this._orderChunks[prev].Direction;
                            }
                        }
                        Control gem = null;
                        // _controls keeps its old slot keys for the whole turn, so _order[i] still
                        // finds the gem that started in slot i. The gem keeps its ScaleType.
                        if (this._controls.TryGetValue(this._order[i], out gem))
                        {
                            gem.Position = new Control.ScaleValue(gem.Position.Type, pos);
                        }
                    }
                    if (finished)
                    {
                        Control[] gems = new Control[this._controls.Count];
                        this._controls.Values.CopyTo(gems, 0);
                        this._controls.Clear();
                        int l = 0;
                        while (l < gems.Length)
                        {
                            // Re-keys each gem by its new position, which equals a slot exactly
                            // because it was assigned straight from _order.
                            this._controls[gems[l].Position.Value] = gems[l];
                            l++;
                        }
                        // Neighbours learn the new gems at shared slots before the ring becomes
                        // idle again.
                        this.UpdateNeigbours();
                        this._clockWise = null;
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Each current slot must have an expected colour and hold a gem whose name, with all
            /// digits removed, matches it ignoring case: Red7 fits a slot that expects red. A ring
            /// with no slots counts as complete.
            /// </summary>
            public bool TestForComplete()
            {
                bool complete = true;
                string colour;
                foreach (Vec2 p in this._controls.Keys)
                {
                    if (this._positions.TryGetValue(p, out colour))
                    {
                        if (string.Compare(Regex.Replace(this._controls[p].Name, @"\d*", string.Empty), colour, true) != 0)
                        {
                            complete = false;
                            break;
                        }
                        continue;
                    }
                    complete = false;
                    break;
                }
                return complete;
            }

            /// <summary>
            /// Builds the ring from its nearest gems. Each gem's position becomes a slot, with the
            /// gem's digit-free, lower-case name as the expected colour; the slots are then ordered
            /// around their centroid and the edge chunks are built. Anything other than exactly
            /// four gems returns with the order and expected colours emptied.
            /// </summary>
            public void VerifyControls(List<Control> controls)
            {
                this._neigbourRings.Clear();
                this._sharedPositions.Clear();
                this._order.Clear();
                this._positions.Clear();
                if ((controls != null) && (controls.Count == 4))
                {
                    Vec2? sum = null;
                    foreach (Control current in controls)
                    {
                        if (!sum.HasValue)
                        {
                            sum = current.Position.Value;
                        }
                        else
                        {
                            sum += current.Position.Value;
                        }
                        this._positions[current.Position.Value] = Regex.Replace(current.Name, @"\d*", string.Empty).ToLower();
                        this._controls[current.Position.Value] = current;
                    }
                    // The centroid is the average of the four slot positions.
                    Vec2 centroid = sum.GetValueOrDefault() / 4f;
                    this._order.Add(controls[0].Position.Value);
                    Dictionary<Vec2, Control> visited = new Dictionary<Vec2, Control>();
                    visited.Add(controls[0].Position.Value, controls[0]);
                    Vec2 lastDir = (controls[0].Position.Value - centroid).GetNormalize();
                    // Ordering starts at the first gem. Each pass picks, among unvisited gems
                    // whose Cross with the last direction has positive X, the one whose direction
                    // from the centroid is closest to perpendicular (smallest absolute dot); the
                    // first qualifying candidate is always taken. For gems on the corners of a
                    // square, this steps to an adjacent corner (dot near 0), not the opposite one
                    // (dot -1). The loop ends only once four slots are ordered.
                    while (this._order.Count < 4)
                    {
                        Vec2? bestDir = null;
                        Control best = null;
                        float bestDot = 1f;
                        foreach (Control candidate in controls)
                        {
                            if (!visited.ContainsKey(candidate.Position.Value))
                            {
                                Vec2 dir = (candidate.Position.Value - centroid).GetNormalize();
                                float dot = Vec2.Dot(dir, lastDir);
                                Vec2 cross = Vec2.Cross(dir, lastDir);
                                if (((Math.Abs(dot) < Math.Abs(bestDot)) || !bestDir.HasValue) && (cross.X > 0f))
                                {
                                    bestDir = dir;
                                    best = candidate;
                                    bestDot = dot;
                                }
                            }
                        }
                        if (best != null)
                        {
                            this._order.Add(best.Position.Value);
                            visited.Add(best.Position.Value, best);
                            lastDir = bestDir.GetValueOrDefault();
                        }
                    }
                    // Builds four chunks: slots 1, 2 and 3 give edges from the slot before them.
                    // slot is then reset to 0 to add the closing edge from slot 3 back to slot 0,
                    // and the pass at slot 0 returns.
                    Vec2 prev = this._order[0];
                    int slot = 1;
                    while (slot < this._order.Count)
                    {
                        RingChunk chunk = new RingChunk();
                        chunk.Length = chunk.SetDirection(this._order[slot] - prev);
                        prev = this._order[slot];
                        this._orderChunks.Add(chunk);
                        if ((slot + 1) != this._order.Count)
                        {
                            if (slot == 0)
                            {
                                return;
                            }
                            slot++;
                        }
                        else
                        {
                            slot = 0;
                        }
                    }
                }
            }

            /// <summary>
            /// Sends the gem now at each shared slot to every neighbour ring, and a neighbour
            /// accepts it only if that slot is one of its own.
            /// </summary>
            protected void UpdateNeigbours()
            {
                foreach (Vec2 pt in this._controls.Keys)
                {
                    int index = this._sharedPositions.FindIndex(p => p == pt);
                    if (index > -1)
                    {
                        foreach (QuaterRing ring in this._neigbourRings)
                        {
                            ring.ChangeControl(pt, this._controls[pt]);
                        }
                    }
                }
            }

            public Control Button
            {
                get
                {
                    return this._button;
                }
                set
                {
                    this._button = value;
                }
            }

            /// <summary>
            /// Gives the screen centre of the ring button, which OnAttach uses to find the nearest
            /// gems; it is (0, 0) when there is no button.
            /// </summary>
            public Vec2 Center
            {
                get
                {
                    if (this.Button != null)
                    {
                        return this.Button.GetScreenRectangle().GetCenter();
                    }
                    return new Vec2(0f, 0f);
                }
            }

            public bool IsRotating
            {
                get
                {
                    return this._clockWise.HasValue;
                }
            }
        }

        /// <summary>
        /// Describes an edge between two consecutive slots as a direction and a length.
        /// </summary>
        public class RingChunk
        {
            protected Vec2 _direction = new Vec2(0f, 0f);
            protected float _length = 0f;

            public float Length//length of chunk
            {
                get
                {
                    return this._length;
                }
                set
                {
                    this._length = value;
                }
            }

            public Vec2 Direction
            {
                get
                {
                    return this._direction;
                }
                set
                {
                    this._direction = value;
                }
            }

            /// <summary>
            /// Stores the edge vector, calls Normalize on it and returns that call's result.
            /// VerifyControls stores the result as Length, and OnTick scales Direction by it to
            /// move a gem along the edge.
            /// </summary>
            public float SetDirection(Vec2 direction)
            {
                this._direction = direction;
                return this._direction.Normalize();
            }
        }
    }
}
