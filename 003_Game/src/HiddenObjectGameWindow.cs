/*
 * Runs the in-game screen of a hidden-object level. It builds the HUD and turns mouse and key
 * input into object clicks, inventory drags, camera moves along a curve and zoom, and it draws the
 * timer, hint cooldown and avatar dialog. Game logic drives it mainly through GameMap's
 * screen-message queue, which OnRender drains every frame as a small command language ("inv_add:",
 * "pic_add:", "wnd:..." and so on), and through GameMap's function queue for camera queries.
 * OnTick advances level time, help cooldown, dialog fades and camera travel, and
 * OnGetCameraTransform then turns the curve time and zoom factor into the camera pose. State
 * survives saves as numbered "command" strings and dialog entries written in OnBeforeWorldSave and
 * replayed in OnAttach.
 */
#region Using directives

using System;
using System.IO;
using System.Collections.Generic;
using Engine;
using Engine.MathEx;
using Engine.UISystem;
using Engine.FileSystem;
using Engine.EntitySystem;
using Engine.Renderer;
using Engine.MapSystem;
using Engine.Networking;
using Engine.Utils;
using System.Reflection;
using Engine.SoundSystem;
using GameEntities;

#endregion

namespace Game
{
	/// <summary>
	/// The code treats a Controls.Count of 1 as meaning only the HUD is open, and any higher count
	/// as meaning another window sits on top; input, cursor and tick logic all branch on that.
	/// </summary>
	public class HiddenObjectGameWindow : GameWindow
	{
		/// <summary>
		/// Curve the camera travels along. GameMap.Instance.CurrentCameraCurveTime is the position
		/// on it, and it is assigned only through SetMapCameraCurve.
		/// </summary>
		private MapCameraCurve mapCameraCurve = null;
		/// <summary>
		/// Inventory item that currently follows the cursor. OnRender moves it to the mouse every
		/// frame, and each cancel path puts it back at its m_pos and sets GameMap.Instance.Cursor
		/// to "none".
		/// </summary>
		private InvertoryItem attachedItem = null;

		/// <summary>
		/// Running time that OnTick wraps back by 0.4 s, so it stays within 0 to 0.4.
		/// </summary>
		private float cursorAniTime = 0.0f;
		/// <summary>
		/// Drives the avatar blink cycle in OnTick and is reset to 0 once it passes 5 s.
		/// </summary>
		private float blinkerAniTime = 0.0f;
		/// <summary>
		/// Avatar dialog state. FadeOn and FadeOff are advanced on each tick by ShowDialog and
		/// HideDialog, which finish in Shown and Hidden respectively.
		/// </summary>
		public WindowStatus avatarDialogWin = WindowStatus.WindowHidden;
		/// <summary>
		/// GameMap time at which the current dialog fade started. Fade progress is twice the
		/// seconds since then, so a full fade takes 0.5 s.
		/// </summary>
		private float showDialogTime = 0.0f;
		/// <summary>
		/// Path inside hudControl of the dialog control the bubbles lead to, either "Dialog" or
		/// "Panel\\DialogSmall"; it is also written to the save.
		/// </summary>
		private string currentDialogName = "Dialog";
		/// <summary>
		/// Cursor shown when nothing is under the mouse. OnMouseDown switches it to the click
		/// variant while the left button is held, and OnMouseUp switches it back.
		/// </summary>
		private string currentDefaultCursor = "HO\\Cursors\\Standart.cur";
		/// <summary>
		/// Set and cleared by ToggleScene and read by Glow.
		/// </summary>
		private bool togglerActivated = false;

		/// <summary>
		/// One line of on-screen text plus the seconds it has left; AddScreenMessage creates these
		/// and OnTick counts them down.
		/// </summary>
		private class ScreenMessage
		{
			public string text;
			public float timeRemaining;
		}

		/// <summary>
		/// Local on-screen lines, oldest first, capped at 20 by AddScreenMessage.
		/// </summary>
		private List<ScreenMessage> screenMessages = new List<ScreenMessage>();

		/// <summary>
		/// Root of the HUD loaded from HOHUD.gui. Its children are looked up by backslash paths
		/// such as "Panel\\Help".
		/// </summary>
		public Control hudControl;

		/// <summary>
		/// True while a Camera Left or Right button moves the view. OnTick clears it when the curve
		/// time crosses a curve point.
		/// </summary>
		private bool cameraControlByButtons = false;
		/// <summary>
		/// True while the camera returns to GameMap.DefaultCameraCurveTime. OnTick clears it on
		/// arrival.
		/// </summary>
		private bool cameraFlyToHome = false;
		/// <summary>
		/// Direction and speed of a button move, either +0.01 or -0.01. OnTick scales it by 300 per
		/// second, giving 3 curve-time units per second.
		/// </summary>
		private float mapCameraCurveTimeDelta = 0.0f;

		/// <summary>
		/// Together with followObject, this turns the camera to face that object, both in cut
		/// scenes and on the curve. The "FollowObject:" message sets it.
		/// </summary>
		private bool cameraFollowObject = false;
		private MapObject followObject = null;

		private float cameraDriftPhase = 0; // Смещение камеры
		private Vec3 cameraDrift = new Vec3(0, 0, 0);
		private Vec3 previousCameraDrift = new Vec3(0, 0, 0);

		/// <summary>
		/// In relative mouse mode, OnMouseMove stores MousePosition here. OnTick uses X as a
		/// movement amount along the curve and then zeroes both parts.
		/// </summary>
		public Vec2 mouseOffset;
		/// <summary>
		/// Screen position of the highlighted object at the moment the highlight began;
		/// ProcessRectMousePosition measures how far it has moved since then.
		/// </summary>
		Vec2 _startPositionOnGlow = new Vec2(0, 0);
		/// <summary>
		/// Object behind HighlightedNode, or null when that node carries no HOCollected.
		/// </summary>
		HOCollected _highlightedObject = null;

		//Zoom -----------------------
		private bool zoomEnabled = true;
		/// <summary>
		/// Zoom moves through Off, Increase, On, Decrease and back to Off. ZoomInc accepts a
		/// request only from Off and ZoomDec only from On, so input is ignored while an animation
		/// runs.
		/// </summary>
		public enum ZoomState
		{
			ZoomOff,
			ZoomIncrease,
			ZoomDecrease,
			ZoomOn,

			/// <summary>
			/// Not a state but a functor id. Both zoom animations register under it, so
			/// RemoveFunctor(ZoomID) cancels whichever one is running before another starts, and
			/// ZoomDisable and ZoomEnable cancel it too.
			/// </summary>
			ZoomID = 255,
		}
		/// <summary>
		/// Remembers that a camera move forced the view out of zoom, so that ReZoom(true) zooms
		/// back in once the move ends.
		/// </summary>
		private bool zoomRepeat = false;
		private ZoomState zoom = ZoomState.ZoomOff;
		/// <summary>
		/// Distance in world units that the camera is pushed toward the point under the cursor,
		/// kept between 0 and maxZoomFactor.
		/// </summary>
		private float zoomFactor = 0.0f;
		private float maxZoomFactor = 20.0f;
		/// <summary>
		/// Each run of a zoom functor changes zoomFactor by Entity.TickDelta times this value. With
		/// a TickDelta of 0.05, for example, each run adds 4, and five runs reach the maximum of
		/// 20.
		/// </summary>
		private float zoomSpeed = 80.0f;

		//Menu -----------------------
		bool menuEnabled = true;

		/// <summary>
		/// The HUD is created and its buttons hooked first, then the camera curve and cursor are
		/// set, then saved state is replayed. Saved commands are only queued on GameMap here and
		/// take effect when the next OnRender drains that queue.
		/// </summary>
		protected override void OnAttach()
		{
			base.OnAttach();

			hudControl = ControlDeclarationManager.Instance.CreateControl("GUI\\MyGUI\\HOHUD.gui");
			Controls.Add(hudControl);

			// When a cut scene starts, every held key and mouse button is released so that no
			// input stays stuck through it, and the panel, camera and zoom groups of the HUD are
			// hidden. When it ends they are shown again.
			if (CutSceneManager.Instance != null)
			{
				CutSceneManager.Instance.CutSceneEnableChange += delegate(CutSceneManager manager)
				{
					if (manager.CutSceneEnable)
					{
						EngineApp.Instance.KeysAndMouseButtonUpAll();
						GameCommon.GameControlsManager.Instance.DoKeyUpAll();

						hudControl.Controls["Panel"].Visible = false;
						hudControl.Controls["Camera"].Visible = false;
						hudControl.Controls["Zoom"].Visible = false;
					}
					else
					{
						// A button held through the end of the cut scene is released after it, so
						// the fast-forward of OnMouseDown is ended here.
						EngineApp.Instance.TimeScale = 1;
						Engine.SoundSystem.SoundWorld.Instance.MasterChannelGroup.Pitch = 1;
						hudControl.Controls["Panel"].Visible = true;
						hudControl.Controls["Camera"].Visible = true;
						hudControl.Controls["Zoom"].Visible = true;
					}
				};
			}

			((Button)hudControl.Controls["Panel\\Menu"]).Click += new Button.ClickDelegate(delegate(Button sender) { ShowMainMenu(); });
			((Button)hudControl.Controls["Panel\\Help"]).Click += new Button.ClickDelegate(delegate(Button sender) { DoHelp(); });
			((Button)hudControl.Controls["Panel\\SkipButton"]).Click += new Button.ClickDelegate(delegate(Button sender) { DoSkip(); });
			((Button)hudControl.Controls["Panel\\Pause"]).Click += new Button.ClickDelegate(delegate(Button sender) { Controls.Add(new HOPauseWindow()); });

			((Button)hudControl.Controls["Panel\\Avatar"]).Click += new Button.ClickDelegate(delegate(Button sender)
			{
				// The avatar button toggles the dialog. A click while it is anywhere but Hidden
				// fades it out; otherwise the click plays the sound, resets the avatar emotion and
				// starts a FadeOn that OnTick carries forward.
				if (avatarDialogWin != WindowStatus.WindowHidden)
				{
					HideDialog(currentDialogName);
				} else {
					GameEngineApp.Instance.ControlManager.PlaySound("HO/Sounds/main_dialog.ogg");

					SetDisabledAvatar("Standart");
					avatarDialogWin = WindowStatus.WindowFadeOn;
					showDialogTime = GameMap.Instance.Time;
					currentDialogName = "Dialog";

					// CloseControlWindow runs first, yet the loop below still switches to the
					// small dialog whenever a Kran, Katapulta or KranVertolet window is present in
					// Controls.
					CloseControlWindow();

					foreach (Control control in Controls)
					{
						KranWindow kran = control as KranWindow;
						KatapultaWindow katapulta = control as KatapultaWindow;
						KranVertoletWindow kranVertolet = control as KranVertoletWindow;

						if (kran != null || katapulta != null || kranVertolet != null)
						{
							currentDialogName="Panel\\DialogSmall";
						}
					}

					// Only when the map has a help text is it translated (keyed by the map name
					// plus "Avatar") into the message. The dialog's Text then becomes "AvatarWin",
					// which FastHideDialog later hands to GameMap.OnDialogClosed to identify which
					// dialog closed.
					if (GameMap.Instance.AvatarHelp != "")
					{
						Control msg = hudControl.Controls[currentDialogName + "\\Message"];
						if (msg != null)
						{
							msg.Text = LanguageManager.Instance.Translate(GameMap.Instance.Name + "Avatar", GameMap.Instance.AvatarHelp);
						}

						Control dialog = hudControl.Controls[currentDialogName];
						if (dialog != null)
						{
							dialog.Text = "AvatarWin";
						}
					}
				}
			});

			((Button)hudControl.Controls["Panel\\DialogBig\\Close"]).Click += new Button.ClickDelegate(delegate(Button sender) { avatarDialogWin = WindowStatus.WindowFadeOff; showDialogTime = GameMap.Instance.Time; });
			((Button)hudControl.Controls["Panel\\DialogSmall\\Close"]).Click += new Button.ClickDelegate(delegate(Button sender) { avatarDialogWin = WindowStatus.WindowFadeOff; showDialogTime = GameMap.Instance.Time; });
			// A press anywhere inside the small dialog's screen rectangle starts its fade-out.
			hudControl.Controls["Panel\\DialogSmall"].MouseDown += new Control.MouseButtonDelegate(delegate(Control sender, EMouseButtons button) 
			{ 
				if (sender.GetScreenRectangle().IsContainsPoint( EngineApp.Instance.MousePosition ) )
				{
					avatarDialogWin = WindowStatus.WindowFadeOff;
					showDialogTime = GameMap.Instance.Time;
				}
			});

			((Button)hudControl.Controls["Camera\\Right"]).MouseDown += new Control.MouseButtonDelegate(delegate(Control sender, EMouseButtons button)
				{
					// Camera buttons act only when the camera is not under free control. Starting
					// a move zooms out first, and ReZoom remembers this, because OnTick moves the
					// camera along the curve only while zoom is Off.
					if (!GameWindow.Instance.ControlCameraEnabled )
					{
						cameraControlByButtons = true;
						ReZoom(false);
						mapCameraCurveTimeDelta = 0.01f;
					}
				});

			((Button)hudControl.Controls["Camera\\Default"]).Click += new Button.ClickDelegate(delegate(Button sender)
			{
				// Flying home also zooms out. Since OnTick moves the camera only once zoom reaches
				// Off, the flight begins after the zoom-out animation ends.
				cameraFlyToHome = true;
				ZoomDec();
			});

			((Button)hudControl.Controls["Camera\\Left"]).MouseDown += new Control.MouseButtonDelegate(delegate(Control sender, EMouseButtons button)
				{
					// Besides the direction, the left button moves the curve time down by 0.001
					// before travel starts.
					if (!GameWindow.Instance.ControlCameraEnabled)
					{

						cameraControlByButtons = true;
						ReZoom(false);
						mapCameraCurveTimeDelta = -0.01f;
						GameMap.Instance.CurrentCameraCurveTime -= 0.001f;
					}
				});

			((Button)hudControl.Controls["Zoom\\ZoomIn"]).Click += new Button.ClickDelegate(delegate(Button sender) { ZoomInc(); });
			((Button)hudControl.Controls["Zoom\\ZoomOut"]).Click += new Button.ClickDelegate(delegate(Button sender) { ZoomDec(); });

			// Uses the curve stored on GameMap; when that is null, SetMapCameraCurve falls back to
			// the first curve found among the map's children.
			SetMapCameraCurve( GameMap.Instance.CurrentMapCurve );

			SetCursor(currentDefaultCursor);

			{//Load messages and notes
				// Saved HUD commands sit under the keys "command0", "command1" and so on. Reading
				// stops at the first missing index, so a gap ends the load, and each string found
				// is queued again on GameMap.
				int index = 0;
				while (true)
				{
					string message = World.Instance.GetCustomSerializationValue("command" + index.ToString()) as string;
					if (message == null)
						break;
					
					GameMap.Instance.AddScreenMessage(message);

					index++;
				}

				// Notes saved by OnBeforeWorldSave come back through serializeList. The list is
				// emptied afterwards because OnBeforeWorldSave appends to that same list.
				for (int i = 0; i < GameMap.Instance.serializeList.Count; i++)
				{
					GameMap.ScreenNote item = GameMap.Instance.serializeList[i] as GameMap.ScreenNote;
					GameMap.Instance.RestoreNote(item);
				}
				GameMap.Instance.serializeList.Clear();

				// Rebuilds the progress bar: OnRender turns "Progress:N" into a bar width of N.
				GameMap.Instance.AddScreenMessage("Progress:" + GameMap.Instance.ProgressCurrent);
			}

			{//Load AvatarDialog
				// A dialog that was open at save time reopens with a fresh fade-in. Its name and
				// message arrive as "Name:" and "Message:" messages, which OnRender applies to the
				// controls of currentDialogName, so currentDialogName must be set before those
				// messages are handled.
				string avatarDialog = World.Instance.GetCustomSerializationValue("avatarDialog") as string;
				if (avatarDialog != null && avatarDialog != "")
				{
					string avatarDialogName = World.Instance.GetCustomSerializationValue("avatarDialogName") as string;
					string avatarDialogMessage = World.Instance.GetCustomSerializationValue("avatarDialogMessage") as string;
					string avatarDialogEmotion = World.Instance.GetCustomSerializationValue("avatarEmotion") as string;

					avatarDialogWin = WindowStatus.WindowFadeOn;
					showDialogTime = GameMap.Instance.Time;
					currentDialogName = avatarDialog;
					GameMap.Instance.AddScreenMessage("Name:" + avatarDialogName);
					GameMap.Instance.AddScreenMessage("Message:" + avatarDialogMessage);
					SetDisabledAvatar(avatarDialogEmotion);
				}
			}

			// ToggleScene is attached to a static event, so it runs for every toggle scene the
			// manager switches.
			ToggleSceneManager.OnToggle += new ToggleSceneManager.ToggleDelegate(ToggleScene);

			InitConsoleCommands();
		}

		/// <summary>
		/// An explicit curve becomes current on GameMap as well, and all registered glow is
		/// dropped. With null, the first MapCameraCurve among the map's children is taken without
		/// telling GameMap, and the field ends up null if there is none. The camera buttons are
		/// hidden when the curve has a single point, since there is nothing to move between.
		/// </summary>
		private void SetMapCameraCurve(MapCameraCurve a_curve)
		{
			if (a_curve != null)
			{
				mapCameraCurve = a_curve;
				GameMap.Instance.CurrentMapCurve = a_curve;
				GlowTextureManager.Instance.UnregisterGlowAll();
			}
			else
			{
				foreach (Entity entity in Map.Instance.Children)
				{
					mapCameraCurve = entity as MapCameraCurve;
					if (mapCameraCurve != null)
						break;
				}
			}

			if (mapCameraCurve != null)
			{
				if (mapCameraCurve.Points.Count == 1)
				{
					hudControl.Controls["Camera"].Visible = false;
				}
				else
				{
					hudControl.Controls["Camera"].Visible = true;
				}
			}
		}


		protected void ToggleScene(ToggleSceneManager manager, ToggleSceneManager.TogglePhase phase)
		{
			// Camera phases save the current camera, switch to the toggle scene's camera with free
			// control and hide zoom and menu. AfterDone restores all of it. Other phases open the
			// "shahta" mini-game, or flag the "pogreb" scene (which keeps hover highlighting
			// active) and open its ToggleExitWindow.
			if ((phase & ToggleSceneManager.TogglePhase.Camera) == ToggleSceneManager.TogglePhase.Camera)
			{
				// The Old* camera values are stored on the manager object, so AfterDone can
				// restore exactly the view that was active before BeforeInit; the field of view is
				// taken from the map in both phases.
				if (phase == ToggleSceneManager.TogglePhase.BeforeInit)
				{
					if (RendererWorld.Instance != null)
					{
						manager.OldCameraPosition = RendererWorld.Instance.DefaultCamera.Position;
						manager.OldCameraDirection = RendererWorld.Instance.DefaultCamera.Direction;
						manager.OldCameraUp = RendererWorld.Instance.DefaultCamera.FixedUp;
					}

					if (GameWindow.Instance != null)
					{
						GameWindow.Instance.ControlCameraEnabled = true;
						GameWindow.Instance.FreeCameraEnabled = true;
					}

					if (RendererWorld.Instance != null)
					{
						RendererWorld.Instance.DefaultCamera.FixedUp = manager.CameraUp;
						if (Map.Instance != null)
						{
							RendererWorld.Instance.DefaultCamera.Fov = Map.Instance.Fov;
						}
						RendererWorld.Instance.DefaultCamera.Position = manager.CameraPosition;
						RendererWorld.Instance.DefaultCamera.Direction = manager.CameraDirection;
					}
					
					if (hudControl != null)
					{
						if (hudControl.Controls["Camera"] != null)
							hudControl.Controls["Camera"].Visible = false;

						if (hudControl.Controls["Zoom"] != null)
							hudControl.Controls["Zoom"].Visible = false;
					}

					MenuDisable();
				}
				else if (phase == ToggleSceneManager.TogglePhase.AfterDone)
				{
					if (GameWindow.Instance != null)
					{
						GameWindow.Instance.ControlCameraEnabled = false;
						GameWindow.Instance.FreeCameraEnabled = false;
					}

					if (RendererWorld.Instance != null)
					{
						RendererWorld.Instance.DefaultCamera.FixedUp = manager.OldCameraUp;
						RendererWorld.Instance.DefaultCamera.Fov = Map.Instance.Fov;
						RendererWorld.Instance.DefaultCamera.Position = manager.OldCameraPosition;
						RendererWorld.Instance.DefaultCamera.Direction = manager.OldCameraDirection;
					}

					if (hudControl != null)
					{
						if (hudControl.Controls["Camera"] != null)
							hudControl.Controls["Camera"].Visible = true;

						if (hudControl.Controls["Zoom"] != null)
							hudControl.Controls["Zoom"].Visible = true;
					}

					MenuEnable();
				}
			}
			else
			{
				// Phases are tested as bit flags, so a phase value that carries AfterInit matches
				// here even when it carries other bits too.
				if ((phase & ToggleSceneManager.TogglePhase.AfterInit) == ToggleSceneManager.TogglePhase.AfterInit)
				{
					// мини-игры
					if (manager.Name.ToLower().Contains("shahta"))
					{
						Controls.Add(new ShahtaWindow(manager));
					}
					// подтапливание
					else if (manager.Name.ToLower().Contains("pogreb"))
					{
						togglerActivated = true;
						Controls.Add(new ToggleExitWindow(manager));
					}
				}
				else if ((phase & ToggleSceneManager.TogglePhase.AfterShutdown) == ToggleSceneManager.TogglePhase.AfterShutdown)
				{
					if (manager.Name.ToLower().Contains("pogreb"))
					{
						togglerActivated = false;
					}
				}
			}
		}


		// Command
		#region Command
		public void InitConsoleCommand(string name, GameCommon.EngineConsole.Command.Method handler)
		{
			// Removing the command first means a command of the same name is replaced, so
			// re-attaching a new window binds the handler to the new instance and its Controls.
			GameCommon.EngineConsole.Instance.RemoveCommand(name);
			GameCommon.EngineConsole.Instance.AddCommand(name, handler);
		}
		/// <summary>
		/// Same as the overload above, but registers a description text with the command.
		/// </summary>
		public void InitConsoleCommand(string name, GameCommon.EngineConsole.Command.Method handler, string desc)
		{
			GameCommon.EngineConsole.Instance.RemoveCommand(name);
			GameCommon.EngineConsole.Instance.AddCommand(name, handler, desc);
		}

		/// <summary>
		/// Each puzzle command opens its window as a child control. Commands in the second group
		/// pass their argument string straight to the window constructor, described to the console
		/// as a resource name.
		/// </summary>
		private void InitConsoleCommands()
		{
			InitConsoleCommand("GoldCoinsPuzzle", delegate(string a) { Controls.Add(new GoldCoinsWindow()); });
			InitConsoleCommand("PyramidPuzzle", delegate(string a) { Controls.Add(new PyramidWindow()); });
			InitConsoleCommand("GirlPuzzle", delegate(string a) { Controls.Add(new GirlWindow()); });
			InitConsoleCommand("NinjasPuzzle", delegate(string a) { Controls.Add(new NinjasWindow()); });
			InitConsoleCommand("LypaPuzzle", delegate(string a) { Controls.Add(new LypaWindow()); });
			InitConsoleCommand("BalistaPuzzle", delegate(string a) { Controls.Add(new BalistaWindow()); });
			InitConsoleCommand("SkafandrPuzzle", delegate(string a) { Controls.Add(new SkafandrWindow()); });
			InitConsoleCommand("KolodetsPuzzle", delegate(string a) { Controls.Add(new KolodetsWindow()); });
			InitConsoleCommand("SundukPuzzle", delegate(string a) { Controls.Add(new SundukWindow()); });
			InitConsoleCommand("SeifPuzzle", delegate(string a) { Controls.Add(new SeifWindow()); });
			InitConsoleCommand("RobotCodePuzzle", delegate(string a) { Controls.Add(new RobotCodeWindow()); });
			InitConsoleCommand("LampPuzzle", delegate(string a) { Controls.Add(new LampWindow()); });
			InitConsoleCommand("PoisonPuzzle", delegate(string a) { Controls.Add(new PoisonWindow()); });
			InitConsoleCommand("KislorodPuzzle", delegate(string a) { Controls.Add(new KislorodWindow()); });
			InitConsoleCommand("KolbaPuzzle", delegate(string a) { Controls.Add(new KolbaWindow()); });
			InitConsoleCommand("PicHorsePuzzle", delegate(string a) { Controls.Add(new PicHorseWindow()); });
			InitConsoleCommand("NightPuzzle", delegate(string a) { Controls.Add(new NightWindow()); });
			InitConsoleCommand("KosmonaftPuzzle", delegate(string a) { Controls.Add(new KosmonaftWindow()); });

			InitConsoleCommand("ElPuzzle", delegate(string arguments) { Controls.Add(new ElWindow(arguments)); }, "\"resource name\"");
			InitConsoleCommand("FifteenPuzzle", delegate(string arguments) { Controls.Add(new FifteenWindow(arguments)); }, "\"resource name\"");
			InitConsoleCommand("PuzzleTemplate", delegate(string arguments) { Controls.Add(new PuzzleTemplate(arguments)); }, "\"resource name\"");
			InitConsoleCommand("FreskaPuzzle", delegate(string arguments) { Controls.Add(new FreskaWindow(arguments)); }, "\"resource name\"");
			InitConsoleCommand("DoorPuzzle", delegate(string arguments) { Controls.Add(new DoorWindow(arguments)); }, "\"resource name\"");
			InitConsoleCommand("MusicPuzzle", delegate(string arguments) { Controls.Add(new MusicWindow(arguments)); }, "\"resource name\"");
			InitConsoleCommand("DinamitPuzzle", delegate(string arguments) { Controls.Add(new DinamitWindow(arguments)); }, "\"resource name\"");
			InitConsoleCommand("DancerPuzzle", delegate(string arguments) { Controls.Add(new DancerWindow(arguments)); }, "\"resource name\"");
			InitConsoleCommand("ZamokPuzzle", delegate(string arguments) { Controls.Add(new ZamokWindow(arguments)); }, "\"resource name\"");
			InitConsoleCommand("MagicRingsPuzzle", delegate(string arguments) { Controls.Add(new MagicRingsWindow(arguments)); }, "\"resource name\"");
			InitConsoleCommand("MozgPuzzle", delegate(string arguments) { Controls.Add(new MozgWindow(arguments)); }, "\"resource name\"");
			InitConsoleCommand("FishPuzzle", delegate(string arguments) { Controls.Add(new FishWindow(arguments)); }, "\"resource name\"");
			InitConsoleCommand("ConverterPuzzle", delegate(string arguments) { Controls.Add(new ConverterWindow(arguments)); }, "\"resource name\"");
			InitConsoleCommand("MisterPuzzle", delegate(string arguments) { Controls.Add(new MisterWindow(arguments)); }, "\"resource name\"");
			InitConsoleCommand("SkipButtonTime", delegate(string arguments) { SkipButtonTime(arguments); }, "\"resource name\"");
			
			// Statistics receive the whole seconds of level time and the help counter.
			InitConsoleCommand("Statistics", delegate(string a) { Controls.Add(new HOStatisticsWindow( (int)GameMap.Instance.Time, GameMap.Instance.HelpUsed )); });
			InitConsoleCommand("HideHUD", delegate(string arguments) { if (hudControl != null) hudControl.Visible = false; }, "\"resource name\"");

			InitConsoleCommand("VideoWindow", delegate(string arguments) { Controls.Add(new VideoWindow(arguments)); }, "\"resource name\"");

			// "cmd X" queues "wnd:X" on GameMap, so OnRender treats it like a game message: a
			// known window name opens that window, and anything else is run as a console command.
			InitConsoleCommand("cmd", delegate(string arguments) { GameMap.Instance.AddScreenMessage("wnd:"+arguments); }, "\"resource name\"");

			InitConsoleCommand("Delay", delegate(string arguments) { ConsoleDelayCommand(arguments); }, "\"msec command\"");


			InitConsoleCommand("Skip", delegate(string arguments) { Skip(arguments); }, "\"skip name\"");

			// Fades the music out over 2 s and, through Delay, opens the statistics after the same
			// 2 s.
			InitConsoleCommand("LevelFinished", delegate(string a) {
				SlideMusicVolume(2);
				GameCommon.EngineConsole.Instance.ExecuteString("Delay 2 Statistics");
			});
			InitConsoleCommand("Survey", delegate(string a) { Controls.Add(new HOSurveyWindow()); });
		}

		/// <summary>
		/// Applies the time to every open PuzzleTemplate. float.Parse throws FormatException on
		/// text that is not a number, and nothing here catches it.
		/// </summary>
		public void SkipButtonTime(string arguments)
		{

			float time = float.Parse(arguments);
			
			foreach (Control control in Controls)
			{
				PuzzleTemplate puzzle = control as PuzzleTemplate;
				if (puzzle != null)
				{
					puzzle.SetSkipButtonTime( time );
				}
			}
		}

		/// <summary>
		/// Lowers music volume by 0.01 per run, with runs spaced a_time / 100 apart, so 100 runs
		/// span a_time seconds. For a_time 2 the runs are 0.02 s apart, the volume falls 0.5 per
		/// second, and a volume of 1.0 reaches 0 after 2 s. The functor stops once volume reaches 0
		/// or the time is used up.
		/// </summary>
		public void SlideMusicVolume(float a_time)
		{
			float time = a_time;
			float step = time / 100;
			HOFunctorMgr.Instance.AddFunctor(step, delegate(object arg)
			{
				// Without a music channel group only the countdown runs.
				if (GameCommon.GameMusic.MusicChannelGroup != null)
				{
					float vol = GameCommon.GameMusic.MusicChannelGroup.Volume;
					vol -= 0.01f;
					if (vol > 0)
					{
						GameCommon.GameMusic.MusicChannelGroup.Volume = vol;
					}
					else
					{
						GameCommon.GameMusic.MusicChannelGroup.Volume = 0.0f;
						return 0.0f;
					}

				}

				time -= step;
				if (time < 0)
				{
					return 0.0f;
				}

				return step;
			}, null);
		}

		/// <summary>
		/// The names "none", "false" and "hide" hide the skip button and give back zoom and menu.
		/// Any other name disables zoom and menu, and only in easy mode also shows the button
		/// labelled with that name; DoSkip later sends that label to GameMap.OnSkip.
		/// </summary>
		public void Skip(string arguments)
		{
			Control skip = hudControl.Controls["Panel\\SkipButton"];

			string skipName = arguments.Trim();
								
			if (skip != null)
			{
				if (skipName == "none" || skipName == "false" || skipName == "hide")
				{
					skip.Visible = false;
					ZoomEnable();
					MenuEnable();
				}
				else
				{
					if (GameEngineApp.Instance.EasyMode)
					{
						// A new skip name resets the respawn time of an ExtraButton and disables
						// it; repeating the current name leaves its timer alone.
						if (skip.Text != skipName)
						{
							ExtraButton extraButton = skip as ExtraButton;
							if (extraButton != null)
							{
								extraButton.ResetRespawnTime();
								skip.Enable = false;
							}
						}
						skip.Text = skipName;
						skip.Visible = true;
					}

					ZoomDisable();
					MenuDisable();
				}
			}
		}

		/// <summary>
		/// The first word is a delay in seconds and the rest is run as a console command after that
		/// delay. For "2 Statistics", parts is {"2", "Statistics"}, time is 2, and "Statistics"
		/// runs 2 s later. Input with no space is ignored, and a non-numeric first word makes
		/// float.Parse throw.
		/// </summary>
		public void ConsoleDelayCommand(string arguments)
		{
			char[] space = {' '};
			string[] parts = arguments.Split(space);
			if (parts.Length < 2)
				return;

			float time = float.Parse(parts[0]);
			arguments = arguments.Replace(parts[0] + " ", "");

			HOFunctorMgr.Instance.AddFunctor(time, delegate(object arg)
			{
				GameCommon.EngineConsole.Instance.ExecuteString(arguments);
				return 0.0f;
			}, null);
		}

		#endregion



		/// <summary>
		/// Clears the custom values OnAttach read, so the next window attached starts without this
		/// session's saved commands.
		/// </summary>
		protected override void OnDetach()
		{
			base.OnDetach();

			if (World.Instance != null)
				World.Instance.ClearAllCustomSerializationValues();
		}

		/// <summary>
		/// While another window is open the standard cursor is forced, whatever was asked for. A
		/// file name that does not exist becomes null before it is handed to the application.
		/// </summary>
		protected void SetCursor(string a_cursorName)
		{
			if (Controls.Count > 1)
			{
				a_cursorName = "HO\\Cursors\\Standart.cur";
			}

			if (GameEngineApp.ShowRealSystemCursor)
			{
				a_cursorName = "";
			}

			if (!VirtualFile.Exists(a_cursorName))
				a_cursorName = null;

			if ( GameEngineApp.Instance.ControlManager != null )
				GameEngineApp.Instance.SystemCursorFileName = a_cursorName;
			EngineApp.Instance.ShowSystemCursor = true;
		}

		/// <summary>
		/// Ignored during cut scenes. In relative mode the position is kept for OnTick as a
		/// movement amount; after the base handling, the hover highlight is refreshed.
		/// </summary>
		protected override void OnMouseMove()
		{
			if (IsCutSceneEnabled())
				return;

			if (EngineApp.Instance.MouseRelativeMode)
			{
				mouseOffset = MousePosition;
			}

			base.OnMouseMove();
			Glow();
		}

		/// <summary>
		/// Tests the control's mouse position against the alpha mask registered for its background
		/// texture name. A texture with no mask counts as a miss.
		/// </summary>
		protected bool PixelCollisionDetect(Control a_control)
		{
			TextureMaskManager.Mask mask = TextureMaskManager.GetMask(a_control.BackTexture.Name);
			if (mask != null)
			{
				if (mask.GetValue(a_control.MousePosition) == true)
				{
					return true;
				}
			}

			return false;
		}
		/// <summary>
		/// Hover picking runs only when the camera is not under free control (or a toggle scene set
		/// togglerActivated), no button move or flight home is running, and the cursor is not over
		/// an inventory item while nothing is attached. CursorOverInvertoryItem also sets the
		/// cursor: with an item attached it returns true and picking still runs, and
		/// GetObjectByCursor then keeps the move cursor on a miss because an item is attached. When
		/// no picking runs, the highlight is cleared.
		/// </summary>
		private void Glow()
		{
			SceneNode node = null;
			if ( ( !GameWindow.Instance.ControlCameraEnabled || togglerActivated ) && ( !cameraControlByButtons && !cameraFlyToHome ) && !(CursorOverInvertoryItem() && attachedItem == null))
			{
				GetObjectByCursor(ref node);
			}

			HighlightedNode = node;
		}

		/// <summary>
		/// All custom values are cleared first so that entries from an earlier save, such as a
		/// higher command index or a dialog that has since closed, cannot survive.
		/// </summary>
		public override void OnBeforeWorldSave()
		{
			base.OnBeforeWorldSave();

			World.Instance.ClearAllCustomSerializationValues();

			int index = 0;

			{//Save inventory items into world entity
				// Inventory items are written before pictures, and the index continues across both
				// groups. With two items and one picture, the keys are command0 and command1 for
				// the items and command2 for the picture; OnAttach replays them in that order.
				foreach (Control control in hudControl.Controls["Panel"].Controls)
				{
					InvertoryItem inventoryItem = control as InvertoryItem;
					if (inventoryItem != null)
					{
						World.Instance.SetCustomSerializationValue("command" + index.ToString(), inventoryItem.Command);
						index++;
					}
				}
			}

			{//Save pics into world entity
				foreach (Control control in hudControl.Controls["Panel"].Controls)
				{
					PicItem pic = control as PicItem;
					if (pic != null)
					{
						World.Instance.SetCustomSerializationValue("command" + index.ToString(), pic.Command);
						index++;
					}
				}
			}

			{//Save notes
				for (int i = 0; i < GameMap.Instance.notesList.Count; i++)
				{
					GameMap.ScreenNote item = GameMap.Instance.notesList.GetByIndex(i) as GameMap.ScreenNote;
					// Notes with one of the three listed Remove combinations are left out; every
					// other status, including Remove on its own, goes into serializeList.
					if (item.status == ( GameMap.NoteStatus.Remove|GameMap.NoteStatus.Blink | GameMap.NoteStatus.ShowStar )
						|| item.status == (GameMap.NoteStatus.Remove | GameMap.NoteStatus.ShowStar)
						|| item.status == (GameMap.NoteStatus.Remove | GameMap.NoteStatus.Blink))
					{
					}
					else 
					{
						GameMap.Instance.serializeList.Add(item);
					}
				}
			}

			{//Save AvatarDialog
				// The emotion is the Name of the avatar's disabled-state control, which
				// SetDisabledAvatar assigns only when the picture file exists.
				if (avatarDialogWin != WindowStatus.WindowHidden)
				{
					World.Instance.SetCustomSerializationValue("avatarDialog", currentDialogName);
					World.Instance.SetCustomSerializationValue("avatarDialogName", hudControl.Controls[currentDialogName].Text);
					World.Instance.SetCustomSerializationValue("avatarDialogMessage", hudControl.Controls[currentDialogName + "\\Message"].Text);
					
					Button avatar = (Button)hudControl.Controls["Panel\\Avatar"];
					if (avatar != null)
					{
						World.Instance.SetCustomSerializationValue("avatarEmotion", avatar.DisableControl.Name);
					}
				}
			}
		}

		/// <summary>
		/// Does nothing while the menu is disabled. If an NPC dialog is open, Escape or the menu
		/// button hides the first one found instead of opening the menu. Otherwise the game pauses,
		/// and OnControlDetach unpauses it when the menu window closes.
		/// </summary>
		protected void ShowMainMenu()
		{
			if (!menuEnabled)
				return;

			foreach (Control control in Controls)
			{
				NPCDialogWindow win = control as NPCDialogWindow;
				if (win != null)
				{
					win.Hide();
					return;
				}
			}

			pause = true;
			Controls.Add(new HOMenuWindow());
		}

		/// <summary>
		/// Picks the visible, enabled, uncollected object with the highest HelpIndex; ties keep the
		/// first one found because the comparison is strict. Only an index of 0 or more gets a hint
		/// marker. Hints are then locked for 20 s of level time, and OnTick counts that down. When
		/// HelpStatus is ShowMessage, the disabled-help text is shown instead. HelpUsed grows in
		/// every case, even when nothing was found.
		/// </summary>
		protected void DoHelp()
		{
			if (GameMap.Instance.HelpStatus != GameMap._HelpStatus.ShowMessage)
			{
				//find animated items and active it
				HOCollected active = null;

				foreach (Entity entity in Map.Instance.Children)
				{
					HOCollected obj = entity as HOCollected;
					if (obj != null)
					{
						if (obj.Visible && obj.Enabled && !obj.Collected)
						{
							if (active == null)
							{
								active = obj;
							}
							else
							{
								if (obj.HelpIndex > active.HelpIndex)
								{
									active = obj;
								}
							}
						}
					}
				}

				if (active != null)
				{
					if (active.HelpIndex >= 0)
					{
						// The HOHelp entity is created at the object's position and finished with
						// PostCreate. An HOKranVertolet supplies its position through GetPosition
						// instead, and any hint already attached to the object is hidden before
						// the new one replaces it.
						HOHelp help = (HOHelp)Entities.Instance.Create("HOHelp", Map.Instance);
						help.Position = active.Position;

						if (active is HOKranVertolet)
						{
							help.Position = active.GetPosition();
						}

						help.PostCreate();

						if (active.Help != null)
						{
							active.Help.HideHelp();
						}

						active.Help = help;

						GameMap.Instance.HelpStatus = GameMap._HelpStatus.Lock;
						GameMap.Instance.HelpNextTime = GameMap.Instance.Time + 20;

						hudControl.Controls["Panel\\Help"].Enable = false;
						hudControl.Controls["Panel\\HelpFade"].Visible = true;
					}
				}
			}
			else
			{
				GameMap.Instance.OnHelpDisabled(GameMap.Instance.HelpDisableString);
			}

			GameMap.Instance.HelpUsed += 1;
		}

		/// <summary>
		/// Passes the button label, which Skip set to the skip name, to GameMap and counts the skip
		/// as a help use.
		/// </summary>
		protected void DoSkip()
		{
			Control skip = hudControl.Controls["Panel\\SkipButton"];
			if (skip != null)
			{
				GameMap.Instance.OnSkip(skip.Text);
				GameMap.Instance.HelpUsed += 1;
			}
		}

		/// <summary>
		/// Debug listing, reached with the Q cheat key, of every visible enabled object with its
		/// help index, written as screen messages.
		/// </summary>
		protected void ShowAllEnabledObjects()
		{
			foreach (Entity entity in Map.Instance.Children)
			{
				HOCollected obj = entity as HOCollected;
				if (obj != null)
				{
					if (obj.Visible && obj.Enabled)
					{
						GameMap.Instance.AddScreenMessage("object : " + obj.Name + "   helpIndex : " + obj.HelpIndex);
					}
				}
			}
		}

		/// <summary>
		/// Writes each note's key and text as a screen message.
		/// </summary>
		protected void ShowAllNotes()
		{
			for (int i = 0; i < GameMap.Instance.notesList.Count; i++)
			{
				GameMap.ScreenNote item = GameMap.Instance.notesList.GetByIndex(i) as GameMap.ScreenNote;
				GameMap.Instance.AddScreenMessage(item.key + "   " + item.text);
			}
		}

		/// <summary>
		/// Hides any dialog instantly, then clicks, on the player's behalf, the object DoHelp would
		/// choose. Unlike DoHelp, a negative HelpIndex is accepted here.
		/// </summary>
		protected void DoCheat()
		{
			if (avatarDialogWin == WindowStatus.WindowShown || avatarDialogWin == WindowStatus.WindowFadeOn || avatarDialogWin == WindowStatus.WindowFadeOff)
			{
				FastHideDialog(currentDialogName);
			}

			//find animated items and active it
			HOCollected active = null;

			foreach (Entity entity in Map.Instance.Children)
			{
				HOCollected obj = entity as HOCollected;
				if (obj != null)
				{
					if (obj.Visible && obj.Enabled && !obj.Collected)
					{
						if (active == null)
						{
							active = obj;
						}
						else
						{
							if (obj.HelpIndex > active.HelpIndex)
							{
								active = obj;
							}
						}
					}
				}
			}

			if (active != null)
			{
				active.OnClick();
			}
		}

		/// <summary>
		/// Blends every channel including alpha linearly: f of 0 returns a, 1 returns b, and 0.5
		/// between black and white gives 0.5 grey.
		/// </summary>
		public ColorValue ColorLerp(ColorValue a, ColorValue b, float f)
		{
			Vec4 A = a.ToVec4();
			Vec4 B = b.ToVec4();
			Vec4 v = Vec4.Lerp(A, B, f);

			return new ColorValue(v.X, v.Y, v.Z, v.W);
		}

		/// <summary>
		/// Blends from the range's Minimum to its Maximum.
		/// </summary>
		public ColorValue ColorLerp(ColorValueRange r, float f)
		{
			return ColorLerp(r.Minimum, r.Maximum, f);
		}


		/// <summary>
		/// Closing a save, load or menu window unpauses. Closing a map window shows any statistics
		/// windows again. Closing a puzzle brings the menu back only when the skip button is
		/// hidden, since a visible skip button means Skip still holds the menu disabled.
		/// </summary>
		protected override void OnControlDetach(Control control)
		{
			base.OnControlDetach(control);

			if (control is HOSaveWindow || control is HOLoadWindow || control as HOMenuWindow != null)
			{
				pause = false;
			}

			if (control as HOMapWindow != null)
			{
				foreach (Control c in Controls)
				{
					HOStatisticsWindow w = c as HOStatisticsWindow;
					if (w != null)
					{
						w.Visible = true;
					}
				}
			}

			if (control as PuzzleTemplate != null)
			{
				Control skip = hudControl.Controls["Panel\\SkipButton"];
				if (skip != null)
				{
					if (!skip.Visible)
					{
						MenuEnable();
					}
				}
			}

		}

		/// <summary>
		/// Loads the assembly and takes the first type whose direct base class is Form, then reads
		/// its static "Instance" property. Any exception, including a missing property, is printed
		/// to the console and yields null.
		/// </summary>
		private static System.Windows.Forms.Form CreateInstance(string assemblyFileName)
		{
			try
			{
				Assembly assembly = AssemblyUtils.LoadAssemblyByRealFileName(assemblyFileName);

				Type type = null;
				foreach (Type t in assembly.GetTypes())
				{
					if (t.BaseType == typeof(System.Windows.Forms.Form)) // если базовым является тип форма
					{
						type = t;
						break;
					}
				}

				if (type == null)
				{
					GameCommon.EngineConsole.Instance.Print("Cannot find class. ");
					return null;
				}

				PropertyInfo prop = type.GetProperty("Instance");

				return (System.Windows.Forms.Form)prop.GetValue(null, null);
			}
			catch (Exception e)
			{
				string message = string.Format("Load assembly failed \"{0}\" ({1})", assemblyFileName, e.Message);
				GameCommon.EngineConsole.Instance.Print(message);
			}
			return null;
		}

		/// <summary>
		/// While another window is open, keys go straight to the base handler. Escape opens the
		/// menu unless a cut scene plays, and Space adds a pause window; both are consumed.
		/// </summary>
		protected override bool OnKeyDown(KeyEvent e)
		{
			if (ControlsIsActive())
				return base.OnKeyDown(e);

			if (e.Key == EKeys.Escape)
			{
				if( !IsCutSceneEnabled() )
					ShowMainMenu();
				return true;
			}

			if (e.Key == EKeys.Space)
			{
				Controls.Add(new HOPauseWindow());
				return true;
			}


			// Debug keys are available only with cheats on. Apart from F7, every key falls through
			// to the base handler after its action.
			if (GameEngineApp.Instance.Cheats)
			{
				//Меню для отладки
				if (e.Key == EKeys.F1)
				{
					Controls.Add(new HOMenuWindow());
				}
				//Меню для отладки
				if (e.Key == EKeys.F2)
				{
					Controls.Add(new HOSurveyWindow());
				}


				if (e.Key == EKeys.F5)
				{
					EngineApp.Instance.ShowSystemCursor = true;
					System.Windows.Forms.Form form = CreateInstance("DebugWindow.dll");
					// если форма создана
					if (form != null)
					{
						form.Show();
					}
				}
				//показть все созданные объекты
				if (e.Key == EKeys.Q)
				{
					ShowAllEnabledObjects();
				}
				//помощь
				if (e.Key == EKeys.H)
				{
					DoHelp();
				}
				//решить пазл за игрока
				if (e.Key == EKeys.C)
				{
					DoCheat();
				}
				//пройти уровень
		
				if (e.Key == EKeys.F3)
				{
					GameCommon.EngineConsole.Instance.ExecuteString("LevelFinished");
				}

				if (e.Key == EKeys.F4)
				{
					Controls.Add(new HOSelectModeWindow());
				}

				if (e.Key == EKeys.F7)
				{
					FreeCameraEnabled = !FreeCameraEnabled;
					return true;
				}
			}

			return base.OnKeyDown(e);
		}

		/// <summary>
		/// Wheel up zooms in only from Off and wheel down zooms out only from On, so turning the
		/// wheel during an animation does nothing. The event always continues to the base handler.
		/// </summary>
		protected override bool OnMouseWheel(int delta)
		{
			if (delta > 0 && zoom == ZoomState.ZoomOff)
			{
				ZoomInc();
			} else if (delta < 0 && zoom == ZoomState.ZoomOn)
			{
				ZoomDec();
			}
			
			return base.OnMouseWheel(delta);
		}

		//----------------------------------------------
		// MouseEvent
		//----------------------------------------------
		protected override bool OnMouseDown(EMouseButtons button)
		{
			// During a cut scene, pressing any button runs game time and sound pitch at four times
			// speed until OnMouseUp or the end of the cut scene sets both back to 1. The first
			// switch runs even when other windows are open: the right button drops a dragged item,
			// and the middle button toggles zoom.
			if (IsCutSceneEnabled())
			{
				EngineApp.Instance.TimeScale = 4;
				Engine.SoundSystem.SoundWorld.Instance.MasterChannelGroup.Pitch = 4;
				return false;
			}

			switch (button)
			{
				case EMouseButtons.Left:
					currentDefaultCursor = "HO\\Cursors\\Standart-Click.cur";
					break;

				case EMouseButtons.Right:
					if (attachedItem != null)
					{
						attachedItem.Position = attachedItem.m_pos;
						attachedItem = null;
						GameMap.Instance.Cursor = "none";
					}
					break;
				case EMouseButtons.Middle:
					if (zoom == ZoomState.ZoomOff)
					{
						ZoomInc();
					}
					else if (zoom == ZoomState.ZoomOn)
					{
						ZoomDec();
					}
					break;
			}

			// Past this point, clicks reach the scene only when no other window is open, apart
			// from windows whose names contain "shahta".
			if (ControlsIsActive())
				return base.OnMouseDown(button);

			switch (button)
			{
				case EMouseButtons.Left:

					// A click while the dialog is fully shown only starts its fade-out and is
					// consumed.
					if (avatarDialogWin == WindowStatus.WindowShown)
					{
						avatarDialogWin = WindowStatus.WindowFadeOff;
						showDialogTime = GameMap.Instance.Time;

						return true;
					}


					// All glow is removed before picking, so the clicked object does not stay
					// highlighted.
					AddGlow(null);

					SceneNode foundNode = null;
					HOCollected obj = GetObjectByCursor(ref foundNode);
					if (obj != null)
					{
						obj.OnClick();
						return true;
					}
					else
					{
						// A miss plays the bad-click sound unless the click lands on the HUD
						// panel.
						bool playSound = true;
						Control panel = hudControl.Controls["Panel"];
						Vec2 screenPoint = EngineApp.Instance.MousePosition;
						if (panel != null)
						{
							if (panel.GetScreenRectangle().IsContainsPoint(screenPoint))
							{
								playSound = false;
							}
						}

						if (playSound)
							GameEngineApp.Instance.ControlManager.PlaySound("HO/Sounds/main_item_bad_click.ogg");
					}

					break;

				case EMouseButtons.Right:
					// A right-button drag moves along the curve: relative mode makes OnMouseMove
					// feed mouseOffset, which OnTick converts. Zoom is dropped first and
					// remembered for when the button is released.
					if (!GameWindow.Instance.ControlCameraEnabled)
					{
						EngineApp.Instance.MouseRelativeMode = true;
						ReZoom(false);
					}
					break;
			}

			return base.OnMouseDown(button);
		}

		/// <summary>
		/// Releasing any button during a cut scene ends the fast-forward. Releasing the right
		/// button leaves relative mode and restores a zoom that the drag had dropped.
		/// </summary>
		protected override bool OnMouseUp(EMouseButtons button)
		{
			if ( IsCutSceneEnabled() )
			{
				EngineApp.Instance.TimeScale = 1;
				Engine.SoundSystem.SoundWorld.Instance.MasterChannelGroup.Pitch = 1;
				return false;
			}

			switch (button)
			{
				case EMouseButtons.Left:
					currentDefaultCursor = "HO\\Cursors\\Standart.cur";
					break;
			}

			if (ControlsIsActive())
				return base.OnMouseUp(button);

			switch (button)
			{
				case EMouseButtons.Left:
					break;

				case EMouseButtons.Right:
					EngineApp.Instance.MouseRelativeMode = false;
					ReZoom(true);
					break;
			}

			return base.OnMouseUp(button);
		}

		/// <summary>
		/// With false, a view at ZoomOn starts zooming out and zoomRepeat is set. With true, a view
		/// back at ZoomOff with zoomRepeat set zooms in again and clears the flag. If the zoom-out
		/// animation is still running when true arrives, the state is Decrease, so nothing happens
		/// and the flag stays set.
		/// </summary>
		private void ReZoom(bool zoomOn)
		{
			if (zoomOn)
			{
				if (zoomRepeat && zoom == ZoomState.ZoomOff)
				{
					zoomRepeat = false;
					ZoomInc();
				}
			}
			else
			{
				if (zoom == ZoomState.ZoomOn)
				{
					zoomRepeat = true;
					ZoomDec();
				}
			}
		}

		/// <summary>
		/// True when any window besides the HUD is open, except when one of the open controls has
		/// "shahta" in its name, which lets scene input keep working.
		/// </summary>
		private bool ControlsIsActive()
		{
			if (Controls.Count != 1)
			{
				bool isActive = true;
				foreach( Control c in Controls )
				{
					if (c.Name.ToLower().Contains("shahta"))
					{
						isActive = false;
						break;
					}
				}

				return isActive;
			}

			return false;
		}

		/// <summary>
		/// Bubbles 1 to 7 and then the dialog grow in turn. Element i starts when t*10 exceeds i
		/// and is full one tenth of t later. For example, 0.42 s after the start t is 0.84: every
		/// bubble is full, and the dialog has v 0.4, so its texture coordinates span -1.5 to 2.5
		/// instead of 0 to 1 and its text alpha is 0.4. While bubbles are still growing, the text
		/// and close button stay transparent. When t reaches 1, FastShowDialog finishes the job.
		/// </summary>
		protected void ShowDialog(string dialogName)
		{
			float t = (GameMap.Instance.Time - showDialogTime) * 2.0f;

			Control c = hudControl.Controls["Panel\\Avatar"];
			if (c != null)
			{
				// The avatar button stays disabled while the dialog is showing; FastHideDialog
				// enables it again.
				c.Enable = false;
			}

			if (t < 1.0f)
			{
				for (int i = 1; i <= 8; i++)
				{
					float v = t * 10 - i;

					if (v > 1.0f)
					{
						v = 1.0f;
					}

					string ctrlName;
					if (i < 8)
					{
						ctrlName = "Panel\\Bubble" + i;
					}
					else
					{
						ctrlName = dialogName;
					}

					if (v > 0.0f)
					{
						hudControl.Controls[ctrlName].Visible = true;
						Rect p = hudControl.Controls[ctrlName].BackTextureCoord;
						p.Bottom = 1.0f / v;
						p.Top = 1.0f - 1.0f / v;
						p.Left = 1.0f - 1.0f / v;
						p.Right = 1.0f / v;
						hudControl.Controls[ctrlName].BackTextureCoord = p;

						if (i == 8)
						{
							Control c_message = hudControl.Controls[dialogName + "\\Message"];
							ColorValue col = c_message.ColorMultiplier;
							col.Alpha = v;
							c_message.ColorMultiplier = col;
							
							Control c_close = hudControl.Controls[dialogName + "\\Close"];
							if (c_close != null)
							{
								col = c_close.ColorMultiplier;
								col.Alpha = v;
								c_close.ColorMultiplier = col;
							}
						}
						else
						{
							Control c_message = hudControl.Controls[dialogName + "\\Message"];
							ColorValue col = c_message.ColorMultiplier;
							col.Alpha = 0;
							c_message.ColorMultiplier = col;
							
							Control c_close = hudControl.Controls[dialogName + "\\Close"];
							if (c_close != null)
							{
								col = c_close.ColorMultiplier;
								col.Alpha = 0;
								c_close.ColorMultiplier = col;
							}
						}
					}
					else
					{
						hudControl.Controls[ctrlName].Visible = false;
					}
				}
			}
			else
			{
				FastShowDialog(dialogName);

				avatarDialogWin = WindowStatus.WindowShown;

				Control c_message = hudControl.Controls[dialogName + "\\Message"];
				ColorValue col = c_message.ColorMultiplier;
				col.Alpha = 1;
				c_message.ColorMultiplier = col;
			}
		}

		/// <summary>
		/// Shows every bubble and the dialog at full texture coordinates and full colour, and marks
		/// the dialog as Shown.
		/// </summary>
		protected void FastShowDialog(string dialogName)
		{
			for (int i = 1; i <= 8; i++)
			{
				string ctrlName;
				if (i < 8)
				{
					ctrlName = "Panel\\Bubble" + i;
				}
				else
				{
					ctrlName = dialogName;
				}
				hudControl.Controls[ctrlName].Visible = true;
				hudControl.Controls[ctrlName].BackTextureCoord = new Rect(0, 0, 1, 1);
				hudControl.Controls[ctrlName].ColorMultiplier = new ColorValue(1, 1, 1);
			}

			avatarDialogWin = WindowStatus.WindowShown;
		}

		/// <summary>
		/// "Default" stands for the current dialog. GameMap is told which dialog closed through the
		/// Text of currentDialogName's control, not through the name passed in, and the avatar
		/// button is enabled again.
		/// </summary>
		protected void FastHideDialog(string dialogName)
		{
			if (dialogName == "Default")
			{
				dialogName = currentDialogName;
			}

			for (int i = 1; i <= 8; i++)
			{
				string ctrlName;
				if (i < 8)
				{
					ctrlName = "Panel\\Bubble" + i;
				}
				else
				{
					ctrlName = dialogName;
				}

				hudControl.Controls[ctrlName].Visible = false;
			}
			
			GameMap.Instance.OnDialogClosed( hudControl.Controls[currentDialogName].Text );

			avatarDialogWin = WindowStatus.WindowHidden;

			Control c = hudControl.Controls["Panel\\Avatar"];
			if (c != null)
			{
				c.Enable = true;
			}
		}

		/// <summary>
		/// "Default" starts a fade-out from the current dialog. The grow steps run in reverse:
		/// bubble 1 shrinks first and the dialog last, and elements whose turn has not come yet
		/// stay visible. For the dialog at t 0.84, v is 0.4 and becomes 0.6, giving coordinates
		/// from about -0.67 to 1.67 and text alpha 0.6. When t reaches 1, FastHideDialog completes
		/// the close.
		/// </summary>
		public void HideDialog(string dialogName)
		{
			if (dialogName == "Default")
			{
				dialogName = currentDialogName;
				avatarDialogWin = WindowStatus.WindowFadeOff;
				showDialogTime = GameMap.Instance.Time;
			}
			float t = (GameMap.Instance.Time - showDialogTime) * 2.0f;

			if (t < 1.0f)
			{
				for (int i = 1; i <= 8; i++)
				{
					float v = t * 10 - i;

					if (v > 1.0f)
					{
						v = 1.0f;
					}

					string ctrlName;
					if (i < 8)
					{
						ctrlName = "Panel\\Bubble" + i;
					}
					else
					{
						ctrlName = dialogName;
					}

					if (v > 1.0f)
					{
						hudControl.Controls[ctrlName].Visible = false;
					}
					else if (v > 0.0f)
					{
						v = 1.0f - v;

						hudControl.Controls[ctrlName].Visible = true;
						Rect p = hudControl.Controls[ctrlName].BackTextureCoord;
						p.Bottom = 1.0f / v;
						p.Top = 1.0f - 1.0f / v;
						p.Left = 1.0f - 1.0f / v;
						p.Right = 1.0f / v;
						hudControl.Controls[ctrlName].BackTextureCoord = p;

						if (i == 8)
						{
							Control c = hudControl.Controls[dialogName + "\\Message"];
							ColorValue col = c.ColorMultiplier;
							col.Alpha = v;
							c.ColorMultiplier = col;
							
							Control c_close = hudControl.Controls[dialogName + "\\Close"];
							if (c_close != null)
							{
								col = c_close.ColorMultiplier;
								col.Alpha = v;
								c_close.ColorMultiplier = col;
							}
						}
						else
						{
							Control c = hudControl.Controls[dialogName + "\\Message"];
							ColorValue col = c.ColorMultiplier;
							col.Alpha = 1.0f;
							c.ColorMultiplier = col;
							
							Control c_close = hudControl.Controls[dialogName + "\\Close"];
							if (c_close != null)
							{
								col = c_close.ColorMultiplier;
								col.Alpha = 1.0f;
								c_close.ColorMultiplier = col;
							}
						}
					}
					else
					{
						hudControl.Controls[ctrlName].Visible = true;
					}
				}
			}
			else
			{
				FastHideDialog(dialogName);
			}
		}

		/// <summary>
		/// Loads GUI\MyGUI\Avatars\&lt;name&gt;.png into the button's normal state. A missing file
		/// clears the texture and returns false.
		/// </summary>
		protected bool SetAvatar( string a_name )
		{
			Button avatar = (Button)hudControl.Controls["Panel\\Avatar"];
			string name = "GUI\\MyGUI\\Avatars\\" + a_name + ".png";
			if (avatar != null)
			{
				Control ctrl = avatar.DefaultControl;

				if (VirtualFile.Exists(name))
				{
					ctrl.BackTexture = TextureManager.Instance.Load(name, Texture.Type.Type2D);
					return true;
				}
				else
				{
					ctrl.BackTexture = null;
				}
			}

			return false;
		}

		/// <summary>
		/// Same as SetAvatar but for the disabled state, which is what shows while a dialog is
		/// open. The control's Name records the emotion for saving, and it changes only when the
		/// picture exists.
		/// </summary>
		protected bool SetDisabledAvatar(string a_name)
		{
			Button avatar = (Button)hudControl.Controls["Panel\\Avatar"];
			string name = "GUI\\MyGUI\\Avatars\\" + a_name + ".png";
			if (avatar != null)
			{
				Control ctrl = avatar.DisableControl;

				if (VirtualFile.Exists(name))
				{
					ctrl.Name = a_name;
					ctrl.BackTexture = TextureManager.Instance.Load(name, Texture.Type.Type2D);
					return true;
				}
				else
				{
					ctrl.BackTexture = null;
				}
			}

			return false;
		}

		protected override void OnTick(float delta)
		{
			base.OnTick(delta);

			// Functors run before the map and pause checks, so zoom animations and delayed
			// commands keep going while the game is paused.
			HOFunctorMgr.Instance.ProcessFunctors(delta);
		
			if (GameMap.Instance == null)
				return;
			

			ProcessGlow();

			// Level time, which drives the clock, the help cooldown and the dialog fades, advances
			// only while not paused.
			if (!pause)
			{
				if (GameMap.Instance != null)
				{
					GameMap.Instance.Time += delta;
				}
				else
					return;
			}

			cursorAniTime += delta;
			if (cursorAniTime > 0.4f)
			{
				cursorAniTime -= 0.4f;
			}

			blinkerAniTime += delta;
			// Each 5 s cycle shows Blink1 for the first 0.2 s, Blink2 until 0.4 s, Blink1 until
			// 0.6 s, and then Standart.
			if (blinkerAniTime < 0.2f)
			{
				SetAvatar("Blink1");
			}
			else if (blinkerAniTime < 0.4f)
			{
				SetAvatar("Blink2");
			}
			else if (blinkerAniTime < 0.6f)
			{
				SetAvatar("Blink1");
			}
			else
			{
				SetAvatar("Standart");
			}
			if (blinkerAniTime > 5)
			{
				blinkerAniTime = 0;
			}

			{
				// Set time
				int time = (int)GameMap.Instance.Time;
				// Splits whole seconds into a clock. 3725 s gives 1 hour, 2 minutes and 5 seconds,
				// shown as "1:02:05"; 125 s has no hours and shows as "02:05".
				int hours = time / 3600;
				int mins = time % 3600 / 60;
				int secs = time % 60;

				string timeText;

				if (hours > 0)
				{
					timeText = LanguageManager.Instance.Translate("UI", "Time:") + hours.ToString("0") + ":" + mins.ToString("00") + ":" + secs.ToString("00");
				}
				else
				{
					timeText = LanguageManager.Instance.Translate("UI", "Time:") + mins.ToString("00") + ":" + secs.ToString("00");
				}

				hudControl.Controls["Panel\\Time"].Text = timeText;
			}

			//обновить хелп систему
			if (GameMap.Instance.HelpStatus != GameMap._HelpStatus.Disable)
			{
				// Once the cooldown runs out, a Lock status becomes Disable and any other status
				// becomes ShowMessage, and the Help button is enabled again. Until then the button
				// stays disabled and the fade overlay tracks the time left.
				if (GameMap.Instance.Time > GameMap.Instance.HelpNextTime)
				{
					if (GameMap.Instance.HelpStatus == GameMap._HelpStatus.Lock)
					{
						GameMap.Instance.HelpStatus = GameMap._HelpStatus.Disable;
					}
					else
					{
						GameMap.Instance.HelpStatus = GameMap._HelpStatus.ShowMessage;
					}

					hudControl.Controls["Panel\\Help"].Enable = true;
					hudControl.Controls["Panel\\HelpFade"].Visible = false;
				}
				else
				{
					hudControl.Controls["Panel\\Help"].Enable = false;
					hudControl.Controls["Panel\\HelpFade"].Visible = true;

					//обновить элемент
					float time = GameMap.Instance.HelpNextTime - GameMap.Instance.Time;
				
					// The overlay height is 1.9 per remaining second and its texture bottom is the
					// fraction of the 20 s left. With 10 s left the height is 19 and the bottom is
					// 0.5.
					Control.ScaleValue size = hudControl.Controls["Panel\\HelpFade"].Size;
					Vec2 s = size.Value;
					s.Y = 1.9f * time;
					size.Value = s;

					hudControl.Controls["Panel\\HelpFade"].Size = size;

					Rect r = hudControl.Controls["Panel\\HelpFade"].BackTextureCoord;
					r.Bottom = time / 20.0f;
					hudControl.Controls["Panel\\HelpFade"].BackTextureCoord = r;
				}
			}

			// The dialog fades advance here every tick, even while another window is open.
			if (avatarDialogWin == WindowStatus.WindowFadeOn)
			{
				ShowDialog(currentDialogName);
			}
			if (avatarDialogWin == WindowStatus.WindowFadeOff)
			{
				HideDialog(currentDialogName);
			}

			// With another window open, screen messages and camera travel freeze until it closes.
			if (Controls.Count != 1)
				return;


			//update messages
			for (int i = 0; i < screenMessages.Count; i++)
			{
				screenMessages[i].timeRemaining -= delta;
				if (screenMessages[i].timeRemaining <= 0.0f)
				{
					// Stepping i back after RemoveAt keeps the following message from being
					// skipped.
					screenMessages.RemoveAt(i);
					i--;
				}
			}


			// Camera travel runs only while zoom is fully Off, which is why every move first calls
			// ReZoom(false) or ZoomDec.
			if ((EngineApp.Instance.MouseRelativeMode || cameraControlByButtons || cameraFlyToHome) && zoom == ZoomState.ZoomOff)
			{
				if (EngineApp.Instance.MouseRelativeMode)
				{
					// The X movement is scaled by 300 per second of tick time, and the offset is
					// consumed so that it applies only once.
					GameEntities.GameMap.Instance.CurrentCameraCurveTime += mouseOffset.X * 300 * delta;
					mouseOffset.X = 0;
					mouseOffset.Y = 0;
				}

				if (cameraControlByButtons)
				{
					// lower/upper are ordered so the crossing test below works for both directions of
					// travel.
					double lower = GameMap.Instance.CurrentCameraCurveTime;
					GameMap.Instance.CurrentCameraCurveTime += mapCameraCurveTimeDelta * 300 * delta;
					double upper = GameMap.Instance.CurrentCameraCurveTime;
						
					if (lower > GameMap.Instance.CurrentCameraCurveTime)
					{
						upper = lower;
						lower = GameMap.Instance.CurrentCameraCurveTime;
					}

					// Travel snaps to the first curve point crossed. Moving from 1.98 to 2.01 past
					// a point at 2.0 stops the move at exactly 2.0 and restores zoom. The test is
					// strict, so a point equal to the start of a step is not caught.
					if (mapCameraCurve != null)
					{
						foreach (MapCurvePoint point in mapCameraCurve.Points)
						{
							if (lower < point.Time && upper > point.Time)
							{
								cameraControlByButtons = false;
								ReZoom(true);
								GameMap.Instance.CurrentCameraCurveTime = point.Time;
							}
						}
					}
				}

				if (cameraFlyToHome)
				{
					// Flies 5 curve-time units per second toward the default time and snaps to it
					// on overshoot. For example, from 3.0 toward 2.9 with a delta of 0.05, the
					// time becomes 2.75, which is past the target, so it is set to 2.9 and the
					// flight ends.
					if (GameMap.Instance.CurrentCameraCurveTime > GameMap.Instance.DefaultCameraCurveTime)
					{
						GameMap.Instance.CurrentCameraCurveTime -= 5 * delta;
						if (GameMap.Instance.CurrentCameraCurveTime < GameMap.Instance.DefaultCameraCurveTime)
						{
							cameraFlyToHome = false;
							ReZoom(true);
							GameMap.Instance.CurrentCameraCurveTime = GameMap.Instance.DefaultCameraCurveTime;
						}
					}
					else
					{
						GameMap.Instance.CurrentCameraCurveTime += 5 * delta;
						if (GameMap.Instance.CurrentCameraCurveTime > GameMap.Instance.DefaultCameraCurveTime)
						{
							cameraFlyToHome = false;
							ReZoom(true);
							GameMap.Instance.CurrentCameraCurveTime = GameMap.Instance.DefaultCameraCurveTime;
						}
					}
				}

				if (mapCameraCurve != null)
				{
					// Keeps the curve time inside the curve's time range after any of the moves
					// above.
					Range range = mapCameraCurve.GetCurveTimeRange();
					if (GameMap.Instance.CurrentCameraCurveTime < range.Minimum)
					{
						GameMap.Instance.CurrentCameraCurveTime = range.Minimum;
					}
					else if (GameMap.Instance.CurrentCameraCurveTime > range.Maximum)
					{
						GameMap.Instance.CurrentCameraCurveTime = range.Maximum;
					}
				}
			}

			// Only the drift below uses the clamped delta, so a long stall advances the drift by
			// at most 0.25 of phase.
			if (delta > 0.5f)
			{
				delta = 0.5f;
			}

			// Phase advances 0.5 per second. About every 2π seconds (π / 0.5) previousCameraDrift
			// takes the old cameraDrift and cameraDrift gets a new random vector in [-1, 1] on each
			// axis.
			cameraDriftPhase += delta * 0.5f;
			if (cameraDriftPhase > (float)Math.PI)
			{
				cameraDriftPhase -= (float)Math.PI;
				previousCameraDrift = cameraDrift;
				cameraDrift = new Vec3(World.Instance.Random.NextFloatCenter(), World.Instance.Random.NextFloatCenter(), World.Instance.Random.NextFloatCenter());
			}
		}

		/// <summary>
		/// False when no cut scene manager exists.
		/// </summary>
		public bool IsCutSceneEnabled()
		{
			return CutSceneManager.Instance != null && CutSceneManager.Instance.CutSceneEnable;
		}


		/// <summary>
		/// A cut scene camera wins when the manager supplies one. Otherwise the pose comes from the
		/// curve at the current curve time, or from a fixed default when there is no curve, and
		/// zoom then moves the camera toward the point under the cursor.
		/// </summary>
		protected override void OnGetCameraTransform(out Vec3 position, out Vec3 forward, out Vec3 up, ref Degree cameraFov)
		{
			if( IsCutSceneEnabled() && CutSceneManager.Instance.GetCamera(out position, out forward, out up, out cameraFov) )
			{
				if (cameraFollowObject && followObject != null)
				{
					forward = ( followObject.Position - position ).GetNormalize();
				}
				return;
			}

			if (mapCameraCurve != null)
			{
				Degree curveFov;

				mapCameraCurve.CalculateCameraPositionByTime(GameMap.Instance.CurrentCameraCurveTime, out position, out forward, out up, out curveFov);
				// The field of view averages the curve's and the map's: 60 and 40 give 50.
				cameraFov = (curveFov + Map.Instance.Fov) * 0.5f;

				Control c = hudControl.Controls["Panel\\Invertory"];
				if (c != null)
				{
					// Places GameMap.InvertoryPos 30 world units along the ray through the centre
					// of the inventory slot, so that items can fly to it in world space.
					Vec2 slotCentre = c.GetScreenPosition() + c.GetScreenSize() / 2.0f;
					Ray ray = RendererWorld.Instance.DefaultCamera.GetCameraToViewportRay(slotCentre);
					float r = 30.0f;
					ray.Direction = ray.Direction.GetNormalize();
					GameMap.Instance.InvertoryPos = ray.GetPointOnRay(r);
				}

				if (cameraFollowObject)
				{
					if (followObject != null)
					{
						// When following an object, the position is the curve's own Position
						// rather than the point at the current time, and the view is turned toward
						// the object.
						position = mapCameraCurve.Position;
						forward = (followObject.Position - position).GetNormalize();
					}
				}
			}
			else
			{
				position = Vec3.Zero;
				forward = Vec3.XAxis;
				up = Vec3.ZAxis;
				GameMap.Instance.InvertoryPos = position + new Vec3( 5, 3, -2.8f);
			}

			//if zoomed
			if (zoom != ZoomState.ZoomOff)
			{	
				// Recomputes the curve pose and stores its field of view in GameWindow.fov, which
				// the cameraFov average below reads.
				mapCameraCurve.CalculateCameraPositionByTime(GameMap.Instance.CurrentCameraCurveTime, out position, out forward, out up, out GameWindow.fov);
				
				Control panel = hudControl.Controls["Panel"];
				Vec2 panelSize = new Vec2(0, 0);
				if (panel != null)
				{
					panelSize = panel.GetScreenSize();
				}

				Vec2 screenPoint = EngineApp.Instance.MousePosition;
				
				// The cursor point is kept right of the HUD panel's width and inside the 0 to 1
				// screen range, so zoom never aims under the panel or off screen.
				if (screenPoint.X < panelSize.X)
					screenPoint.X = panelSize.X;
				if (screenPoint.X > 1) screenPoint.X = 1;
				if (screenPoint.Y < 0) screenPoint.Y = 0;
				if (screenPoint.Y > 1) screenPoint.Y = 1;

				Camera cam = RendererWorld.Instance.DefaultCamera;
				// The camera position must be set before building the ray, since
				// GetCameraToViewportRay uses the camera's current state.
				cam.Position = position;

				Ray ray = cam.GetCameraToViewportRay(screenPoint);

				// The camera is then pushed zoomFactor units along the normalised ray from its
				// origin; at the full 20, it stands 20 units toward what the cursor points at.
				cameraFov = (fov + Map.Instance.Fov) * 0.5f;

				position = ray.Origin + ray.Direction.GetNormalize() * zoomFactor;

				RendererWorld.Instance.DefaultCamera.Position = position;
			}
		}

		/// <summary>
		/// Notes are rebuilt and all puzzles told about the new size.
		/// </summary>
		protected override void OnResize()
		{
			base.OnResize();

			GameMap.Instance.ResetNotes();
			PuzzleTemplate.NotifyAll(NotifyEvent.OnResize);
		}

		protected override void OnRender()
		{
			base.OnRender();

			// The dragged item is centred on the cursor in relative screen units.
			if (attachedItem != null)
			{
				Vec2 invSize = attachedItem.GetScreenSize();

				Vec2 mousePos = EngineApp.Instance.MousePosition;

				Control.ScaleValue newPos = new Control.ScaleValue();
				newPos.Type = Control.ScaleType.Relative;
				newPos.Value = mousePos - invSize * 0.5f;
				attachedItem.Position = newPos;
			}

			// Camera function requests are answered first, then every queued message is handled.
			// Messages that handlers queue along the way, such as the counter_add from pic_add,
			// are handled in the same frame because the loop checks the count again.
			ProcessFunctions();
			while (GameMap.Instance.ScreenMessagesCount() > 0)
			{
				string s = GameMap.Instance.PopScreenMessage();
				string message = s;

				// "Progress:N" sets the progress bar width to N; for "Progress:45" the width is
				// 45. N must be an integer, or int.Parse throws.
				if (s.StartsWith("Progress:"))
				{
					s = s.Replace("Progress:", "");

					Control.ScaleValue size = hudControl.Controls["Panel\\Progress"].Size;
					Vec2 v = size.Value;
					v.X = int.Parse(s);
					size.Value = v;

					hudControl.Controls["Panel\\Progress"].Size = size;
				}

				else if (s.StartsWith("help_disabled:"))
				{
					// Stores the text shown when help is used while disabled, and sets ShowMessage
					// so that DoHelp shows it.
					s = s.Replace("help_disabled:", "");
					GameMap.Instance.HelpStatus = GameMap._HelpStatus.ShowMessage;
					GameMap.Instance.HelpDisableString = s;
				}

				else if (s.StartsWith("help_enabled"))
				{
					GameMap.Instance.HelpStatus = GameMap._HelpStatus.Lock;
				}
				else if (s.StartsWith("counter_add:"))
				{
					// Expects "name, x, y, digit" and creates a digit picture named after the
					// first field. Its Command becomes a "pic_load:" line, so a save restores it
					// as an ordinary picture with the same name.
					s = s.Replace("counter_add:", "");
					string[] components = s.Split(',');
					Vec2 position = new Vec2();
					string pic = "0";
					if (components.Length >= 3)
					{
						position.X = int.Parse(components[1]);
						position.Y = int.Parse(components[2]);
						pic = "Digit" + components[3].Trim() + ".png";
					}

					PicItem c = new PicItem(position, pic);
					c.Name = components[0];
					c.Command = String.Format("pic_load:{0}, {1}, {2}, {3}", components[0], components[1], components[2], pic);

					hudControl.Controls["Panel"].Controls.Add(c);
				}
				else if (s.StartsWith("counter_update:"))
				{
					// "name, digit" swaps the texture to Digit<digit>.png. Text holds the current
					// picture name, so the saved command is rewritten from, say, Digit3.png to
					// Digit2.png. A digit of 0 marks the counter "hidden".
					s = s.Replace("counter_update:", "");
					string[] components = s.Split(',');
					Control ctrl = hudControl.Controls["Panel\\" + components[0]];
					if (ctrl != null)
					{
						PicItem p = ctrl as PicItem;
						if (p != null)
						{
							string oldTextureName = p.Text;
							string pic = "Digit" + components[1].Trim() + ".png";
							p.BackTexture = TextureManager.Instance.Load("Gui\\MyGUI\\Pics\\" + pic, Texture.Type.Type2D);

							p.Command = p.Command.Replace(oldTextureName, pic);
							p.Text = pic;
							if (components[1].Trim() == "0")
								p.Command = "hidden";
						}
					}
				}
				else if (s.StartsWith("counter_remove:"))
				{
					// Starts the counter's fade-out and marks its command "hidden".
					s = s.Replace("counter_remove:", "");
					Control ctrl = hudControl.Controls["Panel\\" + s];
					if (ctrl != null)
					{
						PicItem p = ctrl as PicItem;
						if (p != null)
						{
							p.m_status = WindowStatus.WindowFadeOff;
							p.Command = "hidden";
						}
					}
				}
				else if (s.StartsWith("counter_fast_remove_all"))
				{
					// Hides every picture at once, without a fade.
					foreach (Control ctrl in hudControl.Controls["Panel"].Controls)
					{
						PicItem p = ctrl as PicItem;
						if (p != null)
						{
							p.m_status = WindowStatus.WindowHidden;
						}
					}
				}
				else if (s.StartsWith("pic_add:"))
				{
					// Expects "file.png, x, y" with an optional count. The whole message becomes
					// the saved command.
					s = s.Replace("pic_add:", "");
					string[] components = s.Split(',');
					Vec2 position = new Vec2();
					if (components.Length >= 3)
					{
						position.X = int.Parse(components[1]);
						position.Y = int.Parse(components[2]);
					}

					PicItem item = new PicItem(position, components[0]);
					item.Command = message;

					hudControl.Controls["Panel"].Controls.Add(item);

					// With a count, a counter named after the file minus ".png" is queued at x 40,
					// centred on the picture: a picture at y 100 with height 64 puts the counter
					// at y 116. The picture's command is then cut back to three fields, because
					// the counter is saved separately and would otherwise be created twice on
					// load.
					if (components.Length == 4)
					{
						string name = components[0].Replace(".png", "");
						int value = int.Parse(components[3]);
						Vec2 pos = new Vec2();
						pos.X = 40;
						pos.Y = (int)( position.Y + item.PicSize.Y * 0.5f - 16 );
						GameMap.Instance.AddScreenMessage("counter_add:" + name + ", " + pos.X + ", " + pos.Y + ", " + value);
						item.Command = "pic_add:" + components[0] + ", " + position.X + ", " + position.Y;
					}
				}
				else if (s.StartsWith("pic_load:"))
				{
					// Replays a saved picture or counter as "name, x, y, file", restoring the
					// control name so that later updates and removals can find it.
					s = s.Replace("pic_load:", "");
					string[] components = s.Split(',');
					Vec2 position = new Vec2();
					if (components.Length >= 3)
					{
						position.X = int.Parse(components[1]);
						position.Y = int.Parse(components[2]);
					}

					PicItem item = new PicItem(position, components[3]);
					item.Command = message;
					item.Name = components[0];

					hudControl.Controls["Panel"].Controls.Add(item);
				}
				else if (s.StartsWith("pic_remove:"))
				{
					// Fades out the picture named by the message and also the counter named by the
					// same text without ".png".
					s = s.Replace("pic_remove:", "");

					PicItem picture = hudControl.Controls["Panel\\" + s] as PicItem;
					if (picture != null)
					{
						picture.m_status = WindowStatus.WindowFadeOff;
					}

					s = s.Replace(".png", "");
					PicItem counter = hudControl.Controls["Panel\\" + s] as PicItem;
					if (counter != null)
					{
						counter.m_status = WindowStatus.WindowFadeOff;
					}
				}

				else if (s.StartsWith("pic_remove_all"))
				{
					s = s.Replace("pic_remove_all", "");

					foreach (Control ctrl in hudControl.Controls["Panel"].Controls)
					{
						PicItem p = ctrl as PicItem;
						if (p != null)
						{
							p.m_status = WindowStatus.WindowFadeOff;
						}
					}
				}
				else if (s.StartsWith("inv_add:"))
				{
					// Expects "file, x, y" with an optional fourth field; the pickup sound plays
					// 0.75 s after the item appears.
					s = s.Replace("inv_add:", "");
					string[] components = s.Split(',');

					Vec2 position = new Vec2();
					if (components.Length >= 3)
					{
						position.X = int.Parse(components[1]);
						position.Y = int.Parse(components[2]);
					}

					HOFunctorMgr.Instance.AddFunctor(0.75f, delegate(object arg)
						{
							GameEngineApp.Instance.ControlManager.PlaySound("HO/Sounds/main_invertory.ogg");
							return 0;
						}, null);


					InvertoryItem inventoryItem = new InvertoryItem(position, components[0]);
					inventoryItem.Command = message;

					// Items without a fourth field can be picked up and carried. Items with one
					// are not carried; a left click sends that field to
					// GameMap.OnInvertoryItemClick instead.
					if (components.Length < 4)
					{
						inventoryItem.MouseDown += delegate(Control sender, EMouseButtons button)
						{

							Vec2 screenPoint = EngineApp.Instance.MousePosition;
							if (inventoryItem.GetScreenRectangle().IsContainsPoint(screenPoint))
							if (button == EMouseButtons.Left)
							{
								// A press on an opaque pixel picks the item up when nothing is
								// held. Pressing the held item again over the inventory slot puts
								// it back, but 0.01 s later through a functor rather than at once.
								if (PixelCollisionDetect(sender))
								{
									if (attachedItem == null)
									{
										attachedItem = inventoryItem;
										attachedItem.TopMost = true;

										GameMap.Instance.Cursor = attachedItem.Text;
									}
									else
									{
										if (attachedItem != null && attachedItem == sender && hudControl.Controls["Panel\\Invertory"].GetScreenRectangle().IsContainsPoint(screenPoint))
											HOFunctorMgr.Instance.AddFunctor(0.01f, delegate(object arg)
											{
												attachedItem.Position = attachedItem.m_pos;
												attachedItem = null;
												GameMap.Instance.Cursor = "none";
												return 0;
											}, null);
									}
								}
								else
								{
									// A press on a transparent part of the held item, made over
									// the slot, puts it back at once.
									if (attachedItem != null && attachedItem == sender && hudControl.Controls["Panel\\Invertory"].GetScreenRectangle().IsContainsPoint(screenPoint))
									{
										attachedItem.Position = attachedItem.m_pos;
										attachedItem = null;
										GameMap.Instance.Cursor = "none";
									}
								}
							}
						};
					}
					else
					{
						inventoryItem.MouseDown += delegate(Control sender, EMouseButtons button)
						{
							Vec2 screenPoint = EngineApp.Instance.MousePosition;
							if (inventoryItem.GetScreenRectangle().IsContainsPoint(screenPoint))
							if (button == EMouseButtons.Left)
							{
								GameMap.Instance.OnInvertoryItemClick(components[3]);
							}
						};
					}

					hudControl.Controls["Panel"].Controls.Add(inventoryItem);

					// Adds 120 star effects to the inventory slot at random offsets. Blue is
					// always 1 and red never exceeds green, so every star lies between blue and a
					// pale tone.
					for (int i = 0; i < 120; i++)
					{
						float g = World.Instance.Random.NextFloat();
						float r = World.Instance.Random.NextFloat() * g;
						ColorValue c = new ColorValue(r, g, 1.0f);

						Vec2 p = new Vec2(World.Instance.Random.NextFloatCenter(), World.Instance.Random.NextFloatCenter());
						EffectStar star = new EffectStar(p, World.Instance.Random.Next(6), c);

						hudControl.Controls["Panel\\Invertory"].Controls.Add(star);
					}
				}
				else if (s.StartsWith("inv_reset"))
				{
					// Returns a held item to its slot and clears the cursor.
					if (attachedItem != null)
					{
						attachedItem.Position = attachedItem.m_pos;
						attachedItem = null;
						GameMap.Instance.Cursor = "none";
					}
				}
				else if (s.StartsWith("inv_remove:"))
				{
					// Prefers the held item when its name matches. Removing any inventory item
					// that is found clears the held item and the cursor.
					s = s.Replace("inv_remove:", "");
					Control ctrl = null;
					if (attachedItem != null)
					{
						if (attachedItem.Name == s)
						{
							ctrl = attachedItem;
						}
						else
						{
							ctrl = hudControl.Controls["Panel\\" + s];
						}
					}
					else
					{
						ctrl = hudControl.Controls["Panel\\" + s];
					}
					if (ctrl != null)
					{
						InvertoryItem p = ctrl as InvertoryItem;
						if (p != null)
						{
							p.m_status = WindowStatus.WindowFadeOff;
							attachedItem = null;
							GameMap.Instance.Cursor = "none";
						}
					}
				}
				else if (s.StartsWith("setCamera:"))
				{
					// "name" switches curves at once, while "name, delay" switches after delay
					// seconds. A name that matches no MapCameraCurve passes null, so the first
					// curve of the map is used.
					s = s.Replace("setCamera:", "");

					string curveName = s;
					float delay = 0;
					string[] components = s.Split(',');

					if (components.Length >= 2)
					{
						curveName = components[0];
						delay = float.Parse(components[1]);
						HOFunctorMgr.Instance.AddFunctor(delay,
						delegate(object arg)
						{
							SetMapCameraCurve( Entities.Instance.GetByName(curveName) as MapCameraCurve );
							return 0;
						}, null);
					}
					else
					{
						SetMapCameraCurve( Entities.Instance.GetByName(curveName) as MapCameraCurve );
					}
				}
				else if (s.StartsWith("Message:"))
				{
					s = s.Replace("Message:", "");

					// Writes the text into the message control of whichever dialog is current.
					Control c = hudControl.Controls[currentDialogName + "\\Message"];
					if (c != null)
					{
						c.Text = s;
					}
				}
				else if (s.StartsWith("NPCDialog"))
				{
					// Requires exactly "NPCDialog|a|b|c". Other open NPC dialogs are hidden, and
					// the new one is sent to the back of the control order. Any other count shows
					// a parse error line.
					string[] components = s.Split('|');

					if (components.Length == 4)
					{
						//скрыыаем другие диалоги
						foreach (Control c in Controls)
						{
							if (c is NPCDialogWindow)
							{
								NPCDialogWindow win = c as NPCDialogWindow;
								if (win != null)
								{
									win.Hide();
								}
							}
						}

						NPCDialogWindow dialog = new NPCDialogWindow( components[1], components[2], components[3] );
						Controls.Add(dialog);
						Controls.SendToBack(dialog);
						GameEngineApp.Instance.ControlManager.PlaySound("HO/Sounds/main_dialog.ogg");
					}
					else
					{
						AddScreenMessage("NPC Dialog parse error.");
					}

				}
				else if (s.StartsWith("FollowObject:"))
				{
					s = s.Replace("FollowObject:", "");
					// A name with no MapObject leaves followObject null, so the camera is not
					// turned.
					followObject = Entities.Instance.GetByName(s) as MapObject;
					cameraFollowObject = true;
				}

				else if (s.StartsWith("SetDisabledAvatar:"))
				{
					s = s.Replace("SetDisabledAvatar:", "");
					SetDisabledAvatar(s);
				}

				else if (s.StartsWith("NeedMapLoad:"))
				{
					// Any "NeedMapLoad:" message ends the level through the LevelFinished command.
					GameCommon.EngineConsole.Instance.ExecuteString("LevelFinished");
				}

				else if (s.StartsWith("Name:"))
				{
					s = s.Replace("Name:", "");

					// Sets the Text of the current dialog control, which FastHideDialog later
					// reports to GameMap.OnDialogClosed.
					Control c = hudControl.Controls[currentDialogName];
					if (c != null)
					{
						c.Text = s;
					}
				}

				else if (s == "wnd:DialogSmall")
				{
					// An open dialog closes instantly and control windows are hidden before a new
					// fade-in starts; both variants open the "Dialog" control.
					if (avatarDialogWin != WindowStatus.WindowHidden)
					{
						FastHideDialog(currentDialogName);
					}

					CloseControlWindow();

					GameEngineApp.Instance.ControlManager.PlaySound("HO/Sounds/main_dialog.ogg");

					avatarDialogWin = WindowStatus.WindowFadeOn;
					showDialogTime = GameMap.Instance.Time;
					currentDialogName = "Dialog";
				}

				else if (s == "wnd:DialogBig")
				{
					if (avatarDialogWin != WindowStatus.WindowHidden)
					{
						FastHideDialog(currentDialogName);
					}

					CloseControlWindow();

					GameEngineApp.Instance.ControlManager.PlaySound("HO/Sounds/main_dialog.ogg");

					avatarDialogWin = WindowStatus.WindowFadeOn;
					showDialogTime = GameMap.Instance.Time;
					currentDialogName = "Dialog";
				}

				else if (s == "wnd:Mozg")
				{
					Controls.Add(new MozgWindow());
				}
				else if (s == "wnd:KranVertolet")
				{
					if (avatarDialogWin != WindowStatus.WindowHidden)
					{
						FastHideDialog(currentDialogName);
					}

					Controls.Add(new KranVertoletWindow());
				}

				else if (s == "wnd:SawGears")
				{
					Controls.Add(new SawGearsWindow());
				}

				else if (s == "wnd:SapfirSunduk")
				{
					Controls.Add(new FifteenWindow("SapfirSundukPuzzle.gui"));
				}

				else if (s == "wnd:PicHorse")
				{
					Controls.Add(new PuzzleTemplate( "DialogPicHorse.gui" ) );
				}

				else if (s == "wnd:DialogRecept")
				{
					Controls.Add(new PuzzleTemplate("DialogRecept.gui"));
				}

				else if (s == "wnd:BigWnd")
				{
					Controls.Add(new PuzzleTemplate("DialogLetter.gui"));
				}

				else if (s == "wnd:Kran")
				{
					if (avatarDialogWin != WindowStatus.WindowHidden)
					{
						FastHideDialog(currentDialogName);
					}

					Controls.Add(new KranWindow());
				}

				else if (s == "wnd:Kamin")
				{
					Controls.Add(new KaminWindow());
				}

				else if (s == "wnd:Oblako")
				{
					if (avatarDialogWin != WindowStatus.WindowHidden)
					{
						FastHideDialog(currentDialogName);
					}

					Controls.Add(new OblakoWindow());
				}

				else if (s == "wnd:Krem")
				{
					Controls.Add(new KremWindow());
				}

				else if (s == "wnd:VolkTrap")
				{
					Controls.Add(new VolkTrapWindow());
				}

				else if (s == "wnd:Vesi")
				{
					Controls.Add(new VesiWindow());
				}

				else if (s == "wnd:Zamok")
				{
					Controls.Add(new ZamokWindow());
				}

				else if (s == "wnd:Chemodan")
				{
					Controls.Add(new ChemodanWindow());
				}

				else if (s == "wnd:PicturesPuzzle")
				{
					Controls.Add(new PicturesWindow());
				}

				else if (s == "wnd:KartinaPuzzle")
				{
					Controls.Add(new KartinaWindow());
					// The background window is sent to the back of the control order, behind the
					// puzzle window added just before it.
					Control bgWindow = new MolbertBGWindow("Gui\\MyGUI\\KartinaBG.gui");
					Controls.Add(bgWindow);
					Controls.SendToBack(bgWindow);
				}

				else if (s == "wnd:Parus1")
				{
					Controls.Add(new DoorWindow("Parus-1.gui"));
				}

				else if (s == "wnd:Parus2")
				{
					Controls.Add(new DoorWindow("Parus-2.gui"));
				}

				else if (s == "wnd:Parus3")
				{
					Controls.Add(new DoorWindow("Parus-3.gui"));
				}

				else if (s == "wnd:DvigatelPuzzle")
				{
					Controls.Add(new ShesterniWindow("DvigatelPuzzle.gui"));
				}

				else if (s == "wnd:PushkaPuzzle")
				{
					Controls.Add(new ShesterniWindow("PushkaPuzzle.gui"));
				}

				else if (s == "wnd:ShturvalPuzzle")
				{
					Controls.Add(new ShesterniWindow("ShturvalPuzzle.gui"));
				}

				else if (s == "wnd:NasosPuzzle")
				{
					Controls.Add(new NasosWindow());
				}

				else if (s == "wnd:KartinkiPuzzle")
				{
					Controls.Add(new PicturesWindow("KartinkiPuzzle.gui"));
				}

				else if (s == "wnd:MolbertPuzzle")
				{
					Controls.Add(new MolbertWindow());
					Control bgWindow = new MolbertBGWindow();
					Controls.Add(bgWindow);
					Controls.SendToBack(bgWindow);
				}

				else if (s == "wnd:FifteensPuzzle")
				{
					Controls.Add(new FifteenWindow());
				}
				else if (s == "wnd:FifteensUFOPuzzle")
				{
					Controls.Add(new FifteenWindow("FifteenUFOPuzzle.gui"));
				}

				else if (s == "wnd:SnegovikPuzzle")
				{
					Controls.Add(new SnegovikWindow("SnegovikPuzzle.gui"));
				}

				else if (s == "wnd:XOPuzzle")
				{
					Controls.Add(new XOWindow());
				}
				else if (s == "wnd:FishPuzzle")
				{
					Controls.Add(new FishWindow());
				}
				else if (s == "wnd:OleniPuzzle")
				{
					Controls.Add(new OleniWindow());
				}
				else if (s == "wnd:TelegaPuzzle")
				{
					Controls.Add(new ShesterniWindow("TelegaPuzzle.gui"));
				}
				else if (s == "wnd:HolodilnikPuzzle")
				{
					Controls.Add(new ShesterniWindow("HolodilnikPuzzle.gui"));
				}

				else if (s == "wnd:TrubaPuzzle")
				{
					Controls.Add(new NasosWindow("TrybaPuzzle.gui"));
				}

				else if (s == "wnd:dpRight")
				{
					// Marks every open DancerWindow as right, or as wrong in the next branch.
					foreach (Control control in Controls)
					{
						DancerWindow win = control as DancerWindow;
						if (win != null)
						{
							win.Right = true;
						}
					}
				}

				else if (s == "wnd:dpWrong")
				{
					foreach (Control control in Controls)
					{
						DancerWindow win = control as DancerWindow;
						if (win != null)
						{
							win.Right = false;
						}
					}
				}

				else if (s == "CloseCannonWindow")
				{
					// The Close* messages hide every open window of the named type.
					foreach (Control control in Controls)
					{
						CannonWindow win = control as CannonWindow;
						if (win != null)
						{
							win.HideForm();
						}
					}
				}
				else if (s == "CloseKatapultaWindow")
				{
					foreach (Control control in Controls)
					{
						KatapultaWindow win = control as KatapultaWindow;
						if (win != null)
						{
							win.HideForm();
						}
					}
				}
				else if (s == "CloseKranWindow")
				{
					foreach (Control control in Controls)
					{
						KranWindow win = control as KranWindow;
						if (win != null)
						{
							win.HideForm();
						}
					}
				}
				else if (s == "CloseOblakoWindow")
				{
					foreach (Control control in Controls)
					{
						OblakoWindow win = control as OblakoWindow;
						if (win != null)
						{
							win.HideForm();
						}
					}
				}
				else if (s == "CloseKranVertoletWindow")
				{
					foreach (Control control in Controls)
					{
						KranVertoletWindow win = control as KranVertoletWindow;
						if (win != null)
						{
							win.HideForm();
						}
					}
				}

				else if (s == "wnd:Katapulta")
				{
					if (avatarDialogWin != WindowStatus.WindowHidden)
					{
						FastHideDialog(currentDialogName);
					}

					Controls.Add(new KatapultaWindow());
				}

				else if (s.StartsWith("CannonWindow:"))
				{
					if (avatarDialogWin != WindowStatus.WindowHidden)
					{
						FastHideDialog(currentDialogName);
					}

					s = s.Replace("CannonWindow:", "");
					Controls.Add(new CannonWindow( s ));
				}

				else if (s.StartsWith("wnd:"))
				{
					// Specific "wnd:" names are matched above this branch. Any other "wnd:" text
					// runs as a console command, and a message matching no prefix at all becomes a
					// plain on-screen line.
					s = s.Replace("wnd:", "");
					GameCommon.EngineConsole.Instance.ExecuteString(s);
				}

				else
					AddScreenMessage(s);
			}
		}

		/// <summary>
		/// A held item always counts and sets the move cursor. Otherwise the cursor must be inside
		/// the inventory slot and over some inventory item of the panel, which sets the animated
		/// move cursor.
		/// </summary>
		protected bool CursorOverInvertoryItem()
		{
			if (attachedItem != null)
			{
				SetCursor("HO\\Cursors\\Move.cur");
				return true;
			}

			Vec2 screenPoint = EngineApp.Instance.MousePosition;
			if (hudControl.Controls["Panel\\Invertory"].GetScreenRectangle().IsContainsPoint(screenPoint))
			{
				foreach (Control c in hudControl.Controls["Panel"].Controls)
				{
					InvertoryItem item = c as InvertoryItem;
					if (item != null)
					{
						if (item.GetScreenRectangle().IsContainsPoint(screenPoint))
						{
							SetCursor("HO\\Cursors\\Move.ani");
							return true;
						}
					}
				}
			}

			return false;
		}


		/// <summary>
		/// Draws the newest line at (0.18, 0.8) and older ones stacked above it, one font height
		/// apart. Alpha equals the seconds left, capped at 1, so a line fades out during its last
		/// second.
		/// </summary>
		protected override void OnRenderUI(GuiRenderer renderer)
		{
			base.OnRenderUI(renderer);

			UpdateHUD();

			Vec2 coord = new Vec2(0.18f, 0.8f);
			for (int i = screenMessages.Count - 1; i >= 0; i--)
			{
				ScreenMessage m = screenMessages[i];

				ColorValue color = new ColorValue(1.0f, 1.0f, 1.0f, m.timeRemaining);
				if (color.Alpha > 1) color.Alpha = 1;
				renderer.AddText(m.text, coord, HorizontalAlign.Left, VerticalAlign.Top, color);
				coord.Y -= renderer.DefaultFont.Height;
			}
		}


		/// <summary>
		/// Draws the node's world bounds in red when selected and yellow otherwise, but not during
		/// cut scenes or for hidden or disabled objects.
		/// </summary>
		private void RenderNodeBound(SceneNode node, bool selected)
		{
			if (IsCutSceneEnabled())
				return;

			HOCollected obj = node.UserData as HOCollected;
			if (!obj.Visible || !obj.Enabled)
				return;
			

			Camera camera = RendererWorld.Instance.DefaultCamera;
			if (selected)
				camera.DebugGeometry.Color = new ColorValue(1, 0, 0);
			else
				camera.DebugGeometry.Color = new ColorValue(1, 1, 0);
			camera.DebugGeometry.AddBounds(node.GetWorldBounds());
		}

		private void UpdateHUD()
		{
			// The HUD stays hidden once hidden, because visibility can only be kept or turned off
			// here.
			hudControl.Visible = hudControl.Visible && EngineDebugSettings.DrawGui;

			hudControl.Controls["CutScene"].Visible = IsCutSceneEnabled();

			if (CutSceneManager.Instance != null)
			{
				float fade = 0;

				// The fade overlay follows the cut scene's fade coefficient, and its message text
				// and colour come from the cut scene.
				if (CutSceneManager.Instance != null)
					fade = CutSceneManager.Instance.GetFadeCoefficient();

				hudControl.Controls["CutSceneFade"].BackColor = new ColorValue(0, 0, 0, fade);

				string message;
				ColorValue color;
				CutSceneManager.Instance.GetMessage(out message, out color);
				if (message == null)
					message = "";
				TextBox text = (TextBox)hudControl.Controls["CutScene/Message"];
				text.Text = message;
				text.TextColor = color;
			}

			// An active toggle fade is applied after the cut scene fade, so it takes precedence on
			// the overlay.
			if (ToggleSceneManager.IsFadeActivated)
			{
				hudControl.Controls["CutSceneFade"].BackColor = new ColorValue(0, 0, 0, ToggleSceneManager.GetFadeCoefficient());
			}
		}

		/// <summary>
		/// Returns the first visible, enabled object whose own ray test hits, and sets the cursor
		/// from it. In relative mode, or when the ray has no valid direction, it returns null
		/// without touching the cursor.
		/// </summary>
		public HOCollected GetObjectByCursor (ref SceneNode a_node)
		{
			if (EngineApp.Instance.MouseRelativeMode)
				return null;

			Ray ray = RendererWorld.Instance.DefaultCamera.GetCameraToViewportRay(EngineApp.Instance.MousePosition);

			if (float.IsNaN(ray.Direction.X))
				return null;

			HOCollected obj = null;
			SceneNode foundNode = null;
			bool found = false;

			// The callback returns false once a hit is found, to stop searching, and true to keep
			// looking. obj is reset to null on each non-hit, so after the search it holds only the
			// hit.
			SceneManager.Instance.GetSceneNodes(ray, delegate(SceneNode node, float scale)
				{
					obj = node.UserData as HOCollected;

					if (obj != null)
					{
						if (obj.Visible && obj.Enabled)
						{
							//если не курсором касается
							Vec3 pos;
							float distance;
							bool hit;
							hit = obj.OnGetEditorSelectionByRay1(ray, out pos, out distance);
							if (!hit)
							{
								obj = null;
								return true;
							}
							else
							{
								foundNode = node;
								found = true;
								return false;
							}
						}
					}
					obj = null;
					return true;
				});

			// A hit shows the object's own cursor. A miss restores the default cursor unless an
			// item is held, which keeps the move cursor.
			if (found)
			{
				SetCursor("HO\\Cursors\\" + obj.GetCursorType() + ".cur");
			}
			else
			{
				if(attachedItem == null)
				SetCursor(currentDefaultCursor);
			}

			a_node = foundNode;
			return obj;
		}

		/// <summary>
		/// Each line lives 30 s. Once more than 20 are kept, the oldest are dropped.
		/// </summary>
		public void AddScreenMessage(string text)
		{
			ScreenMessage sm = new ScreenMessage();
			sm.text = text;
			sm.timeRemaining = 30.0f;
			screenMessages.Add(sm);

			while (screenMessages.Count > 20)
				screenMessages.RemoveAt(0);
		}

		//------------------------------------------
		//Glow
		//------------------------------------------
		public void RemoveGlow(SceneNode node)
		{
			// Removes the glow of one node through GlowTextureManager.
			GlowTextureManager.Instance.RemoveGlow(node);
		}


		/// <summary>
		/// A null node removes all glow instead of adding any.
		/// </summary>
		public void AddGlow(SceneNode node)
		{
			if (node != null)
			{
				GlowTextureManager.Instance.AddGlow(node);
			}
			else
			{
				GlowTextureManager.Instance.RemoveGlow();
			}
		}

		protected SceneNode _highlightedNode = null;
		/// <summary>
		/// Exposes the pause flag that OnTick checks before advancing level time.
		/// </summary>
		public bool Pause
		{
			get { return pause; }
			set { pause = value; }
		}
		/// <summary>
		/// On a change, the object's screen position is recorded for ProcessRectMousePosition and
		/// the glow moves from the old node to the new one. Setting null again while nothing is
		/// highlighted still removes all glow.
		/// </summary>
		public SceneNode HighlightedNode
		{
			get { return _highlightedNode; }
			set 
			{
				if (value != _highlightedNode)
				{
					_highlightedObject = null;
					if (value != null && value.UserData != null)
					{
						HOCollected item = value.UserData as HOCollected;
						if (item != null)
						{
							RendererWorld.Instance.DefaultCamera.ProjectToScreenCoordinates(item.Position, out _startPositionOnGlow);
							_highlightedObject = item;
						}
					}

					RemoveGlow(_highlightedNode);
					AddGlow(value);
				}
				else
				{
					if (value == null)
					{
						GlowTextureManager.Instance.RemoveGlow();
					}
				}
				
				_highlightedNode = value;
			}
		}

		/// <summary>
		/// While zoomed with a highlighted object, shifts the rectangle by how far the object's
		/// screen projection has moved since the highlight began. A start of (0.4, 0.5) and a
		/// current position of (0.45, 0.48) shift it by (0.05, -0.02).
		/// </summary>
		public void ProcessRectMousePosition(ref Rect rect)
		{
			if (zoom == ZoomState.ZoomOn && _highlightedObject != null)
			{
				Vec2 point;
				RendererWorld.Instance.DefaultCamera.ProjectToScreenCoordinates(_highlightedObject.Position, out point);
				Vec2 delta = point - _startPositionOnGlow;

				rect.Maximum = rect.Maximum + delta;
				rect.Minimum = rect.Minimum + delta;
			}
		}

		private bool pause = false;

		/// <summary>
		/// Called each tick before game time advances, turning glow rendering off through the glow
		/// manager.
		/// </summary>
		private void ProcessGlow()
		{
			GlowTextureManager manager = GlowTextureManager.Instance;

			manager.DeactivateGlowRender();
		}


		/// <summary>
		/// Answers GameMap's queued function calls by name, ignoring case. Setters accept one Vec3
		/// or three floats, and getters hand their value to ProcessResult; every other call,
		/// including unknown names, receives null.
		/// </summary>
		private void ProcessFunctions()
		{
			int index = GameMap.Instance.StartProcessFunctions();
			GameMap.FunctionData function = new GameMap.FunctionData();
			while (GameMap.Instance.GetFunction(index, out function))
			{
				object result = null;
				if (String.Compare(function.Name, "SetCameraPosOffset", true) == 0)
				{
					if (!(function.Parameters.Count < 1))
					{
						Vec3 offset = new Vec3(0, 0, 0);
						if (function.Parameters[0].GetType() == typeof(Vec3))
						{
							offset = (Vec3)function.Parameters[0];
						}

						// Three float parameters take precedence over the Vec3 form, because this
						// assignment comes later.
						if (function.Parameters.Count == 3 && function.Parameters[0].GetType() == typeof(float))
						{
							offset = new Vec3((float)function.Parameters[0], (float)function.Parameters[1], (float)function.Parameters[2]);
						}

						RendererWorld.Instance.DefaultCamera.Position += offset;
					}
				}
				else if (String.Compare(function.Name, "SetCameraPos", true) == 0)
				{
					if (!(function.Parameters.Count < 1))
					{
						if (function.Parameters[0].GetType() == typeof(Vec3))
						{
							RendererWorld.Instance.DefaultCamera.Position = (Vec3)function.Parameters[0];
						}

						if (function.Parameters.Count == 3 && function.Parameters[0].GetType() == typeof(float))
						{
							RendererWorld.Instance.DefaultCamera.Position = new Vec3((float)function.Parameters[0], (float)function.Parameters[1], (float)function.Parameters[2]);
						}
					}
				}
				else if (String.Compare(function.Name, "ControlCameraEnabled", true) == 0)
				{
					if (!(function.Parameters.Count < 1))
					{
						bool controlCamera;
						if (bool.TryParse(function.Parameters[0].ToString(), out controlCamera))
						{
							GameWindow.Instance.ControlCameraEnabled = controlCamera;
						}
					}
				}
				else if (String.Compare(function.Name, "GetControlCameraEnabled", true) == 0)
				{
					result = GameWindow.Instance.ControlCameraEnabled;
				}
				else if (String.Compare(function.Name, "GetCameraPos", true) == 0)
				{
					result = RendererWorld.Instance.DefaultCamera.Position;
				}
				else if (String.Compare(function.Name, "IsCameraUnderControl", true) == 0)
				{
					result = (cameraControlByButtons || cameraFlyToHome || EngineApp.Instance.MouseRelativeMode);
				}
				else if (String.Compare(function.Name, "GetCameraDirection", true) == 0)
				{
					result = RendererWorld.Instance.DefaultCamera.Direction;
				}

				function.ProcessResult(result);
			}
		}

		/// <summary>
		/// Tells every puzzle window to re-lay itself out.
		/// </summary>
		public void DoResize()
		{
			PuzzleTemplate.NotifyAll(NotifyEvent.OnResize);
		}


		/// <summary>
		/// Starts only from Off while zoom is enabled, disabling ZoomIn for the duration. The
		/// functor repeats every 0.01 s, growing zoomFactor and clearing the highlight, until it
		/// reaches the maximum; it then sets On, swaps the buttons and picks under the cursor
		/// again.
		/// </summary>
		private void ZoomInc()
		{
			if (!zoomEnabled)
				return;

			if (zoom != ZoomState.ZoomOff)
				return;
	
			Button zoomIn = (Button)hudControl.Controls["Zoom\\ZoomIn"];
			Button zoomOut = (Button)hudControl.Controls["Zoom\\ZoomOut"];
	
			if (zoomIn != null)
			{
				zoomIn.Enable = false;
			}
	
			zoom = ZoomState.ZoomIncrease;
			HOFunctorMgr.Instance.RemoveFunctor(ZoomState.ZoomID);
			float step = 0.01f;
			HOFunctorMgr.Instance.AddFunctor(step, delegate(object arg)
			{
				zoomFactor += Entity.TickDelta * zoomSpeed;
				HighlightedNode = null;
				if (zoomFactor >= maxZoomFactor)
				{
					zoomFactor = maxZoomFactor;
					zoom = ZoomState.ZoomOn;

					if (zoomIn != null)
					{
						zoomIn.Visible = false;
					}

					if (zoomOut != null)
					{
						zoomOut.Visible = true;
						zoomOut.Enable = true;
					}

					Glow();

					return 0;
				}
				return step;
			}, ZoomState.ZoomID);
		}

		/// <summary>
		/// The mirror image of ZoomInc: it starts only from On and shrinks zoomFactor to 0, then
		/// sets Off and shows ZoomIn again.
		/// </summary>
		private void ZoomDec()
		{
			if (!zoomEnabled)
				return;

			if (zoom != ZoomState.ZoomOn)
				return;

			Button zoomIn = (Button)hudControl.Controls["Zoom\\ZoomIn"];
			Button zoomOut = (Button)hudControl.Controls["Zoom\\ZoomOut"];

			if (zoomOut != null)
			{
				zoomOut.Enable = false;
			}

			zoom = ZoomState.ZoomDecrease;
			HOFunctorMgr.Instance.RemoveFunctor(ZoomState.ZoomID);
			float step = 0.01f;
			HOFunctorMgr.Instance.AddFunctor(step, delegate(object arg)
			{
				zoomFactor -= Entity.TickDelta * zoomSpeed;
				HighlightedNode = null;
				if (zoomFactor <= 0)
				{
					zoomFactor = 0;
					zoom = ZoomState.ZoomOff;

					if (zoomOut != null)
					{
						zoomOut.Visible = false;
					}

					if (zoomIn != null)
					{
						zoomIn.Visible = true;
						zoomIn.Enable = true;
					}

					Glow();

					return 0;
				}
				return step;
			}, ZoomState.ZoomID);
		}

		/// <summary>
		/// Cancels any zoom animation and drops straight to no zoom, leaving ZoomIn visible but
		/// disabled until ZoomEnable runs.
		/// </summary>
		private void ZoomDisable()
		{
			zoomEnabled = false;
			
			HOFunctorMgr.Instance.RemoveFunctor(ZoomState.ZoomID);
			
			zoom = ZoomState.ZoomOff;
			zoomFactor = 0;

			Button zoomIn = (Button)hudControl.Controls["Zoom\\ZoomIn"];
			Button zoomOut = (Button)hudControl.Controls["Zoom\\ZoomOut"];

			if (zoomIn != null)
			{
				zoomIn.Visible = true;
				zoomIn.Enable = false;
			}

			if (zoomOut != null)
			{
				zoomOut.Visible = false;
				zoomOut.Enable = false;
			}
		}

		/// <summary>
		/// Cancels any zoom animation, resets to no zoom, and makes ZoomIn usable again.
		/// </summary>
		private void ZoomEnable()
		{
			zoomEnabled = true;
			
			HOFunctorMgr.Instance.RemoveFunctor(ZoomState.ZoomID);
			
			zoom = ZoomState.ZoomOff;
			zoomFactor = 0;

			Button zoomIn = (Button)hudControl.Controls["Zoom\\ZoomIn"];
			Button zoomOut = (Button)hudControl.Controls["Zoom\\ZoomOut"];

			if (zoomIn != null)
			{
				zoomIn.Visible = true;
				zoomIn.Enable = true;
			}

			if (zoomOut != null)
			{
				zoomOut.Visible = false;
				zoomOut.Enable = false;
			}
		}

		/// <summary>
		/// Blocks ShowMainMenu and disables the menu button; toggle scenes, skips and puzzle
		/// windows call it.
		/// </summary>
		private void MenuDisable()
		{
			menuEnabled = false;

			Button menu = (Button)hudControl.Controls["Panel\\Menu"];
			if (menu != null)
			{
				menu.Enable = false;
			}
		}
		/// <summary>
		/// Lifts the block set by MenuDisable.
		/// </summary>
		private void MenuEnable()
		{
			menuEnabled = true;

			Button menu = (Button)hudControl.Controls["Panel\\Menu"];
			if (menu != null)
			{
				menu.Enable = true;
			}
		}

		/// <summary>
		/// Opening any puzzle window disables the menu until OnControlDetach or Skip enables it
		/// again.
		/// </summary>
		protected override void OnControlAttach(Control control)
		{
			base.OnControlAttach(control);

			if (control as PuzzleTemplate != null)
			{
				MenuDisable();
			}
		}

		/// <summary>
		/// Calls HideForm on every open Cannon, Katapulta, Kran, Oblako and KranVertolet window, so
		/// that a dialog does not open over them.
		/// </summary>
		private void CloseControlWindow()
		{
			foreach (Control control in Controls)
			{
				CannonWindow cannon = control as CannonWindow;
				if (cannon != null)
				{
					cannon.HideForm();
				}

				KatapultaWindow katapulta = control as KatapultaWindow;
				if (katapulta != null)
				{
					katapulta.HideForm();
				}

				KranWindow kran = control as KranWindow;
				if (kran != null)
				{
					kran.HideForm();
				}

				OblakoWindow oblako = control as OblakoWindow;
				if (oblako != null)
				{
					oblako.HideForm();
				}

				KranVertoletWindow kranVertolet = control as KranVertoletWindow;
				if (kranVertolet != null)
				{
					kranVertolet.HideForm();
				}
			}
		}

	}
}
