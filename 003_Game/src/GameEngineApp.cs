using System;
using System.Collections.Generic;
using System.IO;
using Engine;
using Engine.EntitySystem;
using Engine.FileSystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.UISystem;
using GameEntities;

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
		public static float Gamma = 1;

		[Config( "Game", "easyMode" )]
		static bool easyMode;

		[Config( "Game", "usePostEffects" )]
		static bool usePostEffects;

		string needMapLoad;
		string needWorldLoad;

		bool exitFade;
		float exitFadeTime;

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

		/// <summary>Loads the map (a virtual path) at the start of the next frame.</summary>
		public void SetNeedMapLoad( string virtualFileName )
		{
			needMapLoad = virtualFileName;
		}

		/// <summary>Loads the saved world (a real path) at the start of the next frame.</summary>
		public void SetNeedWorldLoad( string realFileName )
		{
			needWorldLoad = realFileName;
		}

		public bool WorldSave( string realFileName )
		{
			if( GameWindow.Instance != null )
				GameWindow.Instance.OnBeforeWorldSave();
			return MapSystemWorld.WorldSave( realFileName );
		}

		/// <summary>
		/// Replaces the screens with the game window of the loaded map: EvolutionGameWindow for a map of
		/// creatures, HiddenObjectGameWindow otherwise. A map that is missing or fails to load leaves the
		/// screens as they are.
		/// </summary>
		void Load( string fileName, bool world )
		{
			if( world ? !File.Exists( fileName ) : !VirtualFile.Exists( fileName ) )
			{
				Log.Warning( "Map not found: " + fileName );
				return;
			}

			foreach( Control control in new List<Control>( ControlManager.Controls ) )
				ControlManager.Controls.Remove( control );

			if( !( world ? MapSystemWorld.WorldLoad( fileName ) : MapSystemWorld.MapLoad( fileName ) ) )
			{
				Log.Error( "Map load failed: " + fileName );
				ControlManager.Controls.Add( new HOMainMenuWindow() );
				return;
			}

			bool evolution = false;
			foreach( Entity entity in Entities.Instance.EntitiesCollection )
				evolution |= entity is eFlex;
			if( evolution )
				ControlManager.Controls.Add( new EvolutionGameWindow() );
			else
				ControlManager.Controls.Add( new HiddenObjectGameWindow() );
		}

		protected override void OnTick( float delta )
		{
			base.OnTick( delta );
			string fileName = needMapLoad ?? needWorldLoad;
			if( fileName != null )
			{
				bool world = needMapLoad == null;
				needMapLoad = null;
				needWorldLoad = null;
				Load( fileName, world );
			}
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
			Log.Info( text );
		}

		/// <summary>Printed text stays printed: nothing to clear.</summary>
		public void ClearScreenMessages()
		{
		}
	}
}
