/*
 * Implements a rotating-rings gem puzzle. OnAttach builds one MagicRing per control named "right"
 * plus digits, pairs it with the nearest "left" button, and gives it the six gem controls nearest
 * its center. It then links rings that share gem positions and scrambles them. A click starts a
 * timed turn only while no ring is turning. Each tick moves that ring's gems along the edges
 * between its slots, and on finishing re-keys them by their new slots and hands gems at shared
 * slots to neighbouring rings. After any finished turn each ring compares every slot's gem colour
 * with the colour recorded at setup, and the puzzle completes when all match.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Engine.MathEx;
using Engine.UISystem;

namespace Game
{
  public class MagicRingsWindow : PuzzleTemplate
  {
    /// <summary>
    /// One edge of a ring's loop: a unit direction and the distance to travel along it.
    /// </summary>
    public class RingChunk
    {
      public float Length
      {
        get { return _length; }
        set { _length = value; }
      }
      public Vec2 Direction
      {
        get { return _direction; }
        set { _direction = value; }
      }
      /// <summary>
      /// Stores the vector, normalizes the field in place and returns what Normalize returns.
      /// VerifyControls saves that as Length, and OnTick multiplies Length by Direction to move a
      /// gem along the edge, so the returned value must be the vector's original length.
      /// </summary>
      public float SetDirection(Vec2 direction)
      {
        _direction = direction;
        return _direction.Normalize();
      }
      protected float _length = 0.0f;
      protected Vec2 _direction = new Vec2(0.0f, 0.0f);
    }
    public class MagicRing
    {
      Control _buttonLeft = null;
      Control _buttonRight = null;
      /// <summary>
      /// Maps each slot position to the gem name, digits removed and lowercased, that the slot held
      /// at setup; TestForComplete checks against it.
      /// </summary>
      Dictionary<Vec2, String> _positions = new Dictionary<Vec2, String>();
      /// <summary>
      /// Slots in loop order around the center; chunk i runs from _order[i] to the next slot,
      /// wrapping at the end.
      /// </summary>
      List<Vec2> _order = new List<Vec2>();
      List<RingChunk> _orderChunks = new List<RingChunk>();
      List<Vec2> _sharedPositions = new List<Vec2>();
      List<MagicRing> _neigbourRings = new List<MagicRing>();
      /// <summary>
      /// Maps each slot position to the gem control currently sitting there; it is re-keyed after
      /// each finished turn.
      /// </summary>
      Dictionary<Vec2, Control> _controls = new Dictionary<Vec2, Control>();
      /// <summary>
      /// Index 0 is the time elapsed in the current turn, index 1 the turn's total length.
      /// </summary>
      float[] _rotateTime = new float[2];
      /// <summary>
      /// Null when idle, otherwise the direction of the turn in progress.
      /// </summary>
      bool? _clockWise = null;
      Vec2? _center = null;

      public Control ButtonLeft {
        get { return _buttonLeft; }
        set { _buttonLeft = value; }
      }
      public Control ButtonRight {
        get { return _buttonRight; }
        set { _buttonRight = value; }
      }
      /// <summary>
      /// Cached midpoint of the box covering both buttons, so ButtonLeft and ButtonRight must be
      /// set before the first read, and later moves of the buttons are not seen.
      /// </summary>
      public Vec2 Center { get {
        if (!_center.HasValue) {
          Rect rL = ButtonLeft.GetScreenRectangle();
          Rect rR = ButtonRight.GetScreenRectangle();
          Vec2 min = new Vec2(rL.Minimum.X < rR.Minimum.X ? rL.Minimum.X : rR.Minimum.X, rL.Minimum.Y < rR.Minimum.Y ? rL.Minimum.Y : rR.Minimum.Y);
          Vec2 max = new Vec2(rL.Maximum.X > rR.Maximum.X ? rL.Maximum.X : rR.Maximum.X, rL.Maximum.Y > rR.Maximum.Y ? rL.Maximum.Y : rR.Maximum.Y);
          _center = (min + max) * 0.5f;
        }
        return _center.GetValueOrDefault();
      }}


      /// <summary>
      /// Does nothing beyond clearing unless exactly NumDimondsInRing controls are given, so a ring
      /// with too few gems nearby stays empty.
      /// </summary>
      public void VerifyControls(List<Control> controls)
      {
        _neigbourRings.Clear();
        _sharedPositions.Clear();
        _order.Clear();
        _positions.Clear();
        if (controls != null && (controls.Count == NumDimondsInRing))
        {
          Vec2? total = null;
          foreach (var c in controls)
          {
            if (!total.HasValue)
              total = c.Position.Value;
            else
              total = total + c.Position.Value;
            _positions[c.Position.Value] = Regex.Replace(c.Name, @"\d*", string.Empty).ToLower();
            _controls[c.Position.Value] = c;
          }

          // Mean of the gem positions, used as the pivot for ordering them.
          Vec2 center = total.GetValueOrDefault() / NumDimondsInRing;
          _order.Add(controls[0].Position.Value);
          Dictionary<Vec2, Control> takenControls = new Dictionary<Vec2, Control>();
          takenControls.Add(controls[0].Position.Value, controls[0]);
          Vec2 current = controls[0].Position.Value;
          Vec2 centerToCurrent = (current - center);
          Vec2 curLine = centerToCurrent.GetNormalize();
          // Each pass picks, from the slots not yet taken, the one with positive cross X against
          // the current direction and the largest dot, meaning the nearest angle on that side.
          while (_order.Count < NumDimondsInRing)
          {
            Vec2? nextLine = null;
            Control nextControl = null;
            float bestDot = float.MaxValue;
            foreach (var c in controls)
            {
              if (!takenControls.ContainsKey(c.Position.Value))
              {
                centerToCurrent = (c.Position.Value - center);
                Vec2 normLine = centerToCurrent.GetNormalize();
                float dot = Vec2.Dot(normLine, curLine);
                Vec2 cross = Vec2.Cross(normLine, curLine);
                // The first candidate on the positive side is taken unconditionally; later ones
                // replace it only if their dot is larger.
                if ((dot > bestDot || !nextLine.HasValue) && (cross.X > 0))
                {
                  nextLine = normLine;
                  nextControl = c;
                  bestDot = dot;
                }
              }
            }
            if (nextControl != null) {
              _order.Add(nextControl.Position.Value);
              takenControls.Add(nextControl.Position.Value, nextControl);
              nextControl.Text = nextControl.Name;
              curLine = nextLine.GetValueOrDefault();
            }
          }

          // Builds one chunk per slot: j walks from 1 to Count-1, then is set to -1 so the
          // increment gives 0, producing the closing edge from the last slot back to _order[0],
          // after which j==0 breaks. With 6 slots this yields chunks 0 to 5, with chunk 5 running
          // from _order[5] to _order[0].
          Vec2 cur = _order[0];
          int j = 1;
          for (; j < _order.Count; ++j) {
            var ch = new RingChunk();
            ch.Length = ch.SetDirection(_order[j] - cur);
            cur = _order[j];
            _orderChunks.Add(ch);
            if (j + 1==_order.Count) {
              j = -1;
            } else if (j==0) {
              break;
            }
          }

        }
      }

      /// <summary>
      /// Records positions present in both rings' control maps as shared in each ring, and adds
      /// each ring to the other's neighbour list once; positions must match exactly as Vec2 keys.
      /// </summary>
      public void InitSharedPositions(MagicRing mr)
      {
        List<Vec2> shared = new List<Vec2> ();
        foreach (var p in mr._controls.Keys) {
          if (_controls.ContainsKey (p)) {
            shared.Add (p);
          }
        }
        if (shared.Count > 0) {
          AddSharedPositions (shared);
          if (_neigbourRings.FindIndex (m => m == mr) < 0) {
            _neigbourRings.Add (mr);
          }
          mr.AddSharedPositions (shared);
          if (mr._neigbourRings.FindIndex (m=>m==this)<0) {
            mr._neigbourRings.Add (this);
          }
        }
      }

      /// <summary>
      /// Returns true only if at least one new position was appended; positions already present are
      /// skipped.
      /// </summary>
      public bool AddSharedPositions(List<Vec2> positions)
      {
        if (positions != null && positions.Count > 0) {
          bool added = false;
          foreach (var p in positions) {
            if (_sharedPositions.FindIndex((Vec2 pt) =>
            {
              return pt == p;
            }) < 0) {
              _sharedPositions.Add (p);
              added = true;
            }
          }
          return added;
        }
        return false;
      }

      /// <summary>
      /// Advances a turn in progress and returns true only on the tick that finishes it; it returns
      /// false when idle.
      /// </summary>
      public bool OnTick(float delta)
      {
        if (_clockWise.HasValue)
        {
          _rotateTime[0] += delta;
          bool finished = false;
          // Clamping to the end time makes the last step land exactly on the target slot.
          if (_rotateTime[0] > _rotateTime[1])
          {
            _rotateTime[0] = _rotateTime[1];
            finished = true;
          }
          int i = 0;
          for (; i < _order.Count; ++i)
          {
            Vec2 pos = _order[i];
            if (_clockWise.GetValueOrDefault(true)) {
              if (finished) {
                int next = i + 1;
                if (next == _order.Count)
                  next = 0;
                pos = _order[next];
              } else {
                // Interpolates from _order[i] toward _order[i+1]; halfway through a 0.5-second
                // turn, the gem sits half the edge length along chunk i.
                pos += (_rotateTime[0] / _rotateTime[1] * _orderChunks[i].Length * _orderChunks[i].Direction);
              }
            } else {
              // Counter-clockwise gems travel the previous edge backwards, so slot 0 uses chunk
              // Count-1 and moves toward the last slot.
              int prev = i - 1;
              if (prev < 0)
                prev = _order.Count - 1;
              if (finished) {
                pos = _order [prev];
              } else {
                pos -= (_rotateTime [0] / _rotateTime [1] * _orderChunks [prev].Length * _orderChunks [prev].Direction);
              }
            }
            Control gem = null;
            // _controls is still keyed by the starting slots here, so each gem is found by where
            // it began.
            if (_controls.TryGetValue(_order[i], out gem)) {
              gem.Position = new Control.ScaleValue(gem.Position.Type, pos);
            }       
          }
          if (finished)
          {
            // Values are copied first because the map cannot be rebuilt while iterating it. Each
            // gem is stored again under its new position, which equals a slot exactly because the
            // final step snapped to it.
            Control[] controls = new Control[_controls.Count];
            _controls.Values.CopyTo(controls, 0);
            _controls.Clear();
            for (i = 0; i < controls.Length; ++i)
            {
              _controls[controls[i].Position.Value] = controls[i];
            }
            // Shared slots now hold different gems, so neighbouring rings must receive them before
            // any of those rings turns.
            UpdateNeigbours();
            _clockWise = null;
            return true;
          }
        }
        return false;
      }
      /// <summary>
      /// Ignored while a turn is running; a time of zero ends the turn on the next tick with any
      /// positive delta.
      /// </summary>
      public void Rotate(float time, bool clockWise)
      {
        if (IsRotating == false)
        {
          _rotateTime[0] = 0;
          _rotateTime[1] = time;
          _clockWise = clockWise;
        }
      }

      public bool IsRotating { get { return _clockWise.HasValue; } }

      /// <summary>
      /// Pushes this ring's gem at each shared slot into every neighbour; ChangeControl there
      /// ignores slots that neighbour does not hold.
      /// </summary>
      protected void UpdateNeigbours()
      {
        foreach (var pt in _controls.Keys)
        {
          if (_sharedPositions.FindIndex((Vec2 p) => { return p == pt; } ) > -1)
          {
            foreach (var mr in _neigbourRings)
            {
              mr.ChangeControl(pt, _controls[pt]);
            }
          }
        }
      }

      public void ChangeControl(Vec2 pt, Control c)
      {
        int index = _sharedPositions.FindIndex((Vec2 p) => { return p == pt; });
        if ((index > -1) && _controls.ContainsKey(pt))
        {
          _controls[pt] = c;
        }
      }

      /// <summary>
      /// Digits are stripped from the current gem's name and compared case-insensitively, so "Red2"
      /// in a slot recorded as "red" counts as correct. Any slot key without a recorded name makes
      /// the ring incomplete.
      /// </summary>
      public bool TestForComplete()
      {
        bool complete = true;
        foreach (var p in _controls.Keys)
        {
          String pos = null;
          if (_positions.TryGetValue(p, out pos))
          {
            if (String.Compare(Regex.Replace(_controls[p].Name, @"\d*", string.Empty), pos, true) != 0)
            {
              complete = false;
              break;
            }
          }
          else
          {
            complete = false;
            break;
          }
        }
        
        return complete;  
      }
    }

    protected const float RING_SPEED = 10.0f;
    public const int NumDimondsInRing = 6;

    List<MagicRing> _rings = new List<MagicRing>();

    public MagicRingsWindow()
    {
      resourceName = @"Gui\MyGUI\MagicRingsOnePuzzle.gui";
    }

    public MagicRingsWindow(string a_resource)
    {
      resourceName = resourcePath + a_resource;
    }

    protected override void OnAttach()
    {
      base.OnAttach();
      RegexOptions opt = RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant;
      Regex rightRegex = new Regex(@"right\d*", opt);
      Regex leftRegex = new Regex(@"left\d*", opt);
      List<Control> leftButtons = new List<Control>();
      List<Control> other = new List<Control>();
      List<Control> ringControl = new List<Control>();
      foreach (var c in window.Controls) {
        if (!String.IsNullOrEmpty(c.Name)) {
          // Each right button starts a new ring; left buttons and all other named controls are
          // collected for pairing below.
          if (rightRegex.Match(c.Name).Success) {
            _rings.Add(new MagicRing {ButtonRight = c});
            Button b = c as Button;
            if (b != null)
            {
              b.Click += RightButtonClick;
            }
          }
          else if (leftRegex.Match(c.Name).Success) {
            leftButtons.Add(c);
            Button b = c as Button;
            if (b != null) {
              b.Click += LeftButtonClick;
            }
          }
          else {
            other.Add(c);

          }
        }
      }
      // Rings are set up only when right and left buttons come in equal numbers; otherwise nothing
      // is paired, linked or scrambled.
      if (_rings.Count == leftButtons.Count) {
        foreach (var r in _rings) {
          Rect rect = r.ButtonRight.GetScreenRectangle();
          Vec2 center = (rect.Minimum + rect.Maximum) * 0.5f;
          // This search picks the nearest left button. Each left button is removed once used, so
          // it cannot be paired twice.
          int nearestIndex =-1;
          float nearestLengthSqr = float.MaxValue;
          int i = 0;
          for(i=0; i<leftButtons.Count; ++i)
          {
            Rect rectLB = leftButtons[i].GetScreenRectangle();
            Vec2 centerLB =(rectLB.Minimum + rectLB.Maximum) * 0.5f;
            float lengthSqr = (center - centerLB).LengthSqr();
            if (nearestLengthSqr > lengthSqr) {
              nearestIndex = i;
              nearestLengthSqr = lengthSqr;
            }
          }
          if (nearestIndex > -1 && nearestIndex < leftButtons.Count)
          {
            r.ButtonLeft = leftButtons[nearestIndex];
            leftButtons.RemoveAt(nearestIndex);

            // Maps distance from the ring center to gem control, while distOrder keeps the
            // distances sorted ascending by insertion.
            Dictionary<float, Control> dist = new Dictionary<float, Control>();
            List<float> distOrder = new List<float>();
            Regex gemRegex = new Regex(@"(Red|Green|Blue|Yellow)+\d*", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            foreach (var c in other) {
              if (gemRegex.Match(c.Name).Success) {
                Rect rectC = c.GetScreenRectangle();
                Vec2 centerC = (rectC.Minimum + rectC.Maximum) * 0.5f;
                // r.Center reads ButtonLeft, which is why ButtonLeft is assigned just above.
                float distC = (centerC - r.Center).Length();
                // Equal distances are nudged by 0.00001 until unique, so gems at the same range
                // from the center do not overwrite each other.
                while (dist.ContainsKey(distC))
                {
                  distC += 0.00001f;
                }
                dist[distC] = c;
                
                int insertAt = -1;
                for (i = 0; i < distOrder.Count; ++i) {
                  if (distC < distOrder[i])
                  {
                    insertAt = i;
                    break;
                  }
                }
                if (insertAt < 0)
                  distOrder.Add(distC);
                else
                  distOrder.Insert(insertAt, distC);
              }
            }
            // Only the six nearest gems join the ring; with fewer than six, ringControl stays
            // empty and VerifyControls leaves the ring unset.
            if(distOrder.Count >= NumDimondsInRing)
            {  
              for (i = 0; i < NumDimondsInRing; ++i){  
                if (dist.ContainsKey(distOrder[i])) {  
                  ringControl.Add(dist[distOrder[i]]);  
                }  
              }  
            }  
            r.VerifyControls(ringControl);
            ringControl.Clear();
          }
        }
        // Each unordered pair of rings is checked once, since InitSharedPositions links both
        // sides.
        for (int i = 0; i < _rings.Count - 1; ++i)
        {
          for (int j = i + 1; j < _rings.Count; ++j)
          {
            _rings[i].InitSharedPositions(_rings[j]);
          }
        }
        GeneratePuzzle();
      }
    }

    /// <summary>
    /// Turns the matching ring with clockWise false. The click is refused while any ring is
    /// turning, so a gem at a shared slot is never moved by two rings at once.
    /// </summary>
    private void RightButtonClick(Button sender)
    {
      MagicRing ring = null;  
      bool noneRotating = true;
      foreach (var r in _rings) {
        if (r.ButtonRight == sender)
        {
          ring = r;
        }
        noneRotating &= (!r.IsRotating);
      }
      if (noneRotating && ring!=null)
      {
        ring.Rotate(0.5f, false);
      }
    }

    /// <summary>
    /// Mirrors RightButtonClick, but turns with clockWise true.
    /// </summary>
    private void LeftButtonClick(Button sender)
    {
      MagicRing ring = null;
      bool noneRotating = true;
      
      foreach (var r in _rings) {
        if (r.ButtonLeft == sender)
        {
          ring = r;
        }
        noneRotating &= !r.IsRotating;
      }
      if (noneRotating && ring!=null)
      {
        ring.Rotate(0.5f, true);
      }
    }

    protected override void OnTick(float delta) {
      base.OnTick(delta);
      bool turnFinished = false;
      // Every ring is ticked, and completion is tested only on a tick where at least one turn
      // finished.
      foreach (var r in _rings) {
        turnFinished |= r.OnTick(delta);
      }
      if (turnFinished)
        TestForComplite();
    }

    /// <summary>
    /// Scrambles the rings from the last to the first.
    /// </summary>
    private void GeneratePuzzle() {
      int count = _rings.Count;
      Random r = new Random();
      while (--count >= 0) {

        // Next's upper bound is exclusive, so each ring gets 1 to 4 instant turns, all in the same
        // direction.
        int turns = r.Next (1, NumDimondsInRing - 1);
        bool left = r.Next (2) == 1;
        while (turns-- > 0) {//перемешать сколько то раз
          _rings [count].Rotate (0, left);
          // A zero-length turn plus any positive delta finishes at once, re-keying gems and
          // updating neighbours before the next turn.
          _rings [count].OnTick (0.0001f);
        }
      }
    }

    /// <summary>
    /// Calls TestForComplete on every ring without stopping early; PuzzleComplete runs only if all
    /// rings pass.
    /// </summary>
    protected bool TestForComplite()
    {
      bool allTrue = true;
      foreach (var r in _rings)
        allTrue &= r.TestForComplete();
      if (allTrue)
      {
        PuzzleComplete();
      }
      return allTrue;
    }
  }
}
