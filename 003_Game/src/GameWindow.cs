// Base of the in-game windows (HiddenObjectGameWindow, EvolutionGameWindow): the attached game
// window, its camera (taken from OnGetCameraTransform every frame) and the hook before a world save.
using Engine.MathEx;
using Engine.Renderer;
using Engine.UISystem;

namespace Game
{
	public abstract class GameWindow : Control
	{
		static GameWindow instance;

		/// <summary>
		/// Camera FOV of the curve, kept between frames while the view is zoomed.
		/// </summary>
		public static Degree fov;

		bool controlCameraEnabled;
		bool freeCameraEnabled;

		/// <summary>
		/// The attached game window; null when no game window is attached.
		/// </summary>
		public static GameWindow Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// When true, other code drives the default camera and OnGetCameraTransform is not applied.
		/// </summary>
		public bool ControlCameraEnabled
		{
			get { return controlCameraEnabled; }
			set { controlCameraEnabled = value; }
		}

		/// <summary>
		/// Free (debug) camera: OnGetCameraTransform is not applied and the camera stays where it is.
		/// </summary>
		public bool FreeCameraEnabled
		{
			get { return freeCameraEnabled; }
			set { freeCameraEnabled = value; }
		}

		protected override void OnAttach()
		{
			instance = this;

			base.OnAttach();
		}

		protected override void OnDetach()
		{
			base.OnDetach();

			if (instance == this)
				instance = null;
		}

		/// <summary>
		/// Called by GameEngineApp just before the world is saved.
		/// </summary>
		public virtual void OnBeforeWorldSave()
		{
		}

		/// <summary>
		/// Gives the camera of this frame. cameraFov comes in with the camera's current FOV.
		/// </summary>
		protected virtual void OnGetCameraTransform(out Vec3 position, out Vec3 forward, out Vec3 up, ref Degree cameraFov)
		{
			position = Vec3.Zero;
			forward = Vec3.XAxis;
			up = Vec3.ZAxis;
		}

		protected override void OnRender()
		{
			base.OnRender();

			if (ControlCameraEnabled || FreeCameraEnabled)
				return;

			Camera camera = RendererWorld.Instance.DefaultCamera;

			Vec3 position;
			Vec3 forward;
			Vec3 up;
			Degree cameraFov = camera.Fov;
			OnGetCameraTransform(out position, out forward, out up, ref cameraFov);

			camera.Position = position;
			camera.Direction = forward;
			camera.FixedUp = up;
			camera.Fov = cameraFov;
		}
	}
}
