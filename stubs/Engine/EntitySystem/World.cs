// Stand-in for the absent engine's world (Engine.EntitySystem): World is the root entity (the map and
// everything else hang below it) with a random source and a key/value store saved with the world;
// EntitySystemWorld creates and destroys it and ticks the entities at a fixed step.
using System;
using System.Collections.Generic;
using Engine.MathEx;
using Engine.Utils;

namespace Engine.EntitySystem
{
	public class WorldType : EntityType
	{
	}

	public class World : Entity
	{
		static World instance;
		EngineRandom random = new EngineRandom();
		Dictionary<string, object> customSerializationValues = new Dictionary<string, object>();

		protected World()
		{
			instance = this;
		}

		public static World Instance
		{
			get { return instance; }
		}

		public EngineRandom Random
		{
			get { return random; }
		}

		/// <summary>The stored value, or null. Values read back from a saved world are strings.</summary>
		public object GetCustomSerializationValue( string name )
		{
			object value;
			customSerializationValues.TryGetValue( name, out value );
			return value;
		}

		/// <summary>Stores a value (null removes it); it is saved with the world in its text form.</summary>
		public void SetCustomSerializationValue( string name, object value )
		{
			if( value == null )
				customSerializationValues.Remove( name );
			else
				customSerializationValues[ name ] = value;
		}

		public void ClearAllCustomSerializationValues()
		{
			customSerializationValues.Clear();
		}

		protected override bool OnLoad( TextBlock block )
		{
			if( !base.OnLoad( block ) )
				return false;
			customSerializationValues.Clear();
			TextBlock valuesBlock = block.FindChild( "customSerializationValues" );
			if( valuesBlock != null )
			{
				foreach( TextBlock.Attribute attribute in valuesBlock.Attributes )
					customSerializationValues[ attribute.Name ] = attribute.Value;
			}
			return true;
		}

		protected override void OnSave( TextBlock block )
		{
			base.OnSave( block );
			if( customSerializationValues.Count == 0 )
				return;
			TextBlock valuesBlock = block.AddChild( "customSerializationValues" );
			foreach( KeyValuePair<string, object> pair in customSerializationValues )
				valuesBlock.SetAttribute( pair.Key, FieldSerialization.ToText( pair.Value ) );
		}

		internal override void OnDestroyInternal()
		{
			if( instance == this )
				instance = null;
		}
	}

	public class EntitySystemWorld
	{
		static EntitySystemWorld instance = new EntitySystemWorld();
		float lastAppTime = float.NaN;
		float pendingTime;

		public static EntitySystemWorld Instance
		{
			get { return instance; }
		}

		/// <summary>Entities tick only while this is true (and the simulation is not paused).</summary>
		public bool Simulation { get; set; } = true;

		public bool SystemPauseOfSimulation { get; set; }

		/// <summary>Destroys the current world (with its map) and creates an empty one.</summary>
		public World WorldCreate()
		{
			WorldDestroy();
			World world = (World)Entities.Instance.Create( "World", null );
			world.PostCreate();
			ResetExecutedTime();
			return world;
		}

		/// <summary>Destroys the world and every other entity; World.Instance becomes null.</summary>
		public void WorldDestroy()
		{
			if( World.Instance != null )
				World.Instance.Destroy();
			foreach( Entity entity in Entities.Instance.EntitiesCollection )
				entity.Destroy();
			pendingTime = 0;
		}

		/// <summary>
		/// Advances the entities by the engine time elapsed since the last call, one OnTick per TickDelta,
		/// so several calls in one frame tick once. Without an EngineApp every call is one step.
		/// </summary>
		public void Tick()
		{
			if( EngineApp.Instance != null )
			{
				float now = EngineApp.Instance.Time;
				float elapsed = float.IsNaN( lastAppTime ) ? Entity.TickDelta : now - lastAppTime;
				lastAppTime = now;
				// A long gap means nobody ticked the world meanwhile: go on with one step, no catch-up.
				if( elapsed > 1 )
					elapsed = Entity.TickDelta;
				pendingTime += elapsed;
			}
			else
				pendingTime += Entity.TickDelta;

			bool run = Simulation && !SystemPauseOfSimulation && World.Instance != null;
			while( pendingTime >= Entity.TickDelta - 0.0001f )
			{
				pendingTime -= Entity.TickDelta;
				if( run && World.Instance != null )
					Entities.Instance.TickTree( World.Instance );
				Entities.Instance.DeleteEntitiesQueuedForDeletion();
			}
			if( !run )
				pendingTime = 0;
			Entities.Instance.DeleteEntitiesQueuedForDeletion();
		}

		/// <summary>Forgets the elapsed time, so the next tick starts from now.</summary>
		public void ResetExecutedTime()
		{
			pendingTime = 0;
			if( EngineApp.Instance != null )
				lastAppTime = EngineApp.Instance.Time;
		}
	}
}
