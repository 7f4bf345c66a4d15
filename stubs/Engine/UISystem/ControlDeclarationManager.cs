// Stand-in for the absent engine's Engine.UISystem (headless): creates control trees from .gui layout files.
// A layout is a TextBlock file whose first block is the root control. Block name = control type short name,
// looked up in Engine.UISystem first, then in the loaded assemblies (also ones loaded later) and in the
// assemblies the entry assembly references (loaded on demand). Attributes set the control's properties by
// case-insensitive name: public settable ones and any marked [Serialize]. Values: string, bool, int, float,
// enums, MathEx types through their Parse (space-separated numbers), ScaleValue as "<ScaleType> x y" (or
// "x y" = Scale), Texture by virtual path, Font as "name height". Child blocks are child controls, in order.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Engine.MathEx;
using Engine.Renderer;
using Engine.Utils;

namespace Engine.UISystem
{
	public class ControlDeclarationManager
	{
		static ControlDeclarationManager instance = new ControlDeclarationManager();

		Dictionary<string, Type> types = new Dictionary<string, Type>();

		public static ControlDeclarationManager Instance
		{
			get { return instance; }
		}

		/// <summary>A fresh control tree from the layout file, or null when the file is missing or empty.</summary>
		public Control CreateControl( string virtualPath )
		{
			TextBlock root = TextBlockUtils.LoadFromVirtualFile( virtualPath );
			if( root == null || root.Children.Count == 0 )
			{
				Log.Warning( string.Format( "ControlDeclarationManager: cannot load \"{0}\".", virtualPath ) );
				return null;
			}
			return CreateFromBlock( root.Children[ 0 ], virtualPath );
		}

		Control CreateFromBlock( TextBlock block, string virtualPath )
		{
			Type type = FindControlType( block.Name );
			if( type == null )
			{
				Log.Warning( string.Format( "ControlDeclarationManager: unknown control type \"{0}\" in \"{1}\"; a Control is used.",
					block.Name, virtualPath ) );
				type = typeof( Control );
			}
			Control control = (Control)Activator.CreateInstance( type );

			foreach( TextBlock.Attribute attribute in block.Attributes )
				SetProperty( control, attribute.Name, attribute.Value, virtualPath );

			foreach( TextBlock childBlock in block.Children )
				control.Controls.Add( CreateFromBlock( childBlock, virtualPath ) );
			return control;
		}

		//types

		Type FindControlType( string name )
		{
			Type type;
			if( types.TryGetValue( name, out type ) )
				return type;

			type = typeof( Control ).Assembly.GetType( "Engine.UISystem." + name );
			if( type == null || !typeof( Control ).IsAssignableFrom( type ) )
				type = FindInAssemblies( name );
			if( type != null )
				types[ name ] = type;
			return type;
		}

		static Type FindInAssemblies( string name )
		{
			List<Assembly> assemblies = new List<Assembly>( AppDomain.CurrentDomain.GetAssemblies() );
			// The application's assembly references the game's control library (a test host is no entry assembly).
			Assembly entry = EngineApp.Instance != null ? EngineApp.Instance.GetType().Assembly : Assembly.GetEntryAssembly();
			if( entry != null )
			{
				foreach( AssemblyName reference in entry.GetReferencedAssemblies() )
				{
					try
					{
						Assembly assembly = Assembly.Load( reference );
						if( !assemblies.Contains( assembly ) )
							assemblies.Add( assembly );
					}
					catch( Exception )
					{
					}
				}
			}

			foreach( Assembly assembly in assemblies )
			{
				foreach( Type type in GetTypes( assembly ) )
				{
					if( type != null && type.Name == name && typeof( Control ).IsAssignableFrom( type ) && !type.IsAbstract )
						return type;
				}
			}
			return null;
		}

		static Type[] GetTypes( Assembly assembly )
		{
			try
			{
				return assembly.GetTypes();
			}
			catch( ReflectionTypeLoadException e )
			{
				return e.Types;
			}
			catch( Exception )
			{
				return new Type[ 0 ];
			}
		}

		//properties

		static PropertyInfo FindProperty( Type type, string name )
		{
			BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			for( Type t = type; t != null; t = t.BaseType )
			{
				foreach( PropertyInfo property in t.GetProperties( flags | BindingFlags.DeclaredOnly ) )
				{
					if( !string.Equals( property.Name, name, StringComparison.OrdinalIgnoreCase ) )
						continue;
					MethodInfo setter = property.GetSetMethod( true );
					if( setter == null || property.GetIndexParameters().Length != 0 )
						continue;
					if( setter.IsPublic || property.IsDefined( typeof( SerializeAttribute ), true ) )
						return property;
				}
			}
			return null;
		}

		static void SetProperty( Control control, string name, string text, string virtualPath )
		{
			PropertyInfo property = FindProperty( control.GetType(), name );
			if( property == null )
			{
				Log.Warning( string.Format( "ControlDeclarationManager: {0} has no property \"{1}\" (in \"{2}\").",
					control.GetType().Name, name, virtualPath ) );
				return;
			}
			try
			{
				property.SetValue( control, ConvertValue( property.PropertyType, text ), null );
			}
			catch( Exception e )
			{
				if( e is TargetInvocationException && e.InnerException != null )
					e = e.InnerException;
				Log.Warning( string.Format( "ControlDeclarationManager: cannot set {0}.{1} = \"{2}\" (in \"{3}\"): {4}",
					control.GetType().Name, property.Name, text, virtualPath, e.Message ) );
			}
		}

		static object ConvertValue( Type type, string text )
		{
			text = text.Trim();
			if( type == typeof( string ) )
				return text;
			if( type == typeof( bool ) )
				return bool.Parse( text );
			if( type == typeof( int ) )
				return int.Parse( text, CultureInfo.InvariantCulture );
			if( type == typeof( float ) )
				return float.Parse( text, CultureInfo.InvariantCulture );
			if( type == typeof( double ) )
				return double.Parse( text, CultureInfo.InvariantCulture );
			if( type.IsEnum )
				return Enum.Parse( type, text, true );
			if( type == typeof( Control.ScaleValue ) )
				return ParseScaleValue( text );
			if( type == typeof( Texture ) )
			{
				if( text.Length == 0 )
					return null;
				Texture texture = TextureManager.Instance.Load( text, Texture.Type.Type2D );
				if( texture == null )
					throw new Exception( "texture not found" );
				return texture;
			}
			if( type == typeof( Font ) )
			{
				int space = text.LastIndexOf( ' ' );
				if( space == -1 )
					throw new FormatException( "expected \"name height\"" );
				return FontManager.Instance.LoadFont( text.Substring( 0, space ).Trim(),
					float.Parse( text.Substring( space + 1 ), CultureInfo.InvariantCulture ) );
			}

			MethodInfo parse = type.GetMethod( "Parse", BindingFlags.Public | BindingFlags.Static, null,
				new Type[] { typeof( string ) }, null );
			if( parse != null && parse.ReturnType == type )
				return parse.Invoke( null, new object[] { text } );
			return TypeDescriptor.GetConverter( type ).ConvertFromInvariantString( text );
		}

		static Control.ScaleValue ParseScaleValue( string text )
		{
			string[] words = text.Split( new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries );
			Control.ScaleType scaleType = Control.ScaleType.Scale;
			int first = 0;
			if( words.Length == 3 )
			{
				scaleType = (Control.ScaleType)Enum.Parse( typeof( Control.ScaleType ), words[ 0 ], true );
				first = 1;
			}
			else if( words.Length != 2 )
				throw new FormatException( "expected \"<ScaleType> x y\"" );
			return new Control.ScaleValue( scaleType, new Vec2(
				float.Parse( words[ first ], CultureInfo.InvariantCulture ),
				float.Parse( words[ first + 1 ], CultureInfo.InvariantCulture ) ) );
		}
	}
}
