// Stand-in for the absent engine's map objects (Engine.MapSystem): placed objects with position,
// rotation and scale, a box bound (a unit cube scaled, rotated and moved), a scene node for picking, and
// attached objects (meshes, particles) declared in the object's block in the map:
//     attachedMesh { alias = Shadow  position = 0 0 -1  scale = 2 2 0.1  meshName = Shadow.mesh }
//     attachedParticle { alias = Rain  particleName = Rain.particle }
using System;
using System.Collections.Generic;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.Utils;

namespace Engine.MapSystem
{
	public class MapGeneralObjectType : EntityType
	{
	}

	public class MapGeneralObject : Entity
	{
	}

	public class MapObjectType : MapGeneralObjectType
	{
	}

	public class MapObject : MapGeneralObject
	{
		[FieldSerialize( "position" )]
		Vec3 position;

		[FieldSerialize( "rotation" )]
		Quat rotation = Quat.Identity;

		[FieldSerialize( "scale" )]
		Vec3 scale = new Vec3( 1, 1, 1 );

		[FieldSerialize( "visible" )]
		bool visible = true;

		List<MapObjectAttachedObject> attachedObjects = new List<MapObjectAttachedObject>();
		SceneNode sceneNode;

		protected MapObject()
		{
			sceneNode = new SceneNode( this, delegate() { return MapBounds; } );
		}

		public Vec3 Position
		{
			get { return position; }
			set { position = value; }
		}

		public Quat Rotation
		{
			get { return rotation; }
			set { rotation = value; }
		}

		public Vec3 Scale
		{
			get { return scale; }
			set { scale = value; }
		}

		public bool Visible
		{
			get { return visible; }
			set
			{
				visible = value;
				sceneNode.Visible = value;
			}
		}

		/// <summary>The node that scene queries return for this object (UserData = this object).</summary>
		public SceneNode SceneNode
		{
			get { return sceneNode; }
		}

		/// <summary>Axis-aligned bound of the object's box: a unit cube scaled, rotated and moved.</summary>
		public Bounds MapBounds
		{
			get { return BoxToBounds( new Box( position, scale * 0.5f, rotation.ToMat3() ) ); }
		}

		public IList<MapObjectAttachedObject> AttachedObjects
		{
			get { return attachedObjects.AsReadOnly(); }
		}

		public MapObjectAttachedObject GetAttachedObjectByAlias( string alias )
		{
			return attachedObjects.Find( delegate( MapObjectAttachedObject a ) { return a.Alias == alias; } );
		}

		public MapObjectAttachedMesh GetAttachedMeshByAlias( string alias )
		{
			return attachedObjects.Find( delegate( MapObjectAttachedObject a ) { return a.Alias == alias && a is MapObjectAttachedMesh; } ) as MapObjectAttachedMesh;
		}

		// False for objects that scene queries and Map.GetObjects skip (curves and their points).
		internal virtual bool IsPickable
		{
			get { return true; }
		}

		internal static Bounds BoxToBounds( Box box )
		{
			Vec3[] points = null;
			box.ToPoints( ref points );
			Bounds bounds = new Bounds( points[ 0 ], points[ 0 ] );
			foreach( Vec3 p in points )
			{
				bounds.Minimum = new Vec3( Math.Min( bounds.Minimum.X, p.X ), Math.Min( bounds.Minimum.Y, p.Y ), Math.Min( bounds.Minimum.Z, p.Z ) );
				bounds.Maximum = new Vec3( Math.Max( bounds.Maximum.X, p.X ), Math.Max( bounds.Maximum.Y, p.Y ), Math.Max( bounds.Maximum.Z, p.Z ) );
			}
			return bounds;
		}

		protected override bool OnLoad( TextBlock block )
		{
			if( !base.OnLoad( block ) )
				return false;
			sceneNode.Visible = visible;
			attachedObjects.Clear();
			foreach( TextBlock child in block.Children )
			{
				MapObjectAttachedObject attached = MapObjectAttachedObject.Create( child.Name );
				if( attached == null )
					continue;
				attached.owner = this;
				FieldSerialization.Load( attached, child );
				attachedObjects.Add( attached );
			}
			return true;
		}

		protected override void OnSave( TextBlock block )
		{
			base.OnSave( block );
			foreach( MapObjectAttachedObject attached in attachedObjects )
				FieldSerialization.Save( attached, block.AddChild( attached.BlockName ) );
		}

		internal override void OnPostCreateInternal()
		{
			sceneNode.Visible = visible;
			if( IsPickable )
				SceneManager.Instance.AddSceneNode( sceneNode );
		}

		internal override void OnDestroyInternal()
		{
			SceneManager.Instance.RemoveSceneNode( sceneNode );
			if( Map.Instance != null )
				Map.Instance.OnRemoveObjectFromNodes( this );
		}
	}

	/// <summary>An object attached to a map object, placed relative to it (position, rotation and scale offsets).</summary>
	public class MapObjectAttachedObject
	{
		internal MapObject owner;

		[FieldSerialize( "alias" )]
		string alias = "";

		[FieldSerialize( "position" )]
		Vec3 positionOffset;

		[FieldSerialize( "rotation" )]
		Quat rotationOffset = Quat.Identity;

		[FieldSerialize( "scale" )]
		Vec3 scaleOffset = new Vec3( 1, 1, 1 );

		[FieldSerialize( "visible" )]
		bool visible = true;

		internal static MapObjectAttachedObject Create( string blockName )
		{
			switch( blockName )
			{
			case "attachedObject":
				return new MapObjectAttachedObject();
			case "attachedMesh":
				return new MapObjectAttachedMesh();
			case "attachedParticle":
				return new MapObjectAttachedParticle();
			}
			return null;
		}

		internal virtual string BlockName
		{
			get { return "attachedObject"; }
		}

		public MapObject Owner
		{
			get { return owner; }
		}

		public string Alias
		{
			get { return alias; }
			set { alias = value; }
		}

		public bool Visible
		{
			get { return visible; }
			set { visible = value; }
		}

		static Vec3 Multiply( Vec3 a, Vec3 b )
		{
			return new Vec3( a.X * b.X, a.Y * b.Y, a.Z * b.Z );
		}

		/// <summary>World transform: the offsets applied in the owner's space.</summary>
		public void GetGlobalTransform( out Vec3 position, out Quat rotation, out Vec3 scale )
		{
			position = owner.Position + owner.Rotation * Multiply( positionOffset, owner.Scale );
			rotation = owner.Rotation * rotationOffset;
			scale = Multiply( owner.Scale, scaleOffset );
		}

		/// <summary>
		/// The attached object's box in its own space: centred at the origin, the unit cube scaled by
		/// the global scale. Rotating it by the global rotation and moving it to the global position
		/// gives the world box.
		/// </summary>
		public Box GetBox()
		{
			Vec3 position, scale;
			Quat rotation;
			GetGlobalTransform( out position, out rotation, out scale );
			return new Box( Vec3.Zero, scale * 0.5f, Mat3.Identity );
		}

		internal Bounds GetWorldBounds()
		{
			Vec3 position, scale;
			Quat rotation;
			GetGlobalTransform( out position, out rotation, out scale );
			return MapObject.BoxToBounds( new Box( position, scale * 0.5f, rotation.ToMat3() ) );
		}
	}

	public class MapObjectAttachedMesh : MapObjectAttachedObject
	{
		[FieldSerialize( "meshName" )]
		string meshName = "";

		internal override string BlockName
		{
			get { return "attachedMesh"; }
		}

		public string MeshName
		{
			get { return meshName; }
			set { meshName = value; }
		}
	}

	public class MapObjectAttachedParticle : MapObjectAttachedObject
	{
		[FieldSerialize( "particleName" )]
		string particleName = "";

		SceneNode sceneNode;

		internal override string BlockName
		{
			get { return "attachedParticle"; }
		}

		/// <summary>The particle system's node (UserData = the owner; bounds = the attached box). Not in scene queries.</summary>
		public SceneNode SceneNode
		{
			get
			{
				if( sceneNode == null )
					sceneNode = new SceneNode( Owner, GetWorldBounds );
				return sceneNode;
			}
		}
	}
}
