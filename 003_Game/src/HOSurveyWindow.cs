/*
 * Overlay control that loads a dialog layout and dims what lies behind it with black at 0.75
 * alpha. Its Ok and Quit buttons both detach it and start the app's fade-out and exit.
 */
using Engine.MathEx;
using Engine.EntitySystem;
using Engine.UISystem;

namespace Game
{
  public class HOSurveyWindow : Control
  {
    private Control window;

    protected override void OnAttach()
    {
      base.OnAttach();

      // The layout must contain buttons named Ok and Quit, because the casts below look them up by
      // name.
      window = ControlDeclarationManager.Instance.CreateControl("Gui\\MyGUI\\HOSurvey.gui");
      Controls.Add(window);

      BackColor = new ColorValue(0f, 0f, 0f, 0.75f);

      MouseCover = true;

      ((Button)window.Controls["Ok"]).Click += delegate(Button sender)
      {
        SetShouldDetach();
        GameEngineApp.Instance.SetFadeOutScreenAndExit();
      };
      ((Button)window.Controls["Quit"]).Click += delegate(Button sender)
      {
        SetShouldDetach();
        GameEngineApp.Instance.SetFadeOutScreenAndExit();
      };

    }
  }
}
