// Stand-in for the absent engine's application class (namespace Engine), headless.
// The frame loop runs a fixed time step; standard input is the mouse and keyboard (one command a line, each
// followed by one frame), and the `screen` command prints the visible controls and the texts drawn as text.
// Values of static properties and fields marked [Config] are read from and written to Engine.config in the user
// directory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.UISystem;
using Engine.Utils;

namespace Engine
{
	public class EngineApp
	{
		public enum ApplicationTypes
		{
			Simulation,
			MapEditor,
		}

		/// <summary>The fixed time step of one frame, in seconds.</summary>
		public const float FrameStep = 1.0f / 30.0f;

		static EngineApp instance;

		ControlManager controlManager;
		GuiRenderer guiRenderer = new GuiRenderer();
		HashSet<EKeys> pressedKeys = new HashSet<EKeys>();
		Vec2 mousePosition = new Vec2( 0.5f, 0.5f );
		Vec2 mouseDelta;
		bool mouseRelativeMode;
		bool needExit;
		float time;
		float timeScale = 1;
		[Config( "Video", "videoMode" )]
		static Vec2i videoMode = new Vec2i( 1024, 768 );
		[Config( "Video", "fullScreen" )]
		static bool fullScreen;

		public static bool AllowChangeVideoMode { get; set; } = true;

		public static EngineApp Instance
		{
			get { return instance; }
		}

		public EngineApp()
		{
			instance = this;
		}

		public ApplicationTypes ApplicationType
		{
			get { return ApplicationTypes.Simulation; }
		}

		public ControlManager ControlManager
		{
			get { return controlManager; }
		}

		/// <summary>The pointer in screen coordinates (0..1, Y down); the movement of the last frame in relative mode.</summary>
		public Vec2 MousePosition
		{
			get { return mouseRelativeMode ? mouseDelta : mousePosition; }
		}

		public bool MouseRelativeMode
		{
			get { return mouseRelativeMode; }
			set { mouseRelativeMode = value; mouseDelta = Vec2.Zero; }
		}

		public float Time
		{
			get { return time; }
		}

		public float TimeScale
		{
			get { return timeScale; }
			set { timeScale = value; }
		}

		public Vec2i VideoMode
		{
			get { return videoMode; }
			set { videoMode = value; }
		}

		public bool FullScreen
		{
			get { return fullScreen; }
			set { fullScreen = value; }
		}
		public bool WebPlayerMode { get { return false; } }
		public bool MultiMonitorMode { get { return false; } }
		public bool ShowSystemCursor { get; set; }
		public string SystemCursorFileName { get; set; }

		public void ProcessChangingVideoMode()
		{
			Log.Info( string.Format( "Video mode {0} {1}, full screen {2}", videoMode.X, videoMode.Y, FullScreen ) );
		}

		public bool IsKeyPressed( EKeys key )
		{
			return pressedKeys.Contains( key );
		}

		public void KeysAndMouseButtonUpAll()
		{
			foreach( EKeys key in new List<EKeys>( pressedKeys ) )
				DoKeyUp( key );
		}

		public void SetNeedExit()
		{
			needExit = true;
		}

		/// <summary>Reads the config, loads the entity types, creates the control manager and calls OnCreate.</summary>
		public bool Create()
		{
			LoadConfig();
			EntitySystem.EntityTypes.Instance.LoadTypeFiles();
			controlManager = new ControlManager();
			return OnCreate();
		}

		/// <summary>Writes the config and calls OnDestroy.</summary>
		public void Destroy()
		{
			OnDestroy();
			SaveConfig();
		}

		protected virtual bool OnCreate()
		{
			return true;
		}

		protected virtual void OnDestroy()
		{
		}

		/// <summary>Called at the start of every frame, before the controls tick.</summary>
		protected virtual void OnTick( float delta )
		{
		}

		/// <summary>Runs one frame of the fixed time step.</summary>
		public void DoFrame()
		{
			float delta = FrameStep * timeScale;
			time += delta;
			OnTick( delta );
			if( EntitySystem.World.Instance != null && EntitySystem.EntitySystemWorld.Instance.Simulation )
				EntitySystem.EntitySystemWorld.Instance.Tick();
			controlManager.DoTick( delta );
			TextureManager.Instance.UpdateRenderTargets();
			guiRenderer.Texts.Clear();
			controlManager.DoRender( guiRenderer );
			mouseDelta = Vec2.Zero;
		}

		/// <summary>Runs frames for the given game time.</summary>
		public void Wait( float seconds )
		{
			for( float t = 0; t < seconds && !needExit; t += FrameStep )
				DoFrame();
		}

		public void DoMouseMove( Vec2 position )
		{
			mouseDelta += position - mousePosition;
			mousePosition = position;
			controlManager.DoMouseMove( position );
		}

		public void DoMouseDown( EMouseButtons button )
		{
			controlManager.DoMouseDown( button );
		}

		public void DoMouseUp( EMouseButtons button )
		{
			controlManager.DoMouseUp( button );
		}

		public void DoKeyDown( EKeys key )
		{
			pressedKeys.Add( key );
			controlManager.DoKeyDown( new KeyEvent( key ) );
		}

		public void DoKeyUp( EKeys key )
		{
			pressedKeys.Remove( key );
			controlManager.DoKeyUp( new KeyEvent( key ) );
		}

		/// <summary>Presses and releases a key, with modifiers held: "F1", "Shift+F1".</summary>
		public void DoKeyPressRelease( string name )
		{
			List<EKeys> keys = new List<EKeys>();
			foreach( string part in name.Split( '+' ) )
				keys.Add( (EKeys)Enum.Parse( typeof( EKeys ), part.Trim(), true ) );
			foreach( EKeys key in keys )
				DoKeyDown( key );
			for( int n = keys.Count - 1; n >= 0; n-- )
				DoKeyUp( keys[ n ] );
		}

		public void DoType( string text )
		{
			foreach( char c in text )
				controlManager.DoKeyPress( new KeyPressEvent( c ) );
		}

		/// <summary>Reads commands from the input until quit, its end or an exit request. See the README.</summary>
		public void Run( TextReader input )
		{
			DoFrame();
			string line;
			while( !needExit && ( line = input.ReadLine() ) != null )
			{
				line = line.Trim();
				if( line.Length == 0 || line.StartsWith( "#" ) )
					continue;
				if( line == "quit" )
					break;
				try
				{
					ExecuteCommand( line );
				}
				catch( Exception ex )
				{
					Log.Error( "Command \"" + line + "\" failed: " + ex.Message );
				}
			}
		}

		/// <summary>Runs one device command and then one frame (wait runs its own frames).</summary>
		public void ExecuteCommand( string line )
		{
			string command = line;
			string args = "";
			int space = line.IndexOf( ' ' );
			if( space != -1 )
			{
				command = line.Substring( 0, space );
				args = line.Substring( space + 1 ).Trim();
			}
			string[] words = args.Split( new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries );

			switch( command )
			{
			case "mouse":
				DoMouseMove( new Vec2( ParseFloat( words[ 0 ] ), ParseFloat( words[ 1 ] ) ) );
				break;
			case "down":
				DoMouseDown( ParseButton( words, 0 ) );
				break;
			case "up":
				DoMouseUp( ParseButton( words, 0 ) );
				break;
			case "wheel":
				controlManager.DoMouseWheel( int.Parse( args, CultureInfo.InvariantCulture ) );
				break;
			case "click":
				Click( args );
				break;
			case "key":
				DoKeyPressRelease( args );
				break;
			case "type":
				DoType( args );
				break;
			case "wait":
				Wait( ParseFloat( args ) );
				return;
			case "screen":
				Console.Write( DumpScreen() );
				return;
			case "console":
				GameCommon.EngineConsole.Instance.ExecuteString( args );
				break;
			default:
				Log.Warning( "Unknown command: " + command );
				return;
			}
			DoFrame();
		}

		/// <summary>Clicks at a path or a point; keys written before it with "+" are held meanwhile: "Shift+PATH".</summary>
		void Click( string args )
		{
			string[] words = args.Split( new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries );
			List<EKeys> held = new List<EKeys>();
			EKeys key;
			int plus;
			while( ( plus = words[ 0 ].IndexOf( '+' ) ) > 0 && Enum.TryParse( words[ 0 ].Substring( 0, plus ), true, out key ) )
			{
				held.Add( key );
				words[ 0 ] = words[ 0 ].Substring( plus + 1 );
			}
			EMouseButtons button = EMouseButtons.Left;
			int count = words.Length;
			if( count > 1 && ( words[ count - 1 ] == "right" || words[ count - 1 ] == "left" ) )
			{
				button = ParseButton( words, count - 1 );
				count--;
			}

			float x, y;
			Vec2 position;
			if( count == 2 && float.TryParse( words[ 0 ], NumberStyles.Float, CultureInfo.InvariantCulture, out x ) &&
				float.TryParse( words[ 1 ], NumberStyles.Float, CultureInfo.InvariantCulture, out y ) )
			{
				position = new Vec2( x, y );
			}
			else
			{
				string path = string.Join( " ", words, 0, count );
				Control control = FindControl( path );
				if( control == null )
				{
					Log.Warning( "No control at " + path );
					return;
				}
				position = control.GetScreenRectangle().GetCenter();
			}
			foreach( EKeys k in held )
				DoKeyDown( k );
			DoMouseMove( position );
			DoMouseDown( button );
			DoMouseUp( button );
			for( int n = held.Count - 1; n >= 0; n-- )
				DoKeyUp( held[ n ] );
		}

		/// <summary>
		/// Finds a control by a path from the screen root; a segment matches a child's name, or the type name of
		/// a child that has no name (windows created by code are often unnamed).
		/// </summary>
		public Control FindControl( string path )
		{
			Control control = controlManager;
			foreach( string segment in path.Split( '\\', '/' ) )
			{
				Control found = null;
				foreach( Control child in control.Controls )
				{
					if( child.Name == segment || ( child.Name == "" && child.GetType().Name == segment ) )
					{
						found = child;
						break;
					}
				}
				if( found == null )
					return null;
				control = found;
			}
			return control;
		}

		static EMouseButtons ParseButton( string[] words, int index )
		{
			if( words.Length > index && words[ index ] == "right" )
				return EMouseButtons.Right;
			return EMouseButtons.Left;
		}

		static float ParseFloat( string text )
		{
			return float.Parse( text, CultureInfo.InvariantCulture );
		}

		/// <summary>The visible controls as an indented tree: type, name, text, screen rectangle and state (disabled,
		/// a CheckBox checked, a ScrollBar's value, a Button active); then the texts drawn in the last frame.</summary>
		public string DumpScreen()
		{
			StringWriter writer = new StringWriter();
			writer.WriteLine( "--- screen ---" );
			foreach( Control control in controlManager.Controls )
				DumpControl( writer, control, 0 );
			foreach( KeyValuePair<string, Vec2> text in guiRenderer.Texts )
			{
				writer.WriteLine( string.Format( CultureInfo.InvariantCulture, "Text \"{0}\" [{1:0.###} {2:0.###}]",
					text.Key.Replace( "\n", "\\n" ), text.Value.X, text.Value.Y ) );
			}
			writer.WriteLine( "--- end ---" );
			return writer.ToString();
		}

		static void DumpControl( TextWriter writer, Control control, int depth )
		{
			if( !control.Visible )
				return;
			Rect rect = control.GetScreenRectangle();
			string text = control.Text.Length != 0 ? " \"" + control.Text.Replace( "\n", "\\n" ) + "\"" : "";
			string state = control is CheckBox && ( (CheckBox)control ).Checked ? " checked" : "";
			if( control is ScrollBar )
				state = string.Format( CultureInfo.InvariantCulture, " value {0:0.###}", ( (ScrollBar)control ).Value );
			if( control is Button && ( (Button)control ).Active )
				state = " active";
			writer.WriteLine( string.Format( CultureInfo.InvariantCulture, "{0}{1} {2}{3} [{4:0.###} {5:0.###} {6:0.###} {7:0.###}]{8}{9}",
				new string( ' ', depth * 2 ), control.GetType().Name, control.Name, text,
				rect.Left, rect.Top, rect.Right, rect.Bottom, control.Enable ? "" : " disabled", state ) );
			foreach( Control child in control.Controls )
				DumpControl( writer, child, depth + 1 );
		}

		//config

		string ConfigFilePath
		{
			get { return Path.Combine( VirtualFileSystem.UserDirectoryPath, "Engine.config" ); }
		}

		/// <summary>Static properties and fields marked [Config] in this application's assemblies.</summary>
		IEnumerable<KeyValuePair<ConfigAttribute, MemberInfo>> GetConfigMembers()
		{
			List<Assembly> assemblies = new List<Assembly>();
			assemblies.Add( GetType().Assembly );
			foreach( AssemblyName name in GetType().Assembly.GetReferencedAssemblies() )
			{
				try
				{
					assemblies.Add( Assembly.Load( name ) );
				}
				catch( Exception )
				{
				}
			}

			BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
			foreach( Assembly assembly in assemblies )
			{
				foreach( Type type in assembly.GetTypes() )
				{
					foreach( MemberInfo member in type.GetMembers( flags ) )
					{
						if( !( member is PropertyInfo ) && !( member is FieldInfo ) )
							continue;
						ConfigAttribute attribute = (ConfigAttribute)Attribute.GetCustomAttribute( member, typeof( ConfigAttribute ) );
						if( attribute != null )
							yield return new KeyValuePair<ConfigAttribute, MemberInfo>( attribute, member );
					}
				}
			}
		}

		void LoadConfig()
		{
			TextBlock root = File.Exists( ConfigFilePath ) ? TextBlockUtils.LoadFromRealFile( ConfigFilePath ) : null;
			if( root == null )
				return;
			foreach( KeyValuePair<ConfigAttribute, MemberInfo> pair in GetConfigMembers() )
			{
				TextBlock group = root.FindChild( pair.Key.GroupPath );
				if( group == null || !group.IsAttributeExist( pair.Key.Name ) )
					continue;
				string text = group.GetAttribute( pair.Key.Name );
				PropertyInfo property = pair.Value as PropertyInfo;
				FieldInfo field = pair.Value as FieldInfo;
				Type type = property != null ? property.PropertyType : field.FieldType;
				object value = System.ComponentModel.TypeDescriptor.GetConverter( type ).ConvertFromInvariantString( text );
				if( property != null )
					property.SetValue( null, value, null );
				else
					field.SetValue( null, value );
			}
		}

		void SaveConfig()
		{
			TextBlock root = new TextBlock();
			foreach( KeyValuePair<ConfigAttribute, MemberInfo> pair in GetConfigMembers() )
			{
				PropertyInfo property = pair.Value as PropertyInfo;
				FieldInfo field = pair.Value as FieldInfo;
				object value = property != null ? property.GetValue( null, null ) : field.GetValue( null );
				if( value == null )
					continue;
				TextBlock group = root.FindChild( pair.Key.GroupPath ) ?? root.AddChild( pair.Key.GroupPath );
				group.SetAttribute( pair.Key.Name,
					System.ComponentModel.TypeDescriptor.GetConverter( value.GetType() ).ConvertToInvariantString( value ) );
			}
			Directory.CreateDirectory( VirtualFileSystem.UserDirectoryPath );
			File.WriteAllText( ConfigFilePath, root.DumpToString() );
		}
	}
}
