// Stand-in for the absent engine's entity types (Engine.EntitySystem): an EntityType names an entity
// class and holds the type's data. Types come from `.type` files under the data directory, or, for a name
// with no file, from the entity class of that name (type class `XType` for entity class `X`, else the
// nearest base class's type class). Type file example (block name = type name):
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

		internal bool Save( TextBlock block )
		{
			return OnSave( block );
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
		Dictionary<string, string> typeFiles;
		string typeFilesDirectory;

		public static EntityTypes Instance
		{
			get { return instance; }
		}

		/// <summary>The type of that name (loaded on first use), or null (logged).</summary>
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

			string realPath;
			if( GetTypeFiles().TryGetValue( name, out realPath ) )
				type = LoadTypeFromRealFile( realPath );
			else
			{
				Type entityClass = FindEntityClass( name );
				if( entityClass != null )
					type = CreateType( name, entityClass );
			}
			return type;
		}

		/// <summary>Loads (or reloads) the type described by a `.type` file (virtual path).</summary>
		public EntityType LoadTypeFromFile( string virtualPath )
		{
			string realPath = VirtualFileSystem.GetRealPathByVirtual( virtualPath );
			if( realPath == null )
			{
				Log.Error( string.Format( "EntityTypes: file \"{0}\" not found", virtualPath ) );
				return null;
			}
			return LoadTypeFromRealFile( realPath );
		}

		/// <summary>Writes a type as a `.type` file (real path).</summary>
		public bool SaveTypeToFile( EntityType type, string realPath )
		{
			TextBlock root = new TextBlock();
			TextBlock block = root.AddChild( type.Name );
			block.SetAttribute( "class", type.ClassInfo.Name );
			if( !type.Save( block ) )
				return false;
			File.WriteAllText( realPath, root.DumpToString() );
			return true;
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

		// Type name -> real path of every `.type` file under the data directory (file name without extension,
		// or the name of the file's first block).
		Dictionary<string, string> GetTypeFiles()
		{
			string directory = VirtualFileSystem.ResourceDirectoryPath;
			if( typeFiles != null && typeFilesDirectory == directory )
				return typeFiles;
			typeFiles = new Dictionary<string, string>( StringComparer.OrdinalIgnoreCase );
			typeFilesDirectory = directory;
			if( Directory.Exists( directory ) )
			{
				foreach( string path in Directory.GetFiles( directory, "*.type", SearchOption.AllDirectories ) )
				{
					TextBlock root = TextBlockUtils.LoadFromRealFile( path );
					if( root != null && root.Children.Count != 0 )
						typeFiles[ root.Children[ 0 ].Name ] = path;
				}
			}
			return typeFiles;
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

		// A class of that short (or full) name deriving from the base, in the loaded assemblies and in the
		// assemblies referenced by the entry assembly.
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
			List<Assembly> assemblies = new List<Assembly>( AppDomain.CurrentDomain.GetAssemblies() );
			Assembly entry = Assembly.GetEntryAssembly();
			if( entry != null )
			{
				foreach( AssemblyName reference in entry.GetReferencedAssemblies() )
				{
					if( assemblies.Exists( delegate( Assembly a ) { return a.GetName().Name == reference.Name; } ) )
						continue;
					try
					{
						assemblies.Add( Assembly.Load( reference ) );
					}
					catch( Exception )
					{
					}
				}
			}
			return assemblies;
		}
	}
}
