/*
 * Runs a timed dance puzzle. Pressing Start triggers the entity "Dancer_Src", resets a 60-second
 * countdown and enables every control whose name starts with "Button". While the round is active,
 * each such button plays its own caption as a one-shot animation on "Dancer_Dest". OnTick lowers
 * the timer and calls TestForComplite. That call fails the round as soon as right is false, and
 * completes the puzzle once time runs out with right still true.
 */
using System;
using Engine;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.UISystem;
using GameCommon;
using Engine.PhysicsSystem;
using GameEntities;

namespace Game {
  public class DancerWindow:PuzzleTemplate {
    private float time = 60f;
    private bool active = false;
    /// <summary>
    /// Only ClickStart sets this here, always to true; once it is false, the next active tick ends
    /// the round as failed.
    /// </summary>
    private bool right = true;

    public bool Right {
      get { return right; }
      set { right = value; }
    }

    public DancerWindow(string a_name) {
      resourceName = resourcePath + a_name;
      active = false;
    }

    protected override void OnAttach() {
      base.OnAttach();

      (window.Controls["Start"] as Button).Click += new Button.ClickDelegate(ClickStart);
      foreach (Control control in base.Controls[Name].Controls) {
        if (control.Name.StartsWith("Button")) {
          Button but = control as Button;
          if (but != null) {
            but.Click += delegate(Button sender) {
              SetDestDancer(sender.Text);
            };
          }
        }
      }
      // Buttons stay disabled until ClickStart, so no pose can be sent before the countdown
      // begins.
      EnableButtons(false);
    }

    private void ClickStart(object sender) {
      HOCollected oSrc = Entities.Instance.GetByName("Dancer_Src") as HOCollected;
      if (oSrc != null) {
        oSrc.doAction();
        time = 60;
        right = true;
        active = true;
        EnableButtons(true);
        ShowControl(Name + "\\Info");
        HideControl(Name + "\\Error");
      }
    }

    /// <summary>
    /// Puts the destination dancer back to its idle animation and unknown status whenever the
    /// window closes.
    /// </summary>
    protected override void Closed() {
      HOCollected oDest = Entities.Instance.GetByName("Dancer_Dest") as HOCollected;
      if (oDest != null) {
        oDest.Status = (int)HOBase.Status.dontKnow;
        oDest.SetAnimation("Idle");
      }
    }

    private void EnableButtons(bool a_enable) {
      foreach (Control control in base.Controls[Name].Controls) {
        if (control.Name.StartsWith("Button")) {
          control.Enable = a_enable;
        }
      }
    }

    private void SetDestDancer(string a_pa) {
      // Clicks outside an active round are ignored even if a button is still enabled.
      if (active == false) return;
      HOCollected oDest = Entities.Instance.GetByName("Dancer_Dest") as HOCollected;
      if (oDest != null) {
        // The button caption serves both as the stored text and as the animation name.
        oDest.TextUserData = a_pa;
        oDest.SetAnimation(a_pa,/*looped = */ false);
        oDest.Status = (int)HOBase.Status.playerPa;
      }
    }

    protected bool TestForComplite() {
      if (right == false) {
        active = false;
        window.Controls["Time\\Counter"].Text = "00";
        HideControl(Name + "\\Info");
        ShowControl(Name + "\\Error");
        HOCollected oDest = Entities.Instance.GetByName("Dancer_Dest") as HOCollected;
        if (oDest != null) {
          oDest.Status = (int)HOBase.Status.dontKnow;
        }
        EnableButtons(false);
        return false;
      } else if (time > 0) {
        // Format "00" rounds, so 59.6 seconds shows as "60".
        window.Controls["Time\\Counter"].Text = time.ToString("00");
        return false;
      }
      // Reached only when time is zero or below with right still true.
      EnableButtons(false);
      PuzzleComplete();
      active = false;
      return true;
    }

    protected override void OnTick(float delta) {
      base.OnTick(delta);
      if (!active) return;
      time -= delta;
      TestForComplite();
    }
  }
}
