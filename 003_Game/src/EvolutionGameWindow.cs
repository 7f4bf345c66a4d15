#region Using Directives

using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Engine.EntitySystem;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.UISystem;
using Engine.SoundSystem;
using Engine.MapSystem;
using GameEntities;

#endregion

namespace Game
{
	/// <summary>
	/// Defines a <see cref="GameWindow"/> for the single player mode.
	/// </summary>
	public class EvolutionGameWindow : GameWindow
	{
		//different information
		class ScreenMessage
		{
			public string text;
			public float timeRemaining;
		}

		//map camera
		MapCameraCurve mapCameraCurve = null;

		//screen messages
		bool renderScreenMesages = true;
		List<ScreenMessage> screenMessages = new List<ScreenMessage>();

		List<MapObject> selectedObjects = new List<MapObject>();
		public Control	hudControl;

		RenderTexture renderTexture = null;
		Texture cameraTexture = null;
		Camera rmCamera;

		bool cameraFollowObject = false;
		MapObject followObject = null;

		////////////////////////////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// Called when the window is attached to the UI system.
		/// </summary>
		protected override void OnAttach()
		{
			base.OnAttach();

			hudControl = ControlDeclarationManager.Instance.CreateControl(@"GUI\Evolution\Evolution.gui");
			Controls.Add(hudControl);

			int counter = 0;
			// Reads "command0", "command1" and so on until the first missing key, so any value
			// after a gap in the numbering is never read.
			while (true)
			{
				string command = global::Engine.EntitySystem.World.Instance.GetCustomSerializationValue( "command" + counter ) as string;
				if( command == null )
					break;
				GameMap.Instance.AddScreenMessage(command);
				++counter;
			}

			{
				//Восстановление заметок
				for (int i = 0; i < GameMap.Instance.serializeList.Count; i++)
				{
					GameMap.ScreenNote note = GameMap.Instance.serializeList[i];
					GameMap.Instance.RestoreNote(note);
				}
				// The list is cleared once the notes are restored, so a later attach does not
				// restore them a second time.
				GameMap.Instance.serializeList.Clear();
			}

			// Toggles whatever free camera state the base window starts with; F7 toggles it back.
			FreeCameraEnabled = !FreeCameraEnabled;
		}

		protected override void OnDetach()
		{
			base.OnDetach();
			// The world can already be gone on detach, so values are cleared only while it exists.
			if( World.Instance != null )
			World.Instance.ClearAllCustomSerializationValues();
			DisposeCameraView();
		}

		public override void OnBeforeWorldSave()
		{
			base.OnBeforeWorldSave();

			// Runs after the base call, so the saved world keeps none of the custom values that
			// were read in OnAttach.
			World.Instance.ClearAllCustomSerializationValues();
		}

		/////////////////////////////////////////

		void DisposeCameraView()
		{
			if (cameraTexture != null)
			{
				cameraTexture.Dispose();
				rmCamera.Dispose();
			}
		}

		void InitCameraViewFromTarget()
		{
			//create buffered image, render texture for camera FollowTargetView
			const int rtTextureSize = 16;
			// A repeated call replaces the texture and camera of the previous one.
			DisposeCameraView();
			// A 16 by 16 RGB texture used as a render target for the hidden wireframe camera
			// below.
			cameraTexture = TextureManager.Instance.Create(
					TextureManager.Instance.GetUniqueName( "RemoteView" ),
					Texture.Type.Type2D, new Vec2i(rtTextureSize, rtTextureSize), 1, 0, PixelFormat.R8G8B8,
					Texture.Usage.RenderTarget );
			renderTexture = cameraTexture.GetBuffer().GetRenderTarget();

			//create new camera

			rmCamera = SceneManager.Instance.CreateCamera( "Default" );

			//configure new camera for rendering into buffered image

			rmCamera.ProjectionType = ProjectionTypes.Perspective;
			rmCamera.PolygonMode = PolygonMode.Wireframe;
			rmCamera.Visible = false;
			// The clip range is copied from the default camera so both cameras see the same depth
			// span.
			rmCamera.FarClipDistance = RendererWorld.Instance.DefaultCamera.FarClipDistance;
			rmCamera.NearClipDistance = RendererWorld.Instance.DefaultCamera.NearClipDistance;

			//add viewport to the buffered image
			renderTexture.AddViewport( rmCamera );
		}

		////////////////////////////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// Called when a user presses a key.
		/// </summary>
		/// <param name="e">Specifies the key event.</param>
		/// <returns>Return <b>false</b> to transfer the message to the next UI system level. Return <b>true</b>
		/// to confirm its processing.</returns>
		protected override bool OnKeyDown(KeyEvent e)
		{
			if (e.Key == EKeys.Escape)
			{
				Controls.Add(new HOMenuWindow());
				return true;
			}

			if ( e.Key == EKeys.F2)
			{
				//Сохранение истории
				GameEntities.HOFunctorMgr functorMgr = GameEntities.HOFunctorMgr.Instance;

				GameEntities.Func f = new GameEntities.Func(
					delegate(object arg)
					{
						//файл истории
						String filename = "d:\\temp.txt";
						try
						{
							using (FileStream fileStream = new FileStream(filename, FileMode.Append))
							using (StreamWriter streamWriter = new StreamWriter(fileStream))
							{
								// One tab-separated row of game time, tree count and flex count, e.g.
								// "125.5\t40\t12"; FileMode.Append keeps the earlier rows.
								string str = GameMap.Instance.Time + "\t" + eTree.GetCount() + "\t" + eFlex.GetCount();

								streamWriter.WriteLine(str);
							}
							this.AddScreenMessage("history saved");
						}
						catch (Exception ex)
						{
							this.AddScreenMessage("history not saved: " + ex.Message);
						}

						return 30.0f;
					}
				);

				functorMgr.AddFunctor(0.0f, f, null);
			}

			if( e.Key == EKeys.F3 )
			{
				int predators = 0;
				int herbivores = 0;
				foreach (Entity entity in Entities.Instance.EntitiesCollection)
				{
					//определим существо травоядное или хищник
					//по массе мяса и массе травы.

					eFlex flex = entity as eFlex;
					if (flex != null)
					{
						// A creature counts as a herbivore only when Grass is strictly greater
						// than Meat, so a tie such as 5 and 5 is counted as a predator.
						if (flex.Grass > flex.Meat)
						{
							++herbivores;
						}
						else
						{
							++predators;
						}
					}
				}

				AddScreenMessage("Травоядных - " + herbivores + "   Хищников - " + predators);
			}

			//Отображение информации
			if (e.Key == EKeys.D1)
			{
				renderScreenMesages = !renderScreenMesages;
			}

			if (e.Key == EKeys.F5)
			{
				//free mouse cursor
				EngineApp.Instance.ShowSystemCursor = true;
			}

			if (e.Key == EKeys.Delete)
			{
				foreach (MapObject o in selectedObjects)
				{
					eFlex flex = o as eFlex;
					if (flex != null)
					{
						// A deleted flex is also deselected and its levels hidden; a tree only
						// needs deleting.
						flex.SetDeleted();

						flex.Selected = false;
						flex.HideShowLevels(false);
					}

					eTree tree = o as eTree;
					if (tree != null)
					{
						tree.SetDeleted();
					}
				}
				// Emptying the list stops deleted objects from being drawn with a border or listed
				// in the stats.
				selectedObjects.Clear();
			}

			if (e.Key == EKeys.R)
			{
				InitCameraViewFromTarget();
				// Every press of R replaces the texture and camera, and the History control shows
				// that camera's image as its background.
				this.hudControl.Controls["History"].BackTexture = this.cameraTexture;
			}

			if (e.Key == EKeys.T)
			{
			}

			if (e.Key == EKeys.Add)
			{
				//полечить все флексы
				foreach (Entity entity in Entities.Instance.EntitiesCollection)
				{
					eFlex flex = entity as eFlex;
					if (flex != null)
					{
						flex.Energy = 100.0f;
						flex.Hungry = 0.0f;
					}
				}
			}

			if (e.Key == EKeys.Subtract)
			{
				//Убить все деревья
				foreach (Entity entity in Entities.Instance.EntitiesCollection)
				{
					eTree tree = entity as eTree;
					if (tree != null)
					{
						tree.SetDeleted();
					}
				}
			}

			if (e.Key == EKeys.Multiply)
			{
				foreach (MapObject o in selectedObjects)
				{
					eFlex flex = o as eFlex;
					if (flex != null)
					{
						// Creates one new flex at the origin for each selected flex; the selected
						// one is not copied.
						eFlex newFlex = (eFlex)Entities.Instance.Create("eFlex", Map.Instance);
						if (newFlex != null)
						{
							newFlex.Position = new Vec3(0, 0, 0);
							newFlex.PostCreate();
						}
					}
				}
			}

			if( e.Key == EKeys.F7 )
			{
				// Returning true keeps F7 from the base window; the other keys fall through to it.
				FreeCameraEnabled = !FreeCameraEnabled;
				return true;
			}

			return base.OnKeyDown(e);
		}

		////////////////////////////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// Called when the mouse button is pressed.
		/// </summary>
		/// <param name="button">Specifies the button.</param>
		/// <returns>Return <b>false</b> to transfer the message to the next UI system level. Return <b>true</b>
		/// to confirm its processing.</returns>
		protected override bool OnMouseDown(EMouseButtons button)
		{
			switch (button)
			{
				case EMouseButtons.Left:

					//left mouse button click

					MapObject clickObject = GetObjectByCursor();
					if (clickObject != null)
					{
						// Clicking an object that is already selected adds it again and opens
						// another info window.
						selectedObjects.Add(clickObject);

						eFlex flex = clickObject as eFlex;
						if (flex != null)
						{
							flex.Selected = true;
							flex.HideShowLevels(true);



							//add entity info window
							FlexInfoWindow window = new FlexInfoWindow(flex);
							Controls.Add(window);
						}
					}

					break;

				case EMouseButtons.Right:

					//right mouse button click

					//remove debug visualization
					EngineApp.Instance.MouseRelativeMode = true;
					foreach (MapObject o in selectedObjects)
					{
						eFlex flex = o as eFlex;
						if (flex != null)
						{
							flex.Selected = false;
							flex.HideShowLevels(false);
						}
					}
					this.selectedObjects.Clear();

					//remove entity info windows
					foreach (Control control in Controls)
					{
						FlexInfoWindow window = control as FlexInfoWindow;
						if (window != null)
						{
							window.Visible = false;
							window.SetShouldDetach();
						}
					}

					break;
			}

			return base.OnMouseDown(button);
		}

		////////////////////////////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// Called when the mouse button is released.
		/// </summary>
		/// <param name="button">Specifies the button.</param>
		/// <returns>Return <b>false</b> to transfer the message to the next UI system level. Return <b>true</b>
		/// to confirm its processing.</returns>
		protected override bool OnMouseUp(EMouseButtons button)
		{
			switch (button)
			{
				case EMouseButtons.Left:
					//left button
					break;

				case EMouseButtons.Right:
					//right button
					EngineApp.Instance.MouseRelativeMode = false;
					break;
			}

			return base.OnMouseUp(button);
		}

		////////////////////////////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// Called every game tick to update the state of this object.
		/// </summary>
		/// <param name="delta">Time in seconds since the last tick.</param>
		protected override void OnTick(float delta)
		{
			base.OnTick(delta);

			GameEntities.HOFunctorMgr.Instance.ProcessFunctors(delta);

			GameMap.Instance.Time += delta;

			// The application exits as soon as no flex remains.
			if (eFlex.GetCount() == 0)
				EngineApp.Instance.SetNeedExit();

			// update screen messages
			for (int n = 0; n < screenMessages.Count; n++)
			{
				screenMessages[n].timeRemaining -= delta;
				if (screenMessages[n].timeRemaining <= 0)
				{
					// Stepping n back keeps the index on the message that shifted into the removed
					// slot, so no message is skipped.
					screenMessages.RemoveAt(n);
					n--;
				}
			}
		}

		////////////////////////////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// Called to set up the camera view direction.
		/// </summary>
		/// <param name="position">Contains the returned camera view position.</param>
		/// <param name="forward">Contains the returned camera view direction.</param>
		protected override void OnGetCameraTransform(out Vec3 position, out Vec3 forward, out Vec3 up, ref Degree cameraFov)
		{

			if (mapCameraCurve != null)
			{
				//set camera position by camera curves
				Degree fov;
				mapCameraCurve.CalculateCameraPositionByTime(GameMap.Instance.CurrentCameraCurveTime, out position, out forward, out up, out fov);

				//apply camera fov
				cameraFov = (fov + GameMap.Instance.Fov) * 0.5f;

				if (cameraFollowObject)
				{
					if (followObject != null)
					{
						// The camera stays at the curve position but turns to face the followed
						// object; up stays as the curve gives it.
						position = mapCameraCurve.Position;
						forward = (followObject.Position - position).GetNormalize();
					}
				}
			}
			else
			{
				//set default camera position
				position = Vec3.Zero;
				forward = Vec3.XAxis;
				up = Vec3.ZAxis;
			}

		}

		////////////////////////////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// Called when the 3D content of the game is rendered.
		/// </summary>
		protected override void OnRender()
		{
			base.OnRender();

			//Рисование выделяющей рамки вокруг объекта
			if (selectedObjects.Count > 0)
			{
				foreach (MapObject obj in selectedObjects)
				{
					RenderSelectionBorder(obj, true);
				}
			}

			// Messages queued on GameMap are moved into this window once per frame until the queue
			// is empty.
			while(GameMap.Instance.ScreenMessagesCount() > 0)
			{
				AddScreenMessage(GameMap.Instance.PopScreenMessage());
			}
		}

		/// <summary>
		/// Called when the 2D content of the game is rendered.
		/// </summary>
		protected override void OnRenderUI(Engine.Renderer.GuiRenderer renderer)
		{
			base.OnRenderUI(renderer);

			//render screen messages
			if (renderScreenMesages)
			{
				Vec2 pos = new Vec2(0.18f, 0.8f);

				// Drawn newest first from y 0.8 and moving up one font height each, so the newest
				// message sits lowest on the screen.
				for (int n = screenMessages.Count - 1; n >= 0; n--)
				{
					ScreenMessage m = screenMessages[n];

					// Alpha is the remaining time clamped to 1, so a message stays opaque for 29
					// of its 30 seconds and fades out in the last one.
					ColorValue color = new ColorValue(1, 1, 1, m.timeRemaining);
					if (color.Alpha > 1)
						color.Alpha = 1;

					renderer.AddText(m.text, pos, HorizontalAlign.Left, VerticalAlign.Top, color);

					pos.Y -= renderer.DefaultFont.Height;

				}
			}

			//Render GAME TIME
			int totalSeconds = (int)GameMap.Instance.Time;
			int min = totalSeconds / 60;
			int sec = totalSeconds % 60;
			String timeText = LanguageManager.Instance.Translate("UI", "Time:") + min.ToString("00") + ":" + sec.ToString("00");

			Vec2 countersPos = new Vec2(0.005f, 0.03f);
			ColorValue textColor = new ColorValue( 1, 1, 1, 1);
			renderer.AddText(timeText, countersPos, HorizontalAlign.Left, VerticalAlign.Top, textColor);

			countersPos.Y += renderer.DefaultFont.Height;
			renderer.AddText("TREE count = " + eTree.GetCount(), countersPos, HorizontalAlign.Left, VerticalAlign.Top, textColor);

			countersPos.Y += renderer.DefaultFont.Height;
			renderer.AddText("FLEX count = " + eFlex.GetCount(), countersPos, HorizontalAlign.Left, VerticalAlign.Top, textColor);

			//Отображение состояния flex object

			if ( selectedObjects.Count > 0 )
			{
				Vec2 infoPos = new Vec2(0.005f, 0.12f);
				foreach (MapObject o in selectedObjects)
				{
					eFlex flex = o as eFlex;
					if (flex != null)
					{
						textColor = new ColorValue(1, 0, 1, 1);
						renderer.AddText("FLEX " + flex.Name, infoPos, HorizontalAlign.Left, VerticalAlign.Top, textColor);

						infoPos.Y += renderer.DefaultFont.Height;
						// The "###" format rounds to a whole number and prints nothing at all for
						// zero, so a value of 0 leaves the label bare.
						renderer.AddText("Age " + flex.Age.ToString("###"), infoPos, HorizontalAlign.Left, VerticalAlign.Top, textColor);

						infoPos.Y += renderer.DefaultFont.Height;
						renderer.AddText("Energy " + flex.Energy.ToString("###"), infoPos, HorizontalAlign.Left, VerticalAlign.Top, textColor);

						infoPos.Y += renderer.DefaultFont.Height;
						renderer.AddText("Hungry " + flex.Hungry.ToString("###"), infoPos, HorizontalAlign.Left, VerticalAlign.Top, textColor);

						infoPos.Y += renderer.DefaultFont.Height;
						renderer.AddText("CURRENT TASK " + flex.CurrentTask.ToString(), infoPos, HorizontalAlign.Left, VerticalAlign.Top, textColor);

						infoPos.Y += renderer.DefaultFont.Height;
					}

					eTree tree = o as eTree;
					if (tree != null)
					{
						textColor = new ColorValue(1, 1, 0, 1);
						renderer.AddText("TREE " + tree.Name, infoPos, HorizontalAlign.Left, VerticalAlign.Top, textColor);

						infoPos.Y += renderer.DefaultFont.Height;
						renderer.AddText("Age " + tree.Age.ToString("###"), infoPos, HorizontalAlign.Left, VerticalAlign.Top, textColor);

						infoPos.Y += renderer.DefaultFont.Height;
						renderer.AddText("Energy " + tree.Energy.ToString("###"), infoPos, HorizontalAlign.Left, VerticalAlign.Top, textColor);


						infoPos.Y += renderer.DefaultFont.Height;
					}

					// Leaves a gap of three quarters of a line between the blocks of separate
					// objects.
					infoPos.Y += renderer.DefaultFont.Height*0.75f;
				}


				// Only the first selected object drives the remote camera and the history text,
				// and only on ticks when its history was updated.
				eFlex firstFlex = selectedObjects[0] as eFlex;
				if( firstFlex != null && firstFlex.IsHistoryUpdated == true)
				{


					if (rmCamera != null)
					{
						rmCamera.Position = firstFlex.Position + new Vec3(0, 0, 4.0f);


						// Points along the last step of movement, from OldPosition to Position.
						rmCamera.Direction = firstFlex.Position - firstFlex.OldPosition;
						rmCamera.FixedUp = firstFlex.Rotation.GetUp();
					}


					this.hudControl.Controls["History"].Text = "";

					foreach (String str in firstFlex.History)
					{
						hudControl.Controls["History"].Text += str + "\n";
					}
				}
			}
		}


		/// <summary>
		/// Renders a selection border of a specified object.
		/// </summary>
		/// <param name="obj">The object to render selection border for.</param>
		private void RenderSelectionBorder(MapObject obj, bool selected)
		{
			Camera camera = RendererWorld.Instance.DefaultCamera;

			// change color by object state
			if (selected)
			{
				camera.DebugGeometry.Color = new ColorValue(0, 1, 0);
			}
			else
			{
				camera.DebugGeometry.Color = new ColorValue(1, 1, 0);
			}

			// add lines to debug geometry
			camera.DebugGeometry.AddBounds(obj.MapBounds);
		}

		MapObject GetObjectByCursor()
		{
			if (EngineApp.Instance.MouseRelativeMode)
				return null;

			Ray ray = RendererWorld.Instance.DefaultCamera.GetCameraToViewportRay(EngineApp.Instance.MousePosition);

			// A NaN direction means there is no usable ray, so nothing is picked.
			if (float.IsNaN(ray.Direction.X))
				return null;

			MapObject picked = null;
			// Returning false after the first non-null object stops the enumeration, so the first
			// object the map reports is the one picked, whatever follows along the ray.
			Map.Instance.GetObjects(ray,
					delegate( MapObject obj, float scale )
					{
						if( obj != null ){
							picked = obj;
							return false;
						}
						return true;
					}
				);

			return picked;
		}

		public void AddScreenMessage(String text)
		{
			ScreenMessage m = new ScreenMessage();
			m.text = text;
			// Each message lives 30 seconds, and at most 20 are kept, the oldest dropped first.
			m.timeRemaining = 30.0f;
			screenMessages.Add(m);

			while (screenMessages.Count > 20)
				screenMessages.RemoveAt(0);
		}
	}
}
