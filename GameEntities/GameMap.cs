// GameEntities: the map root of every level. It holds the level state (time, hints, progress, camera,
// notes) and is the channel between the level logic and the game window: a FIFO of screen messages, a
// queue of function calls, and the UI callbacks (OnDialogClosed, OnSkip, ...). The level logic itself is
// a table of events in the map file: when a trigger fires, its messages are queued, its calls of the
// window's functions ("Name:param, param"; the result is logged) made and its progress added.
//     GameMap
//     {
//     	name = Level1
//     	progressTotal = 100
//     	events
//     	{
//     		item
//     		{
//     			on = Click:Key_0
//     			progress = 10
//     			messages { item { value = "inv_add:Key.png, 760, 100" } }
//     			calls { item { value = "GetCameraPos" } }
//     		}
//     	}
//     }
// Triggers: "Click:<object>", "Action:<object>", "DialogClosed:<name>", "Skip:<name>",
// "HelpDisabled:<text>", "InvertoryItemClick:<key>". Besides the window's messages, a level's messages
// may change its task notes: "note_add:<key>, <text>", "note_strikeout:<key>", "note_remove:<key>".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Utils;

namespace GameEntities
{
	public class GameMapType : MapType
	{
	}

	public class GameMap : Map
	{
		/// <summary>Hint state: Disable = ready, Lock = cooldown running, ShowMessage = hints disabled by script.</summary>
		public enum _HelpStatus
		{
			Disable,
			Lock,
			ShowMessage,
		}

		/// <summary>Life cycle of a note; NoteList drives Create → Show → ShowAlpha → ShowFull and Hide → HideAlpha → Remove.</summary>
		[Flags]
		public enum NoteStatus
		{
			Create = 1,
			Show = 2,
			ShowAlpha = 4,
			ShowFull = 8,
			Update = 16,
			Hide = 32,
			HideAlpha = 64,
			Remove = 128,
			Blink = 256,
			ShowStar = 512,
		}

		/// <summary>A line of the task list. Layout fields (lines, sizes) are recomputed by NoteList.</summary>
		public class ScreenNote
		{
			[FieldSerialize( "key" )]
			public string key = "";
			[FieldSerialize( "text" )]
			public string text = "";
			[FieldSerialize( "status" )]
			public NoteStatus status = NoteStatus.Create;
			[FieldSerialize( "font" )]
			public string font = DefaultNoteFont;
			[FieldSerialize( "fontHeight" )]
			public float fontHeight;
			[FieldSerialize( "color" )]
			public ColorValue color = new ColorValue( 1, 1, 1, 1 );
			[FieldSerialize( "strikeout" )]
			public bool strikeout;

			public Vec2 Size;
			public Vec2 currentSize;
			public List<string> lines = new List<string>();
			public int linesCount;
			public List<Range> strikeouts = new List<Range>();
		}

		/// <summary>A call from the level logic to the game window, answered through ProcessResult.</summary>
		public class FunctionData
		{
			public delegate void ResultDelegate( object result );

			public string Name = "";
			public List<object> Parameters = new List<object>();
			internal ResultDelegate resultHandler;
			internal int serial;

			public void ProcessResult( object result )
			{
				if( resultHandler != null )
					resultHandler( result );
			}
		}

		/// <summary>A level-logic reaction: when the trigger fires, the messages are queued and the progress added.</summary>
		public class ScriptEvent
		{
			[FieldSerialize( "on" )]
			public string on = "";
			[FieldSerialize( "messages" )]
			public List<string> messages = new List<string>();
			[FieldSerialize( "calls" )]
			public List<string> calls = new List<string>();
			[FieldSerialize( "progress" )]
			public int progress;
			/// <summary>False: the event fires only once (duplicate dialog closes are ignored).</summary>
			[FieldSerialize( "repeat" )]
			public bool repeat;
			[FieldSerialize( "done" )]
			public bool done;
		}

		const string DefaultNoteFont = "Default";
		const float NoteFontHeight = 0.022f;

		// Map data.
		[FieldSerialize( "progressTotal" )]
		int progressTotal = 100;

		[FieldSerialize( "defaultCameraCurveTime" )]
		float defaultCameraCurveTime;

		[FieldSerialize( "events" )]
		List<ScriptEvent> events = new List<ScriptEvent>();

		// Game state (saved with the world).
		[FieldSerialize( "started" )]
		bool started;

		[FieldSerialize( "time" )]
		float time;

		[FieldSerialize( "helpUsed" )]
		int helpUsed;

		[FieldSerialize( "progressCurrent" )]
		int progressCurrent;

		[FieldSerialize( "helpStatus" )]
		_HelpStatus helpStatus = _HelpStatus.Disable;

		[FieldSerialize( "helpNextTime" )]
		float helpNextTime;

		[FieldSerialize( "helpDisableString" )]
		string helpDisableString = "";

		[FieldSerialize( "avatarHelp" )]
		string avatarHelp = "";

		[FieldSerialize( "currentCameraCurveTime" )]
		float currentCameraCurveTime;

		[FieldSerialize( "currentMapCurve" )]
		string currentMapCurveName = "";

		/// <summary>Notes copied by the game window before a save and restored by it after a load.</summary>
		[FieldSerialize( "notes" )]
		public List<ScreenNote> serializeList = new List<ScreenNote>();

		/// <summary>Live notes (ScreenNote) by key, in ordinal key order.</summary>
		public SortedList notesList = new SortedList( StringComparer.Ordinal );

		Queue<string> screenMessages = new Queue<string>();
		List<FunctionData> functions = new List<FunctionData>();
		int functionSerial;
		Vec3 invertoryPos;
		string cursor = "none";

		protected GameMap()
		{
		}

		/// <summary>The loaded map, or null.</summary>
		public static new GameMap Instance
		{
			get { return Map.Instance as GameMap; }
		}

		/// <summary>The `.map` file the level was loaded from (kept in saved worlds).</summary>
		public string SourceMapVirtualFileName
		{
			get { return VirtualFileName; }
		}

		public float Time
		{
			get { return time; }
			set { time = value; }
		}

		public int HelpUsed
		{
			get { return helpUsed; }
			set { helpUsed = value; }
		}

		public int ProgressCurrent
		{
			get { return progressCurrent; }
			set { progressCurrent = value; }
		}

		public int ProgressTotal
		{
			get { return progressTotal; }
		}

		public _HelpStatus HelpStatus
		{
			get { return helpStatus; }
			set { helpStatus = value; }
		}

		public float HelpNextTime
		{
			get { return helpNextTime; }
			set { helpNextTime = value; }
		}

		public string HelpDisableString
		{
			get { return helpDisableString; }
			set { helpDisableString = value ?? ""; }
		}

		/// <summary>Key of the current avatar hint ("" = none).</summary>
		public string AvatarHelp
		{
			get { return avatarHelp; }
		}

		public float CurrentCameraCurveTime
		{
			get { return currentCameraCurveTime; }
			set { currentCameraCurveTime = value; }
		}

		public float DefaultCameraCurveTime
		{
			get { return defaultCameraCurveTime; }
		}

		/// <summary>The camera curve chosen by "setCamera:"; null = the first camera curve of the map.</summary>
		public MapCameraCurve CurrentMapCurve
		{
			get
			{
				if( string.IsNullOrEmpty( currentMapCurveName ) )
					return null;
				return Engine.EntitySystem.Entities.Instance.GetByName( currentMapCurveName ) as MapCameraCurve;
			}
			set { currentMapCurveName = value != null ? value.Name : ""; }
		}

		/// <summary>World point in front of the HUD inventory slot; collected objects fly there.</summary>
		public Vec3 InvertoryPos
		{
			get { return invertoryPos; }
			set { invertoryPos = value; }
		}

		/// <summary>The dragged inventory item (its icon file name), or "none".</summary>
		public string Cursor
		{
			get { return cursor; }
			set { cursor = value ?? "none"; }
		}

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );

			// A fresh level (not a saved world) starts at the default camera point.
			if( !started )
			{
				started = true;
				currentCameraCurveTime = defaultCameraCurveTime;
			}
		}

		protected override void OnSave( TextBlock block )
		{
			base.OnSave( block );
			// The window refills the list before every save, so it is emptied once written.
			serializeList.Clear();
		}

		protected override void OnDestroy()
		{
			// Handlers of windows that belonged to this map must not react to the next map's toggles.
			ToggleSceneManager.ClearToggleHandlers();
			base.OnDestroy();
		}

		///////////////////////////////////////////
		// Screen messages

		/// <summary>Queues a message for the game window; the note messages ("note_add:key, text",
		/// "note_strikeout:key", "note_remove:key") change the task list here at once.</summary>
		public void AddScreenMessage( string message )
		{
			if( message.StartsWith( "note_" ) )
				Log.Info( "GameMap: " + message );
			if( message.StartsWith( "note_add:" ) )
			{
				string[] parts = message.Substring( 9 ).Split( new char[] { ',' }, 2 );
				AddNote( parts[ 0 ].Trim(), parts.Length > 1 ? parts[ 1 ].Trim() : "", NoteFontHeight, new ColorValue( 0, 0, 0 ) );
			}
			else if( message.StartsWith( "note_strikeout:" ) )
				StrikeoutNote( message.Substring( 15 ).Trim() );
			else if( message.StartsWith( "note_remove:" ) )
				RemoveNote( message.Substring( 12 ).Trim() );
			else
				screenMessages.Enqueue( message );
		}

		public int ScreenMessagesCount()
		{
			return screenMessages.Count;
		}

		/// <summary>The oldest message, or null when there is none.</summary>
		public string PopScreenMessage()
		{
			if( screenMessages.Count == 0 )
				return null;
			return screenMessages.Dequeue();
		}

		/// <summary>Opens a HUD or puzzle window (through the "wnd:" message).</summary>
		public void ShowWindow( string name )
		{
			AddScreenMessage( "wnd:" + name );
		}

		///////////////////////////////////////////
		// Callbacks from the game window

		public void OnDialogClosed( string name )
		{
			Log.Info( "OnDialogClosed: " + name );
			RaiseEvent( "DialogClosed:" + name );
		}

		public void OnSkip( string skipName )
		{
			Log.Info( "OnSkip: " + skipName );
			RaiseEvent( "Skip:" + skipName );
		}

		/// <summary>Help was pressed while hints are disabled: the level answers, or the text is shown in the avatar dialog.</summary>
		public void OnHelpDisabled( string text )
		{
			Log.Info( "OnHelpDisabled: " + text );
			if( !RaiseEvent( "HelpDisabled:" + text ) && !string.IsNullOrEmpty( text ) )
			{
				ShowWindow( "DialogBig" );
				AddScreenMessage( "Name:HelpDisabled" );
				AddScreenMessage( "Message:" + text );
			}
		}

		public void OnInvertoryItemClick( string key )
		{
			Log.Info( "OnInvertoryItemClick: " + key );
			RaiseEvent( "InvertoryItemClick:" + key.Trim() );
		}

		/// <summary>Runs the level's reactions to a trigger; false when none was pending.</summary>
		internal bool RaiseEvent( string trigger )
		{
			bool found = false;
			foreach( ScriptEvent e in events )
			{
				if( !CanRaise( e, trigger ) )
					continue;
				found = true;
				e.done = true;
				foreach( string message in e.messages )
					AddScreenMessage( message );
				foreach( string call in e.calls )
					CallFunction( call );
				if( e.progress != 0 )
					AddProgress( e.progress );
			}
			return found;
		}

		static bool CanRaise( ScriptEvent e, string trigger )
		{
			return e.on == trigger && ( !e.done || e.repeat );
		}

		/// <summary>True while an event of the trigger can still fire.</summary>
		internal bool CanRaise( string trigger )
		{
			return events.Exists( e => CanRaise( e, trigger ) );
		}

		/// <summary>Raises the progress (up to ProgressTotal) and updates the HUD bar.</summary>
		internal void AddProgress( int amount )
		{
			progressCurrent += amount;
			if( progressCurrent > progressTotal )
				progressCurrent = progressTotal;
			AddScreenMessage( "Progress:" + progressCurrent );
		}

		///////////////////////////////////////////
		// Function calls to the game window

		/// <summary>Queues a call of a game-window function (e.g. "GetCameraPos"); the result goes to the handler.</summary>
		public void CallFunction( string name, FunctionData.ResultDelegate resultHandler, params object[] parameters )
		{
			FunctionData function = new FunctionData();
			function.Name = name;
			function.Parameters.AddRange( parameters );
			function.resultHandler = resultHandler;
			function.serial = ++functionSerial;
			functions.Add( function );
		}

		/// <summary>Queues a level's call "Name:param, param" (numbers as floats, the rest as text) and logs its result.</summary>
		void CallFunction( string call )
		{
			string[] parts = call.Split( new char[] { ':' }, 2 );
			List<object> parameters = new List<object>();
			if( parts.Length > 1 )
			{
				foreach( string text in parts[ 1 ].Split( ',' ) )
				{
					float number;
					if( float.TryParse( text, NumberStyles.Float, CultureInfo.InvariantCulture, out number ) )
						parameters.Add( number );
					else
						parameters.Add( text.Trim() );
				}
			}
			string name = parts[ 0 ].Trim();
			CallFunction( name, delegate( object result ) { Log.Info( "GameMap: " + name + " = " + result ); }, parameters.ToArray() );
		}

		/// <summary>Starts a pass: calls queued from now on wait for the next pass.</summary>
		public int StartProcessFunctions()
		{
			return functionSerial;
		}

		/// <summary>Takes the next call queued before the pass started; false when there is none.</summary>
		public bool GetFunction( int index, out FunctionData function )
		{
			if( functions.Count != 0 && functions[ 0 ].serial <= index )
			{
				function = functions[ 0 ];
				functions.RemoveAt( 0 );
				return true;
			}
			function = null;
			return false;
		}

		///////////////////////////////////////////
		// Notes

		static bool IsLeaving( ScreenNote note )
		{
			return note.status == NoteStatus.Hide || note.status == NoteStatus.HideAlpha || note.status == NoteStatus.Remove;
		}

		/// <summary>A new key fades a note in; an existing one is updated in place.</summary>
		public void AddNote( string key, string text, float fontHeight, ColorValue color )
		{
			ScreenNote note = notesList[ key ] as ScreenNote;
			if( note != null && !IsLeaving( note ) )
			{
				note.text = text;
				note.fontHeight = fontHeight;
				note.color = color;
				if( note.status != NoteStatus.Create )
					note.status = NoteStatus.Update;
				else
					note.color.Alpha = 0;
				return;
			}

			note = new ScreenNote();
			note.key = key;
			note.text = text;
			note.fontHeight = fontHeight;
			note.color = color;
			note.color.Alpha = 0;
			note.status = NoteStatus.Create;
			notesList[ key ] = note;
		}

		public void StrikeoutNote( string key )
		{
			ScreenNote note = notesList[ key ] as ScreenNote;
			if( note != null )
				note.strikeout = true;
		}

		/// <summary>Strikes out every note whose key starts with the prefix.</summary>
		public void StrikeoutNotes( string keyPrefix )
		{
			foreach( ScreenNote note in notesList.Values )
			{
				if( note.key.StartsWith( keyPrefix, StringComparison.Ordinal ) )
					note.strikeout = true;
			}
		}

		/// <summary>Fades the note out; NoteList deletes it at the end.</summary>
		public void RemoveNote( string key )
		{
			ScreenNote note = notesList[ key ] as ScreenNote;
			if( note != null && !IsLeaving( note ) )
				note.status = NoteStatus.Hide;
		}

		public void RemoveNotes( string keyPrefix )
		{
			foreach( ScreenNote note in notesList.Values )
			{
				if( note.key.StartsWith( keyPrefix, StringComparison.Ordinal ) && !IsLeaving( note ) )
					note.status = NoteStatus.Hide;
			}
		}

		/// <summary>Puts back a note read from a saved world; it is measured and faded in again.</summary>
		public void RestoreNote( ScreenNote note )
		{
			if( note == null || string.IsNullOrEmpty( note.key ) || IsLeaving( note ) )
				return;
			if( note.lines == null )
				note.lines = new List<string>();
			if( note.strikeouts == null )
				note.strikeouts = new List<Range>();
			note.color.Alpha = 0;
			note.status = NoteStatus.Create;
			notesList[ note.key ] = note;
		}

		/// <summary>Makes every shown note re-measure itself (after a resize).</summary>
		public void ResetNotes()
		{
			foreach( ScreenNote note in notesList.Values )
			{
				if( note.status == NoteStatus.Show || note.status == NoteStatus.ShowAlpha || note.status == NoteStatus.ShowFull )
					note.status = NoteStatus.Update;
			}
		}
	}
}
