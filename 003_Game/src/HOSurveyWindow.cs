using UIWindow = Engine.UISystem;
using UIWidgets = Engine.UISystem;
using UIEditors = Engine.UISystem;
using UILayers = Engine.UISystem;
using UIControls = Engine.UISystem;
using Engine.MathEx;
using Engine.EntitySystem;
using Engine.UISystem;

namespace Game
{
  using UIButton = Engine.UISystem.Button;
  using UIControl = Engine.UISystem.Control;

  /// <summary>
  /// Full-screen survey overlay. Either button closes it and then exits the game with a fade.
  /// </summary>
  public class HOSurveyWindow : Control
  {
    private Control window;

    protected override void OnAttach()
    {
      base.OnAttach();

      window = ControlDeclarationManager.Instance.CreateControl("Gui\\MyGUI\\HOSurvey.gui");
      Controls.Add(window);

      // A semi-transparent black background with mouse cover blocks clicks on the controls
      // beneath.
      BackColor = new ColorValue(0f, 0f, 0f, 0.75f);

      MouseCover = true;

      ((UIButton)window.Controls["Ok"]).Click += delegate(UIButton sender)
      {
        SetShouldDetach();
        GameEngineApp.Instance.SetFadeOutScreenAndExit();
      };
      ((UIButton)window.Controls["Quit"]).Click += delegate(UIButton sender)
      {
        SetShouldDetach();
        GameEngineApp.Instance.SetFadeOutScreenAndExit();
      };

    }
  }
}
