// Stand-in for the absent engine's map (Engine.MapSystem): the map entity (below the World, above all map
// objects), its object queries, and MapSystemWorld, which loads a map from a `.map` file and saves/loads a
// whole world. Both files are TextBlocks of entity blocks: block name = entity type name, attributes =
// the entity's [FieldSerialize] fields, child blocks = child entities (block names that are entity
// types) or the entity's own data. A tiny map:
//     GameMap
//     {
//     	name = Level1
//     	fov = 60
//     	HOCollected
//     	{
//     		name = Oblako_0
//     		position = 10 0 2
//     		scale = 2 2 1
//     	}
//     }
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.Utils;

namespace Engine.MapSystem
{
	public class MapType : EntityType
	{
	}

	public class Map : Entity
	{
		public delegate void ObjectToNodesDelegate( MapObject obj );
		public delegate bool GetObjectsByRayDelegate( MapObject obj, float scale );
		public delegate void GetObjectsDelegate( MapObject obj );

		static Map instance;

		[FieldSerialize( "fov" )]
		Degree fov = new Degree( 60 );

		[FieldSerialize( "virtualFileName" )]
		string virtualFileName = "";

		protected Map()
		{
			instance = this;
		}

		public static Map Instance
		{
			get { return instance; }
		}

		public Degree Fov
		{
			get { return fov; }
			set { fov = value; }
		}

		/// <summary>The `.map` file the map was loaded from (kept in saved worlds).</summary>
		public string VirtualFileName
		{
			get { return virtualFileName; }
			internal set { virtualFileName = value; }
		}

		/// <summary>Raised when a map object is destroyed.</summary>
		public event ObjectToNodesDelegate RemoveObjectFromNodesEvent;

		internal void OnRemoveObjectFromNodes( MapObject obj )
		{
			if( RemoveObjectFromNodesEvent != null )
				RemoveObjectFromNodesEvent( obj );
		}

		// Every created map object below the map, parents first.
		List<MapObject> GetPickableObjects()
		{
			List<MapObject> result = new List<MapObject>();
			List<Entity> pending = new List<Entity>( Children );
			while( pending.Count != 0 )
			{
				Entity entity = pending[ 0 ];
				pending.RemoveAt( 0 );
				MapObject obj = entity as MapObject;
				if( obj != null && obj.IsPostCreated && obj.IsPickable )
					result.Add( obj );
				pending.AddRange( entity.Children );
			}
			return result;
		}

		/// <summary>Objects whose bound the ray hits, nearest first; the callback returns false to stop.</summary>
		public void GetObjects( Ray ray, GetObjectsByRayDelegate callback )
		{
			List<KeyValuePair<float, MapObject>> hits = new List<KeyValuePair<float, MapObject>>();
			foreach( MapObject obj in GetPickableObjects() )
			{
				float scale;
				if( SceneManager.RayIntersectsBounds( ray, obj.MapBounds, out scale ) )
					hits.Add( new KeyValuePair<float, MapObject>( scale, obj ) );
			}
			foreach( KeyValuePair<float, MapObject> hit in hits.OrderBy( h => h.Key ).ToList() )
			{
				if( !callback( hit.Value, hit.Key ) )
					break;
			}
		}

		/// <summary>Objects whose bound overlaps the given bounds.</summary>
		public void GetObjects( Bounds bounds, GetObjectsDelegate callback )
		{
			foreach( MapObject obj in GetPickableObjects() )
			{
				Bounds b = obj.MapBounds;
				if( b.Minimum.X <= bounds.Maximum.X && b.Maximum.X >= bounds.Minimum.X &&
					b.Minimum.Y <= bounds.Maximum.Y && b.Maximum.Y >= bounds.Minimum.Y &&
					b.Minimum.Z <= bounds.Maximum.Z && b.Maximum.Z >= bounds.Minimum.Z )
					callback( obj );
			}
		}

		internal override void OnDestroyInternal()
		{
			if( instance == this )
				instance = null;
		}
	}

	public class WaterPlaneType : MapGeneralObjectType
	{
	}

	public class WaterPlane : MapGeneralObject
	{
		[FieldSerialize( "visible" )]
		bool visible = true;

		public bool Visible
		{
			get { return visible; }
			set { visible = value; }
		}

		public void SetVisibility( bool visible )
		{
			this.visible = visible;
		}
	}

	public static class MapSystemWorld
	{
		/// <summary>Destroys the current map (the world stays); raises nothing when there is none.</summary>
		public static void MapDestroy()
		{
			if( Map.Instance != null )
				Map.Instance.Destroy();
		}

		/// <summary>Loads a `.map` file (virtual path) as the map of a new, empty world (the old world and map are destroyed).</summary>
		public static bool MapLoad( string virtualFileName )
		{
			MapDestroy();
			TextBlock root = TextBlockUtils.LoadFromVirtualFile( virtualFileName );
			if( root == null || root.Children.Count == 0 )
			{
				Log.Error( string.Format( "MapSystemWorld: cannot load map \"{0}\"", virtualFileName ) );
				return false;
			}
			EntitySystemWorld.Instance.WorldCreate();
			Entity entity = LoadEntity( root.Children[ 0 ], World.Instance );
			Map map = entity as Map;
			if( map == null )
			{
				if( entity != null )
					entity.Destroy();
				Log.Error( string.Format( "MapSystemWorld: \"{0}\" is not a map", virtualFileName ) );
				return false;
			}
			map.VirtualFileName = virtualFileName;
			PostCreateTree( map );
			EntitySystemWorld.Instance.ResetExecutedTime();
			return true;
		}

		/// <summary>Writes the world with all its entities (and its custom serialization values) to a file.</summary>
		public static bool WorldSave( string realFileName )
		{
			if( World.Instance == null )
				return false;
			TextBlock root = new TextBlock();
			SaveEntity( World.Instance, root );
			string directory = Path.GetDirectoryName( realFileName );
			if( !string.IsNullOrEmpty( directory ) )
				Directory.CreateDirectory( directory );
			File.WriteAllText( realFileName, root.DumpToString() );
			return true;
		}

		/// <summary>Replaces the world (and map) with the one saved in a file.</summary>
		public static bool WorldLoad( string realFileName )
		{
			TextBlock root = TextBlockUtils.LoadFromRealFile( realFileName );
			if( root == null || root.Children.Count == 0 )
			{
				Log.Error( string.Format( "MapSystemWorld: cannot load world \"{0}\"", realFileName ) );
				return false;
			}
			MapDestroy();
			EntitySystemWorld.Instance.WorldDestroy();
			Entity world = LoadEntity( root.Children[ 0 ], null );
			if( !( world is World ) )
			{
				if( world != null )
					world.Destroy();
				Log.Error( string.Format( "MapSystemWorld: \"{0}\" is not a world", realFileName ) );
				return false;
			}
			PostCreateTree( world );
			EntitySystemWorld.Instance.ResetExecutedTime();
			return true;
		}

		static void SaveEntity( Entity entity, TextBlock parentBlock )
		{
			TextBlock block = parentBlock.AddChild( entity.Type.Name );
			entity.Save( block );
			foreach( Entity child in entity.Children )
			{
				if( !child.IsSetForDeletion )
					SaveEntity( child, block );
			}
		}

		// Creates the entity of the block (and its child entities), not yet post-created.
		static Entity LoadEntity( TextBlock block, Entity parent )
		{
			EntityType type = EntityTypes.Instance.GetByName( block.Name );
			if( type == null )
				return null;
			Entity entity = Entities.Instance.Create( type, parent );
			if( entity == null )
				return null;
			if( !entity.Load( block ) )
				Log.Warning( string.Format( "MapSystemWorld: entity \"{0}\" loaded with errors", entity.Name ) );
			foreach( TextBlock child in block.Children )
			{
				if( EntityTypes.Instance.Find( child.Name ) != null && !FieldSerialization.HasFieldBlock( entity, child.Name ) )
					LoadEntity( child, entity );
			}
			return entity;
		}

		static void PostCreateTree( Entity entity )
		{
			entity.DoPostCreate( true );
			foreach( Entity child in entity.Children )
				PostCreateTree( child );
		}
	}
}
