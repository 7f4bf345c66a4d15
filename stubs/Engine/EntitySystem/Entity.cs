// Stand-in for the absent engine's entities (Engine.EntitySystem): a tree of named objects created from
// entity types, post-created, ticked at a fixed step by EntitySystemWorld, serialized through their
// [FieldSerialize] fields, and deleted on request.
using System;
using System.Collections.Generic;
using System.Reflection;
using Engine.Utils;

namespace Engine.EntitySystem
{
	public class Entity
	{
		EntityType type;
		Entity parent;
		List<Entity> children = new List<Entity>();
		bool postCreated;
		bool shouldDelete;
		bool destroyed;

		[FieldSerialize( "name" )]
		string name = "";

		[FieldSerialize( "textUserData" )]
		string textUserData;

		protected Entity()
		{
		}

		/// <summary>Seconds of entity time per tick (the fixed step of EntitySystemWorld.Tick).</summary>
		public static float TickDelta
		{
			get { return 1.0f / 30.0f; }
		}

		public EntityType Type
		{
			get { return type; }
		}

		public string Name
		{
			get { return name; }
			set { name = value ?? ""; }
		}

		public string TextUserData
		{
			get { return textUserData; }
			set { textUserData = value; }
		}

		public Entity Parent
		{
			get { return parent; }
		}

		/// <summary>A snapshot, so children may be created or deleted while it is enumerated.</summary>
		public IList<Entity> Children
		{
			get { return children.ToArray(); }
		}

		public bool IsPostCreated
		{
			get { return postCreated; }
		}

		public bool IsSetForDeletion
		{
			get { return shouldDelete; }
		}

		public bool IsDestroyed
		{
			get { return destroyed; }
		}

		/// <summary>Finishes the creation of an entity made with Entities.Create.</summary>
		public void PostCreate()
		{
			DoPostCreate( false );
		}

		internal void DoPostCreate( bool loaded )
		{
			if( postCreated || destroyed )
				return;
			postCreated = true;
			OnPostCreate( loaded );
			OnPostCreateInternal();
		}

		// Engine-side bookkeeping after OnPostCreate and after OnDestroy (scene nodes, map events).
		internal virtual void OnPostCreateInternal()
		{
		}

		internal virtual void OnDestroyInternal()
		{
		}

		/// <summary>The entity (and its children) is destroyed after the current tick.</summary>
		public void SetShouldDelete()
		{
			if( shouldDelete || destroyed )
				return;
			shouldDelete = true;
			Entities.Instance.QueueForDeletion( this );
		}

		protected virtual void OnPostCreate( bool loaded )
		{
		}

		/// <summary>Called every entity tick (TickDelta seconds) while the simulation runs.</summary>
		protected virtual void OnTick()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		/// <summary>Reads the [FieldSerialize] fields from the entity's block (maps and saved worlds).</summary>
		protected virtual bool OnLoad( TextBlock block )
		{
			return FieldSerialization.Load( this, block );
		}

		/// <summary>Writes the [FieldSerialize] fields to the entity's block.</summary>
		protected virtual void OnSave( TextBlock block )
		{
			FieldSerialization.Save( this, block );
		}

		internal void Init( EntityType type, Entity parent )
		{
			this.type = type;
			// The field marked [TypeField] (in any class of the hierarchy) receives the type.
			for( System.Type t = GetType(); t != null; t = t.BaseType )
			{
				foreach( FieldInfo field in t.GetFields( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) )
				{
					if( field.IsDefined( typeof( TypeFieldAttribute ), false ) && field.FieldType.IsInstanceOfType( type ) )
						field.SetValue( this, type );
				}
			}
			this.parent = parent;
			if( parent != null )
				parent.children.Add( this );
		}

		internal bool Load( TextBlock block )
		{
			return OnLoad( block );
		}

		internal void Save( TextBlock block )
		{
			OnSave( block );
		}

		internal void DoTick()
		{
			if( postCreated && !destroyed )
				OnTick();
		}

		internal void Destroy()
		{
			if( destroyed )
				return;
			foreach( Entity child in new List<Entity>( children ) )
				child.Destroy();
			destroyed = true;
			OnDestroy();
			OnDestroyInternal();
			if( parent != null )
				parent.children.Remove( this );
			Entities.Instance.Remove( this );
		}

		public override string ToString()
		{
			return string.Format( "{0} ({1})", name, type != null ? type.Name : GetType().Name );
		}
	}

	/// <summary>All live entities, in creation order.</summary>
	public class Entities
	{
		static Entities instance = new Entities();
		List<Entity> entities = new List<Entity>();
		List<Entity> deletionQueue = new List<Entity>();

		public static Entities Instance
		{
			get { return instance; }
		}

		/// <summary>A snapshot, so entities may be created or deleted while it is enumerated.</summary>
		public IEnumerable<Entity> EntitiesCollection
		{
			get { return entities.ToArray(); }
		}

		/// <summary>Creates an entity of the named type under the parent; PostCreate must follow. Null when the type is unknown.</summary>
		public Entity Create( string typeName, Entity parent )
		{
			EntityType type = EntityTypes.Instance.GetByName( typeName );
			if( type == null )
				return null;
			return Create( type, parent );
		}

		public Entity Create( EntityType type, Entity parent )
		{
			Entity entity;
			try
			{
				entity = (Entity)Activator.CreateInstance( type.ClassInfo, true );
			}
			catch( TargetInvocationException e )
			{
				Log.Error( string.Format( "Entities: cannot create \"{0}\": {1}", type.Name, e.InnerException.Message ) );
				return null;
			}
			entity.Init( type, parent );
			entities.Add( entity );
			return entity;
		}

		/// <summary>The first live entity with that name, or null.</summary>
		public Entity GetByName( string name )
		{
			foreach( Entity entity in entities )
			{
				if( entity.Name == name && !entity.IsDestroyed )
					return entity;
			}
			return null;
		}

		internal void QueueForDeletion( Entity entity )
		{
			deletionQueue.Add( entity );
		}

		/// <summary>Destroys the entities that asked for it (called after every tick).</summary>
		public void DeleteEntitiesQueuedForDeletion()
		{
			List<Entity> queue = deletionQueue;
			deletionQueue = new List<Entity>();
			foreach( Entity entity in queue )
				entity.Destroy();
		}

		internal void Remove( Entity entity )
		{
			entities.Remove( entity );
		}

		// Ticks the entity and its descendants, parents first.
		internal void TickTree( Entity entity )
		{
			entity.DoTick();
			foreach( Entity child in entity.Children )
				TickTree( child );
		}
	}
}
