// Stand-in for the absent engine's entity types (Engine.EntitySystem): an EntityType names an entity
// class and holds the type's data. The engine's start loads the `.type` files of every data folder (Data and
// those of GAME_EXTRA_DATA_DIR); a name with no file gets the entity class of that name (type class `XType`
// for entity class `X`, else the nearest base class's type class). Entity classes are looked up in the
// assemblies beside the program. Type file example (block name = type name):
//     HOHelp
//     {
//     	class = HOHelp
//     	someField = 1
//     }
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Engine.FileSystem;
using Engine.Utils;

namespace Engine.EntitySystem
{
	public class EntityType
	{
		string name = "";
		Type classInfo;

		public string Name
		{
			get { return name; }
		}

		/// <summary>The entity class created for this type.</summary>
		public Type ClassInfo
		{
			get { return classInfo; }
		}

		public bool UniqueEntityInstance { get; set; }
		public bool AllowEmptyName { get; set; }

		internal void Init( string name, Type classInfo )
		{
			this.name = name;
			this.classInfo = classInfo;
		}

		internal bool Load( TextBlock block )
		{
			if( !OnLoad( block ) )
				return false;
			OnLoaded();
			return true;
		}

		/// <summary>Reads the [FieldSerialize] fields.</summary>
		protected virtual bool OnLoad( TextBlock block )
		{
			return FieldSerialization.Load( this, block );
		}

		/// <summary>Writes the [FieldSerialize] fields.</summary>
		protected virtual bool OnSave( TextBlock block )
		{
			FieldSerialization.Save( this, block );
			return true;
		}

		protected virtual void OnLoaded()
		{
		}

		public override string ToString()
		{
			return name;
		}
	}

	public class EntityTypes
	{
		static EntityTypes instance = new EntityTypes();
		Dictionary<string, EntityType> types = new Dictionary<string, EntityType>( StringComparer.OrdinalIgnoreCase );
		static bool assembliesBesideLoaded;

		public static EntityTypes Instance
		{
			get { return instance; }
		}

		/// <summary>The type of that name, or null (logged).</summary>
		public EntityType GetByName( string name )
		{
			EntityType type = Find( name );
			if( type == null )
				Log.Error( string.Format( "EntityTypes: type \"{0}\" not found", name ) );
			return type;
		}

		// GetByName without the error message.
		internal EntityType Find( string name )
		{
			if( string.IsNullOrEmpty( name ) )
				return null;
			EntityType type;
			if( types.TryGetValue( name, out type ) )
				return type;
			Type entityClass = FindEntityClass( name );
			return entityClass != null ? CreateType( name, entityClass ) : null;
		}

		/// <summary>Loads (or reloads) the type of every `.type` file of the data folders and logs each.</summary>
		internal void LoadTypeFiles()
		{
			List<string> directories = new List<string>( VirtualFileSystem.ExtraDirectoryPaths );
			directories.Insert( 0, VirtualFileSystem.ResourceDirectoryPath );
			foreach( string directory in directories )
			{
				if( !Directory.Exists( directory ) )
					continue;
				foreach( string path in Directory.GetFiles( directory, "*.type", SearchOption.AllDirectories ) )
				{
					EntityType type = LoadTypeFromRealFile( path );
					if( type != null )
						Log.Info( string.Format( "EntityTypes: type \"{0}\" loaded ({1})", type.Name, type.ClassInfo.Name ) );
				}
			}
		}

		EntityType LoadTypeFromRealFile( string realPath )
		{
			TextBlock root = TextBlockUtils.LoadFromRealFile( realPath );
			if( root == null || root.Children.Count == 0 )
			{
				Log.Error( string.Format( "EntityTypes: cannot read \"{0}\"", realPath ) );
				return null;
			}
			TextBlock block = root.Children[ 0 ];
			string className = block.GetAttribute( "class", block.Name );
			Type entityClass = FindEntityClass( className );
			if( entityClass == null )
			{
				Log.Error( string.Format( "EntityTypes: \"{0}\": class \"{1}\" not found", realPath, className ) );
				return null;
			}
			Type typeClass = FindTypeClass( entityClass );
			AllowToCreateTypeBasedOnThisClassAttribute allow = (AllowToCreateTypeBasedOnThisClassAttribute)
				System.Attribute.GetCustomAttribute( typeClass, typeof( AllowToCreateTypeBasedOnThisClassAttribute ), false );
			if( allow != null && !allow.Allow )
			{
				Log.Error( string.Format( "EntityTypes: \"{0}\": no type may be based on {1}", realPath, typeClass.Name ) );
				return null;
			}
			EntityType type = (EntityType)Activator.CreateInstance( typeClass, true );
			type.Init( block.Name, entityClass );
			types[ block.Name ] = type;
			if( !type.Load( block ) )
				Log.Warning( string.Format( "EntityTypes: \"{0}\" loaded with errors", realPath ) );
			return type;
		}

		EntityType CreateType( string name, Type entityClass )
		{
			EntityType type = (EntityType)Activator.CreateInstance( FindTypeClass( entityClass ), true );
			type.Init( name, entityClass );
			types[ name ] = type;
			return type;
		}

		// The type class of an entity class: `XType` for `X`, else that of the nearest base class.
		static Type FindTypeClass( Type entityClass )
		{
			for( Type t = entityClass; t != null; t = t.BaseType )
			{
				Type typeClass = t.Assembly.GetType( t.FullName + "Type" ) ?? FindClass( t.Name + "Type", typeof( EntityType ) );
				if( typeClass != null )
					return typeClass;
			}
			return typeof( EntityType );
		}

		internal static Type FindEntityClass( string name )
		{
			return FindClass( name, typeof( Entity ) );
		}

		// A class of that short (or full) name deriving from the base, in the loaded assemblies and in those
		// beside the program.
		static Type FindClass( string name, Type baseClass )
		{
			foreach( Assembly assembly in GetAssemblies() )
			{
				Type[] classes;
				try
				{
					classes = assembly.GetTypes();
				}
				catch( ReflectionTypeLoadException e )
				{
					classes = e.Types;
				}
				foreach( Type t in classes )
				{
					if( t != null && ( t.Name == name || t.FullName == name ) && baseClass.IsAssignableFrom( t ) && !t.IsAbstract )
						return t;
				}
			}
			return null;
		}

		static List<Assembly> GetAssemblies()
		{
			if( !assembliesBesideLoaded )
			{
				assembliesBesideLoaded = true;
				foreach( string path in Directory.GetFiles( AppDomain.CurrentDomain.BaseDirectory, "*.dll" ) )
				{
					try
					{
						Assembly.Load( AssemblyName.GetAssemblyName( path ) );
					}
					catch( Exception )
					{
					}
				}
			}
			return new List<Assembly>( AppDomain.CurrentDomain.GetAssemblies() );
		}
	}
}
