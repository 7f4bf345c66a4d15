// Stand-in for the absent GameCommon library: the command interpreter that runs the game's
// "wnd:" script commands (no console window; output goes to stdout).
using System;
using System.Collections.Generic;

namespace GameCommon
{
	public class EngineConsole
	{
		public class Command
		{
			public delegate void Method( string arguments );

			readonly Method handler;

			public Command( Method handler )
			{
				this.handler = handler;
			}

			public Method Handler
			{
				get { return handler; }
			}
		}

		static readonly EngineConsole instance = new EngineConsole();

		readonly Dictionary<string, Command> commands = new Dictionary<string, Command>( StringComparer.OrdinalIgnoreCase );

		public static EngineConsole Instance
		{
			get { return instance; }
		}

		// Registering an existing name rebinds it.
		public void AddCommand( string name, Command.Method handler )
		{
			AddCommand( name, handler, "" );
		}

		public void AddCommand( string name, Command.Method handler, string description )
		{
			commands[ name ] = new Command( handler );
		}

		// Unknown names are ignored.
		public void RemoveCommand( string name )
		{
			commands.Remove( name );
		}

		// "Name rest of line": the first word picks the command (case-insensitive), the rest, trimmed,
		// is passed as one string ("" when absent). Re-entrant. Returns false for an empty line,
		// an unknown command or a handler that threw (both reported with Print).
		public bool ExecuteString( string line )
		{
			if( line == null )
				return false;
			line = line.Trim();
			if( line == "" )
				return false;

			int space = 0;
			while( space < line.Length && !char.IsWhiteSpace( line[ space ] ) )
				space++;
			string name = line.Substring( 0, space );
			string arguments = line.Substring( space ).Trim();

			Command command;
			if( !commands.TryGetValue( name, out command ) )
			{
				Print( "Unknown command \"" + name + "\"" );
				return false;
			}

			try
			{
				command.Handler( arguments );
			}
			catch( Exception ex )
			{
				Print( string.Format( "Command \"{0}\" failed: {1}", line, ex ) );
				return false;
			}
			return true;
		}

		public void Print( string text )
		{
			Console.WriteLine( "Console: " + text );
		}
	}
}
