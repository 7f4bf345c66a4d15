using System;
using System.Collections.Generic;
using Engine;
using Engine.MathEx;
using Engine.UISystem;

namespace Game
{
	/// <summary>
	/// The game's application: options and the current profile (kept in the engine config), the first screen,
	/// deferred map and world loads that replace the screens with the game window, world saves and the exit.
	/// </summary>
	public class GameEngineApp : EngineApp
	{
		[Config( "Game", "currentProfileName" )]
		public static string CurrentProfileName = "";

		static float musicVolume = .8f;
		static float soundVolume = .8f;

		[Config( "Game", "showRealSystemCursor" )]
		public static bool ShowRealSystemCursor;

		[Config( "Game", "gamma" )]
		public static float _Gamma = 1;

		[Config( "Game", "easyMode" )]
		static bool easyMode;

		[Config( "Game", "usePostEffects" )]
		static bool usePostEffects;

		bool exitFade;
		float exitFadeTime;

		List<string> screenMessages = new List<string>();

		public static new GameEngineApp Instance
		{
			get { return (GameEngineApp)EngineApp.Instance; }
		}

		[Config( "Game", "musicVolume" )]
		public static float MusicVolume
		{
			get { return musicVolume; }
			set
			{
				musicVolume = value;
				if( GameCommon.GameMusic.MusicChannelGroup != null )
					GameCommon.GameMusic.MusicChannelGroup.Volume = value;
			}
		}

		[Config( "Game", "soundVolume" )]
		public static float SoundVolume
		{
			get { return soundVolume; }
			set
			{
				soundVolume = value;
				Engine.SoundSystem.SoundWorld.Instance.MasterChannelGroup.Volume = value;
			}
		}

		public bool EasyMode
		{
			get { return easyMode; }
			set { easyMode = value; }
		}

		public bool Cheats { get; set; }

		public bool AutoSave { get; set; }

		public bool UsePostEffects
		{
			get { return usePostEffects; }
			set { usePostEffects = value; }
		}

		public bool IsActivatePostEffectsByDefault()
		{
			return Engine.Renderer.RenderSystem.Instance.HasShaderModel2();
		}

		public Vec2i GetWindowSize()
		{
			return VideoMode;
		}

		public T GetGameWindow<T>() where T : GameWindow
		{
			return GameWindow.Instance as T;
		}

		protected override bool OnCreate()
		{
			if( !base.OnCreate() )
				return false;
			ControlManager.Controls.Add( new HOMainMenuWindow() );
			return true;
		}

		protected override void OnTick( float delta )
		{
			base.OnTick( delta );
			if( exitFade )
			{
				exitFadeTime += delta;
				if( exitFadeTime >= 1 )
					SetNeedExit();
			}
		}

		/// <summary>Fades the screen out, then ends the program.</summary>
		public void SetFadeOutScreenAndExit()
		{
			exitFade = true;
			Log.Info( "Exit" );
		}

		/// <summary>Debug text overlay of the application: printed as it comes.</summary>
		public void AddScreenMessage( string text )
		{
			screenMessages.Add( text );
			Log.Info( text );
		}

		public void ClearScreenMessages()
		{
			screenMessages.Clear();
		}
	}
}
