/*
 * Five puzzle windows built on PuzzleTemplate. Each one sets a .gui layout path, finds controls in
 * OnAttach by their name prefix and hooks handlers to them, then calls PuzzleComplete once its own
 * TestForComplite check passes. NightWindow hides clicked objects and keeps a count note.
 * MisterWindow needs its pieces clicked in number order. LampWindow is a memory game that shows
 * more lamps at each level. FishWindow runs a random tween loop for the bobber, and VideoWindow
 * shows frames after its video plays, then returns to the main menu.
 */
using System;
using System.Collections.Generic;
using Engine;
using Engine.UISystem;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.FileSystem;
using Engine.Renderer;
using Engine.MathEx;
using Engine.Utils;
using GameCommon;
using GameEntities.Entities;
using GameEntities;

namespace Game
{
  /// <summary>
  /// Hidden-object puzzle: each left-clicked Obj control under the Fon panel is hidden and
  /// disabled, and a map note shows how many remain.
  /// </summary>
  public class NightWindow : PuzzleTemplate
  {
    /// <summary>
    /// Text sizes passed to GameMap.AddNote: MiddleSize for heading notes, SmallSize for the
    /// remaining-count note.
    /// </summary>
    public static float SmallSize = 0.018f;
    public static float MiddleSize = 0.022f;
    public static float BigSize = 0.026f;
    /// <summary>
    /// Note colours: Blue for heading notes, Brown for the count note.
    /// </summary>
    public static ColorValue Blue =  new ColorValue( 0.03f, 0.0f, 1.0f);
    public static ColorValue Brown =  new ColorValue( 0.62f, 0.0f, 0.0f);
    public static ColorValue Black = new ColorValue( 0.0f, 0.0f, 0.0f);
    /// <summary>
    /// The Fon panel, which holds the Obj controls. It stays null if the layout has no Fon, and
    /// then the shader setup and the completion scan are both skipped.
    /// </summary>
    Control fon = null;

    public NightWindow()
    {
      resourceName = @"Gui\MyGUI\NightPuzzle.gui";
    }

    /// <summary>
    /// Translates a_value through the "PuzzleMessages" table before adding it under a_key.
    /// </summary>
    public static void AddMiddleNote(string a_key, string a_value)
    {
      GameMap.Instance.AddNote( a_key, Engine.LanguageManager.Instance.Translate("PuzzleMessages",a_value), MiddleSize, Blue);
    }

    /// <summary>
    /// Prefixes the translated text with the count, so a count of 5 gives "5 x " followed by the
    /// translation.
    /// </summary>
    public static void AddSmallNote(string a_key, string a_value, int a_count)
    {
      GameMap.Instance.AddNote( a_key, a_count.ToString() + " x " + Engine.LanguageManager.Instance.Translate("PuzzleMessages",a_value), SmallSize, Brown);
    }

    public static void StrikeoutNotes(string a_key)
    {
      GameMap.Instance.StrikeoutNotes(a_key);
    }

    public static void RemoveNotes(string a_key)
    {
      GameMap.Instance.RemoveNotes(a_key);
    }

    /// <summary>
    /// Everything after base.OnAttach reads controls through Name and window, so the base call must
    /// come first.
    /// </summary>
    protected override void OnAttach()
    {      
      base.OnAttach();

      ShowBG();

      // Sets the extra position equal to the original one before MoveWindow(0), the same pair of
      // steps VideoWindow uses.
      m_extraPos = m_origPos;
      MoveWindow(0);

      int animalCount = 0;

      // Counts the Obj controls for the first count note and gives each one a click handler.
      foreach (Control ctr in base.Controls[Name].Controls["Fon"].Controls)
      {
        if (ctr.Name.StartsWith("Obj"))
        {
          animalCount++;
          ctr.MouseDown += delegate(Control sender, EMouseButtons button)
          {
            if (MouseLeftClickTest(sender, button))
            {
              HideControl(sender);
              // Disabling is what marks an object as found, because TestForComplite counts only
              // Obj controls that are still enabled.
              sender.Enable = false;
              TestForComplite();
            }
          };

        }
      }

      fon = window.Controls["Fon"];
      if (fon != null)
      {
        // Resets the colour multiplier to white on Fon and on each of its direct children.
        fon.ColorMultiplier = new ColorValue( 1.0f, 1.0f, 1.0f);
        foreach (Control ctr in fon.Controls)
        {
          ctr.ColorMultiplier = new ColorValue( 1.0f, 1.0f, 1.0f);
        }
      }

      // notes
      AddMiddleNote("Night_0", "\n");
      // The "\n" entries frame the translated "find_animals" heading; TestForComplite adds the
      // Night_C count note again under the same key after each find.
      AddMiddleNote("Night_A", "find_animals");
      AddMiddleNote("Night_B", "\n");
      AddSmallNote("Night_C", "animals", animalCount);

    }

    /// <summary>
    /// HideBG matches the ShowBG call in OnAttach.
    /// </summary>
    protected override void Closed()
    {
      base.Closed();
      HideBG();

      RemoveNotes("Night");
    }

    /// <summary>
    /// Before Fon and its children draw, enables the night shader on Fon with the vector (time,
    /// mouse X, mouse Y, 0). Time wraps every 60 s: at 90 s it is 90/60 = 1.5, and 1.5 % 1 = 0.5.
    /// </summary>
    protected override void OnBeforeRenderUIWithChildren(Engine.Renderer.GuiRenderer renderer)
    {

      if (fon != null)
      {
        List<GuiRenderer.CustomShaderModeParameter> parameters = new List<GuiRenderer.CustomShaderModeParameter>();
        float time = (EngineApp.Instance.Time / 60.0f) % 1.0f;
        Vec2 mousePos = EngineApp.Instance.MousePosition;
        parameters.Add( new GuiRenderer.CustomShaderModeParameter( "parameter", new Engine.MathEx.Vec4( time, mousePos.X, mousePos.Y, 0.0f)));
        fon.EnableCustomShaderMode( true, "Materials\\Common\\NightGuiRendering.cg_hlsl", null, parameters);
      }

      base.OnBeforeRenderUIWithChildren(renderer);
    }

    /// <summary>
    /// Turns the shader off after the children have drawn, so only this window's pass uses it.
    /// </summary>
    protected override void OnAfterRenderUIWithChildren(Engine.Renderer.GuiRenderer renderer)
    {
      base.OnAfterRenderUIWithChildren(renderer);

      if (fon != null)
      {
        fon.DisableCustomShaderMode();
      }
    }

    /// <summary>
    /// Counts the Obj controls that are still enabled. For example, with 7 objects and 3 found, the
    /// note shows 4. When none remain, the notes are struck out and the puzzle completes with 1.0f.
    /// </summary>
    protected bool TestForComplite()
    {
      bool completed = true;
      int animalCount = 0;
      if (fon != null)
      {
        foreach (Control ctrl in fon.Controls)
        {
          if (ctrl.Name.StartsWith("Obj"))
          {
            if (ctrl.Enable)
            {
              completed = false;
              animalCount++;
            }
          }
        }
      }
      AddSmallNote("Night_C", "animals", animalCount);

      if (completed)
      {
        StrikeoutNotes("Night");
        PuzzleComplete(1.0f);
      }
      return false;
    }


    protected override void OnTick(float delta)
    {
      base.OnTick(delta);
    }
  }


  /// <summary>
  /// Ordered-click puzzle: Part1, Part2, … must be clicked in ascending order, and each correct
  /// click reveals the matching zPart control.
  /// </summary>
  public class MisterWindow : PuzzleTemplate
  {
    /// <summary>
    /// Number of the next piece expected; it starts at 1 to match Part1.
    /// </summary>
    int currentPiece = 1;
    /// <summary>
    /// Total pieces, counted from the zPart controls in OnAttach.
    /// </summary>
    int maxPieceNumber = 0;

    public MisterWindow()
    {
      resourceName = @"Gui\MyGUI\MisterPuzzle.gui";
    }

    /// <summary>
    /// Builds the layout path by adding a_name to resourcePath.
    /// </summary>
    public MisterWindow(string a_name)
    {
      resourceName = resourcePath + a_name;
    }

    protected override void OnAttach()
    {
      base.OnAttach();

      foreach (Control ctr in base.Controls[Name].Controls)
      {
        if (ctr.Name.StartsWith("zPart"))
        {
          maxPieceNumber++;
        }

        if (ctr.Name.StartsWith("Part"))
        {
          ctr.MouseDown += delegate(Control sender, EMouseButtons button)
          {
            if (MouseLeftClickTest(sender, button))
            {
              if (sender.Enable)
              {
                // Any click on an enabled piece first clears the error and swaps the ResetButton
                // panel back to the Info panel.
                HideControl(Name + "\\Error");
                Control resetPanel = base.Controls[Name + "\\ResetButton"];
                if (resetPanel != null)
                  if (resetPanel.Visible)
                  {
                    HideControl(Name + "\\ResetButton");
                    ShowControl(Name + "\\Info");
                  }


                // "Part3" becomes "3" and then 3. int.Parse throws if what is left after removing
                // "Part" is not a number.
                string sIndex = sender.Name;
                sIndex = sIndex.Replace("Part", "");
                int index = int.Parse(sIndex);
                if (index == currentPiece)
                {
                  HideControl(sender);
                  sender.Enable = false;
                  // "z" + "Part3" gives "zPart3", the revealed counterpart.
                  string strCtrl = Name + "\\z" + sender.Name;
                  ShowControl(base.Controls[strCtrl]);
                  currentPiece++;
                  // A non-null Text on a piece names one more control to hide.
                  if (sender.Text != null)
                  {
                    HideControl(Name + "\\" + sender.Text);
                  }
                  TestForComplite();
                }
                else                  
                {
                  // Wrong piece: plays the error sound and swaps Info for the reset panel. In
                  // EasyMode the reset button itself is hidden and disabled; otherwise it is
                  // enabled.
                  GameEngineApp.Instance.ControlManager.PlaySound("HO/Sounds/main_logic_bad.ogg");
                  ShowControl(Name + "\\ResetButton");
                  HideControl(Name + "\\Info");
                  Engine.UISystem.Button resetButton = base.Controls[Name + "\\ResetButton\\ResetButton"] as Engine.UISystem.Button;
                  if (resetButton != null)
                    if( GameEngineApp.Instance.EasyMode)
                    {
                      resetButton.Enable = false;
                      resetButton.Visible = false;
                    }
                    else
                    {
                      resetButton.Enable = true;
                    }
                }
              }
            }
          };

        }
      }
    }

    /// <summary>
    /// Disables the reset button. In EasyMode it runs the base reset and restores the Info panel.
    /// Otherwise it detaches this window and posts a screen message that names its layout file.
    /// </summary>
    protected override void Reset()
    {
      Engine.UISystem.Button resetButton = base.Controls[Name + "\\ResetButton\\ResetButton"] as Engine.UISystem.Button;
      if (resetButton != null)
        resetButton.Enable = false;
      if( GameEngineApp.Instance.EasyMode)
      {
        base.Reset();
        HideControl(Name + "\\ResetButton");
        ShowControl(Name + "\\Info");
      }
      else
      {
        SetShouldDetach();
        GameMap.Instance.AddScreenMessage("wnd:MisterPuzzle " + Name + ".gui");
      }
    }

    /// <summary>
    /// With 4 zPart controls, the fourth correct click makes currentPiece 5, and 5 &gt; 4 completes
    /// the puzzle with 1.5f.
    /// </summary>
    protected bool TestForComplite()
    {
      if (currentPiece > maxPieceNumber)
      {
        PuzzleComplete(1.5f);
        return true;
      }
      return false;
    }

  }

  /// <summary>
  /// Lamp memory game: at level n, n distinct random lamps out of 16 light up for a second, and the
  /// player must light the same ones.
  /// </summary>
  public class LampWindow : PuzzleTemplate
  {
    /// <summary>
    /// Current level and number of lamps to remember; the game completes once it goes past 8.
    /// </summary>
    int currentLevel = 1;
    /// <summary>
    /// Number of lamps the player has switched on this round.
    /// </summary>
    int lightedLampsCount = 0;
    /// <summary>
    /// Names of the lamps drawn for this round.
    /// </summary>
    List<string> lightedLamps = new List<string>();
    /// <summary>
    /// Lamp clicks count only while this is true; it is set after the preview ends.
    /// </summary>
    bool active = false;

    public LampWindow()
    {
      resourceName = @"Gui\MyGUI\LampPuzzle.gui";
    }

    protected override void OnAttach()
    {
      base.OnAttach();

      // Hooks the Start and Lamp buttons. The lamps stay disabled until a Start button is pressed.
      foreach (Control ctr in base.Controls[Name].Controls)
      {
        if (ctr.Name.StartsWith("Start"))
        {
          var button = ctr as Button;
          if (button != null)
          {
            button.Click += Start_Click;
          }
        }
        if (ctr.Name.StartsWith("Lamp"))
        {
          var button = ctr as Button;
          if (button != null)
          {
            button.Click += Lamp_Click;
          }
        }
      }
      EnableLamps(false);
    }

    /// <summary>
    /// Draws and shows the lamps for the current level, then disables the pressed Start button and
    /// enables the lamps.
    /// </summary>
    protected virtual void Start_Click(object sender)
    {
      GenerateLamps();
      var button = sender as Button;
      if (button == null) return;
      button.Enable = false;
      EnableLamps(true);
    }

    /// <summary>
    /// Toggles a lamp and keeps lightedLampsCount in step, so turning a lamp off frees a slot. At
    /// level 3, the third lit lamp locks the lamps and triggers the check.
    /// </summary>
    protected virtual void Lamp_Click(object sender)
    {
      if (!active) return;

      var button = sender as Button;
      if (button == null) return;

      if (button.Active)
      {
        button.Active = false;
        lightedLampsCount--;
      }
      else
      {
        button.Active = true;
        lightedLampsCount++;
      }

      if (lightedLampsCount == currentLevel)
      {
        EnableLamps(false);
        TestLamps();
      }
    }

    /// <summary>
    /// Passes only if every drawn lamp is Active; names that are not Buttons are skipped. On
    /// success, the level's Start button is marked Active, the level advances, and the next Start
    /// button is enabled unless the game is complete. On failure, the same Start button is enabled
    /// again. In both cases all lamps are switched off and the count is reset to zero.
    /// </summary>
    protected void TestLamps()
    {
      bool allLit = true;
      foreach (string name in lightedLamps)
      {
        Button button = window.Controls[name] as Button;
        if (button != null)
        {
          if (!button.Active)
          {
            allLit = false;
          }
        }
      }

      if (allLit)
      {
        ((Button)window.Controls["Start" + currentLevel]).Active = true;
        currentLevel++;
        active = false;
        if (!TestForComplite()) ((Button)window.Controls["Start" + currentLevel]).Enable = true;
      }
      else
      {
        active = false;
        ((Button)window.Controls["Start" + currentLevel]).Enable = true;
      }

      HideLamps();
      lightedLampsCount = 0;
    }

    /// <summary>
    /// Draws without replacement: removing each chosen name means the currentLevel lamps are all
    /// different.
    /// </summary>
    protected void GenerateLamps()
    {
      lightedLamps.Clear();
      var controls = new List<string> { "Lamp1", "Lamp2", "Lamp3", "Lamp4", "Lamp5", "Lamp6", "Lamp7", "Lamp8", "Lamp9", "Lamp10", "Lamp11", "Lamp12", "Lamp13", "Lamp14", "Lamp15", "Lamp16" };
      for (int i = 1; i <= currentLevel; i++)
      {
        int index = World.Instance.Random.Next(controls.Count);
        lightedLamps.Add(controls[index]);
        controls.RemoveAt(index);
      }
      ShowLamps();
    }

    /// <summary>
    /// Lights the drawn lamps, then after 1.0 s hides them and sets active, so clicks during the
    /// preview are ignored.
    /// </summary>
    protected void ShowLamps()
    {
      foreach (string name in lightedLamps)
      {
        ((Button)window.Controls[name]).Active = true;
      }
      HOFunctorMgr.Instance.AddFunctor(1.0f, delegate(Object arg) { HideLamps(); active = true; return 0.0f; }, this);
    }

    /// <summary>
    /// Switches off every Lamp button, whether it was drawn or not.
    /// </summary>
    protected void HideLamps()
    {
      foreach (Control ctr in base.Controls[Name].Controls)
      {
        if (ctr.Name.StartsWith("Lamp"))
        {
          var button = ctr as Button;
          if (button != null)
          {
            button.Active = false;
          }
        }
      }
    }

    /// <summary>
    /// Enables or disables every Lamp button.
    /// </summary>
    protected void EnableLamps(bool a_value)
    {
      foreach (Control ctr in base.Controls[Name].Controls)
      {
        if (ctr.Name.StartsWith("Lamp"))
        {
          var button = ctr as Button;
          if (button != null)
          {
            button.Enable = a_value;
          }
        }
      }
    }

    /// <summary>
    /// currentLevel reaches 9 only after level 8 is passed.
    /// </summary>
    protected bool TestForComplite()
    {
      if (currentLevel > 8)
      {
        PuzzleComplete(1.0f);
        return true;
      }
      return false;
    }

    protected override void OnTick(float delta)
    {
      base.OnTick(delta);
    }
  }

  /// <summary>
  /// Fishing puzzle: the bobber moves through random states, and pressing OK while the fish is
  /// biting (Eat) catches it.
  /// </summary>
  public class FishWindow : PuzzleTemplate
  {
    public enum FishingTypes
    {
      Idle,
      TryEat,
      Eat,
    };

    public FishWindow()
    {
      resourceName = @"Gui\MyGUI\FishPuzzle.gui";
    }

    public FishWindow( string a_name )
    {
      resourceName = resourcePath + a_name;
    }

    protected override void OnAttach()
    {
      base.OnAttach();

      // Stores the bobber's starting position, which OnTick uses as the base for the offset, and
      // starts the first tween of PoplavokY to 2.
      poplavok = window.Controls["Poplavok"];
      if (poplavok != null)
      {
        poplavokOrigPos = poplavok.Position;

        TweenPairs values = new TweenPairs();
        values.Add("PoplavokY", 2.0f);
        Tweener t = new Tweener(this, values, Tweener.Linear, 5, 1);
        Tweener.Add(t);
        t.OnComplete(TweenerCompleteFunction, this);
      }


      window.Controls["buttonOk"].MouseDown += ClickOK;
    }

    /// <summary>
    /// Clearing active stops every pending tween callback and ClickOK from doing anything more.
    /// </summary>
    protected override void Closed()
    {
      active = false;
    }

    /// <summary>
    /// The tweens animate this through the "PoplavokY" key, and OnTick adds it to the bobber's
    /// starting Y.
    /// </summary>
    public float PoplavokY { get { return poplavokY; } set { poplavokY = value; } }
    float poplavokY = 0.0f;
    Control poplavok = null;
    Control.ScaleValue poplavokOrigPos;
    FishingTypes fishingState = FishingTypes.Idle;
    int fishCount = 0;
    bool active = true;

    /// <summary>
    /// Each cycle first hides Hand and disables OK. It then picks the next state from randomVal in
    /// the range 0–9. From Idle: 0–2 stays Idle, and anything else goes to TryEat. From TryEat: 0–1
    /// goes to Idle, 2–3 stays TryEat, and 4–9 goes to Eat. From Eat, it always goes to TryEat.
    /// </summary>
    public void TweenerCompleteFunction(Object refObj)
    {
      if (!active) return;

      Control ctrl = window.Controls["Hand"];
      if (ctrl != null) ctrl.Visible = false;
      ctrl = window.Controls["buttonOk"];
      if (ctrl != null) ctrl.Enable = false;

      int randomVal = World.Instance.Random.Next() % 10;
      if (fishingState == FishingTypes.Idle)
      {
        if (randomVal < 3)
          fishingState = FishingTypes.Idle;
        else
          fishingState = FishingTypes.TryEat;
      }
      else if (fishingState == FishingTypes.TryEat)
      {
        if( randomVal < 2)
          fishingState = FishingTypes.Idle;
        else
        if( randomVal < 4)
          fishingState = FishingTypes.TryEat;
        else
          fishingState = FishingTypes.Eat;
      }
      else if (fishingState == FishingTypes.Eat)
      {
        fishingState = FishingTypes.TryEat;
      }

      // Each state dips the bobber by a different depth: Idle to 5, TryEat to 10, and Eat to 18.
      // The matching completion handler brings it back to 0 and calls this method again, which
      // keeps the loop going.
      if (fishingState == FishingTypes.Idle)
      {
        HOFunctorMgr.Instance.AddFunctor(0.001f, delegate(Object arg)
                              {
                                TweenPairs values = new TweenPairs();
                                values.Add("PoplavokY", 5.0f);
                                Tweener t = new Tweener(this, values, Tweener.EaseInOutQuad, 50, 1);
                                Tweener.Add(t);
                                t.OnComplete(TweenerCompleteFunctionIdle, this);
                                return 0.0f;
                              }
                          , this);
      }
      else
        if (fishingState == FishingTypes.TryEat)
        {
          HOFunctorMgr.Instance.AddFunctor(0.001f, delegate(Object arg)
                                {
                                  TweenPairs values = new TweenPairs();
                                  values.Add("PoplavokY", 10.0f);
                                  Tweener t = new Tweener(this, values, Tweener.EaseInCubic, 50, 1);
                                  Tweener.Add(t);
                                  t.OnComplete(TweenerCompleteFunctionTryEat, this);
                                  return 0.0f;
                                }
                            , this);
      }
      else
        if (fishingState == FishingTypes.Eat)
        {
          HOFunctorMgr.Instance.AddFunctor(0.001f, delegate(Object arg)
                                {
                                  TweenPairs values = new TweenPairs();
                                  values.Add("PoplavokY", 18.0f);
                                  Tweener t = new Tweener(this, values, Tweener.EaseInExpo, 30, 1);
                                  Tweener.Add(t);
                                  t.OnComplete(TweenerCompleteFunctionEat, this);
                                  return 0.0f;
                                }
                            , this);
      }
    }

    public void TweenerCompleteFunctionIdle(Object refObj)
    {
      if (!active) return;

      HOFunctorMgr.Instance.AddFunctor(0.001f, delegate(Object arg)
                            {
                              TweenPairs values = new TweenPairs();
                              values.Add("PoplavokY", 0.0f);
                              Tweener t = new Tweener(this, values, Tweener.EaseInOutQuad, 50, 1);
                              Tweener.Add(t);
                              t.OnComplete(TweenerCompleteFunction, this);
                              return 0.0f;
                            }
                        , this);
    }

    public void TweenerCompleteFunctionTryEat(Object refObj)
    {
      if (!active) return;
      HOFunctorMgr.Instance.AddFunctor(0.001f, delegate(Object arg)
                            {
                              TweenPairs values = new TweenPairs();
                              values.Add("PoplavokY", 0.0f);
                              Tweener t = new Tweener(this, values, Tweener.EaseOutCubic, 50, 1);
                              Tweener.Add(t);
                              t.OnComplete(TweenerCompleteFunction, this);
                              return 0.0f;
                            }
                        , this);
    }

    /// <summary>
    /// Shows Hand and enables OK. The bobber returns about 1 s later, and the next cycle hides them
    /// again, so that is the window for catching.
    /// </summary>
    public void TweenerCompleteFunctionEat(Object refObj)
    {
      if (!active) return;

      Control ctrl = window.Controls["Hand"];
      if (ctrl != null) ctrl.Visible = true;
      ctrl = window.Controls["buttonOk"];
      if (ctrl != null) ctrl.Enable = true;

      HOFunctorMgr.Instance.AddFunctor(1.001f, delegate(Object arg)
                            {
                              TweenPairs values = new TweenPairs();
                              values.Add("PoplavokY", 0.0f);
                              Tweener t = new Tweener(this, values, Tweener.EaseInExpo, 30, 1);
                              Tweener.Add(t);
                              t.OnComplete(TweenerCompleteFunction, this);
                              return 0.0f;
                            }
                        , this);
    }

    /// <summary>
    /// Works only in Eat. It sets the state to TryEat and reveals the next fish: fishCount 1 shows
    /// "Fish01".
    /// </summary>
    void ClickOK(Control sender, EMouseButtons button)
    {
      if (!active) return;

      if (fishingState == FishingTypes.Eat)
      {
        window.Controls["Hand"].Visible = false;
        window.Controls["buttonOk"].Enable = false;
        fishingState = FishingTypes.TryEat;
        fishCount++;
        window.Controls["Fish0" + fishCount].Visible = true;
        TestForComplite();
      }
    }

    /// <summary>
    /// Passes when every control whose name starts with "Fish" is visible. It then clears active so
    /// the tween loop stops.
    /// </summary>
    protected bool TestForComplite()
    {
      bool result = true;
      foreach (Control ctr in base.Controls[Name].Controls)
      {
        if (ctr.Name.StartsWith("Fish"))
        {
          if (!ctr.Visible)
          {
            result = false;
          }
        }
      }
      if (result)
      {
        active = false;
        PuzzleComplete(1.0f);
        return true;
      }

      return false;
    }


    /// <summary>
    /// Each tick, while enabled, sets the bobber's Y to its starting Y plus the current PoplavokY.
    /// </summary>
    protected override void OnTick(float delta)
    {
      base.OnTick(delta);

      if (!enabled) return;

      if (poplavok != null)
      {
        Control.ScaleValue position = poplavok.Position;
        Vec2 point = position.Value;
        point.Y = poplavokOrigPos.Value.Y + PoplavokY;
        position.Value = point;
        poplavok.Position = position;
      }
    }
  }

  /// <summary>
  /// Plays a video, then shows each Frame control in turn for 5 s. After the last frame it destroys
  /// the map and world and opens the main menu.
  /// </summary>
  public class VideoWindow : PuzzleTemplate
  {
    VideoBox video = null;
    bool active = false;
    Control currentFrame = null;
    float frameTimer = 0.0f; 
    public VideoWindow()
    {
    }

    public VideoWindow( string a_name )
    {
      resourceName = resourcePath + a_name;
    }

    protected override void OnAttach()
    {      
      base.OnAttach();
   
      m_extraPos = m_origPos;
      MoveWindow(0);

      // Stays null if there is no VideoBox named Video, and then OnTick does nothing beyond the
      // base call.
      video = base.Controls[Name].Controls["Video"] as VideoBox;

      animateControlSpeed = 0.5f;

      TopMost = true;
    }

    /// <summary>
    /// Takes the first Frame control still in the window; frames that are done are removed. When
    /// none are left, it destroys the map and entity world, detaches all controls and adds a new
    /// main menu window.
    /// </summary>
    void FindNextFrame()
    {
      currentFrame = null;
      foreach (Control ctrl in base.Controls[Name].Controls)
      {
        if (ctrl.Name.StartsWith("Frame"))
        {
          currentFrame = ctrl;
          break;

        }
      }

      if (currentFrame == null)
      {
        active = false;

        MapSystemWorld.MapDestroy();
        EntitySystemWorld.Instance.WorldDestroy();

        foreach (Control ctrl in GameEngineApp.Instance.ControlManager.Controls)
        {
          ctrl.SetShouldDetach();
        }
        GameEngineApp.Instance.ControlManager.Controls.Add(new HOMainMenuWindow());

      }
    }

    /// <summary>
    /// Frames start once the video passes 15 s, and active then stays true. A hidden frame with
    /// null UserData is shown and its timer reset. A hidden frame with non-null UserData is treated
    /// as done and removed. A visible frame is hidden after 5 s.
    /// </summary>
    protected override void OnTick(float delta)
    {
      base.OnTick(delta);

      if (video != null)
      {
        if( video.CurrentTime > 15.0f)
        {
          if (!active) active = true;
        }

        if (active)
        {
          if( currentFrame == null)
          {
            FindNextFrame();
          }
          else
          {
            if (!currentFrame.Visible)
            {
              if (currentFrame.UserData == null)
              {
                ShowControl(currentFrame);
                frameTimer = 0.0f;
              }
              else
              {
                base.Controls[Name].Controls.Remove(currentFrame);
                currentFrame = null;
              }
            }
            else
            {
              frameTimer += delta;
              if (frameTimer > 5.0f)
              {
                HideControl(currentFrame);
                frameTimer = 0.0f;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Reports every key as unhandled without calling the base handler.
    /// </summary>
    protected override bool OnKeyDown(KeyEvent e)
    {
      
      return false;
    }
  }
}
