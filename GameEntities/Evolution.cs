// GameEntities: the "Evolution" simulation prototype. Creatures (eFlex) age, lose energy and follow
// their strongest drive (walk, hunger, libido): they wander, eat trees (eTree) or breed; they die of
// age or hunger. Trees grow energy over time and disappear when eaten up.
using System;
using System.Collections.Generic;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;

namespace GameEntities
{
	public class eFlexType : MapObjectType
	{
	}

	/// <summary>
	/// Each tick an eFlex ages, loses energy and grows hungrier and more eager to breed, then acts
	/// on exactly one task; it removes itself through SetDeleted when it dies.
	/// </summary>
	public class eFlex : MapObject
	{
		public enum Task
		{
			Walk,
			Eat,
			Breed,
		}

		/// <summary>
		/// AddHistory keeps at most this many lines and drops the oldest first.
		/// </summary>
		const int HistoryLength = 20;
		/// <summary>
		/// StepTowards moves Speed * TickDelta along a unit direction, so a tick with delta 0.1
		/// moves 0.2 units.
		/// </summary>
		const float Speed = 2;

		/// <summary>
		/// Shared by all creatures: OnPostCreate adds one and OnDestroy takes one away, but only
		/// for instances that were counted.
		/// </summary>
		static int count;

		/// <summary>Diet: the share of plant food (Grass) and meat (Meat); Grass &gt; Meat = herbivore.</summary>
		[FieldSerialize( "grass" )]
		float grass = 1;

		[FieldSerialize( "meat" )]
		float meat;

		[FieldSerialize( "walk" )]
		float walk = 1;

		/// <summary>
		/// Grows by 0.5 per unit of tick time and is compared with walk (default 1), so starting
		/// from 0 it first outweighs walk after a little more than 2 time units.
		/// </summary>
		[FieldSerialize( "hungry" )]
		float hungry;

		/// <summary>
		/// Grows by 0.2 per unit of tick time, so with walk 1 it first outweighs walk after a
		/// little more than 5 time units; breeding resets it to 0.
		/// </summary>
		[FieldSerialize( "libido" )]
		float libido;

		[FieldSerialize( "age" )]
		float age;

		[FieldSerialize( "maxAge" )]
		float maxAge = 300;

		/// <summary>
		/// Drains by 1 per unit of tick time, so a creature that starts at 100 and never eats dies
		/// of hunger after 100 time units, well before maxAge 300.
		/// </summary>
		[FieldSerialize( "energy" )]
		float energy = 100;

		[FieldSerialize( "maxEnergy" )]
		float maxEnergy = 100;

		Task currentTask = Task.Walk;
		bool selected;
		bool levelsVisible;
		bool deleted;
		/// <summary>
		/// Guards the decrement in OnDestroy, so an object destroyed before OnPostCreate ran never
		/// lowers count.
		/// </summary>
		bool counted;
		bool historyUpdated;
		Vec3 oldPosition;
		Vec3 walkDirection = Vec3.XAxis;
		List<string> history = new List<string>();

		/// <summary>Number of living creatures.</summary>
		public static int GetCount()
		{
			return count;
		}

		public float Grass
		{
			get { return grass; }
		}

		public float Meat
		{
			get { return meat; }
		}

		public float Walk
		{
			get { return walk; }
		}

		public float Hungry
		{
			get { return hungry; }
			set { hungry = value; }
		}

		public float Libido
		{
			get { return libido; }
		}

		public float Age
		{
			get { return age; }
		}

		public float MaxAge
		{
			get { return maxAge; }
		}

		public float Energy
		{
			get { return energy; }
			set { energy = value; }
		}

		public float MaxEnergy
		{
			get { return maxEnergy; }
		}

		public Task CurrentTask
		{
			get { return currentTask; }
		}

		public bool Selected
		{
			set { selected = value; }
		}

		/// <summary>True on the ticks in which a line was added to History.</summary>
		public bool IsHistoryUpdated
		{
			get { return historyUpdated; }
		}

		/// <summary>The position before the last step.</summary>
		public Vec3 OldPosition
		{
			get { return oldPosition; }
		}

		/// <summary>The latest events of the creature's life, oldest first.</summary>
		public IEnumerable<string> History
		{
			get { return history; }
		}

		/// <summary>Shows or hides the drive levels above the creature (debug view).</summary>
		public void HideShowLevels( bool show )
		{
			levelsVisible = show;
		}

		/// <summary>
		/// Calling it again does nothing; the deleted flag also makes OnTick return early on any
		/// tick before the engine removes the object.
		/// </summary>
		public void SetDeleted()
		{
			if( deleted )
				return;
			deleted = true;
			SetShouldDelete();
		}

		/// <summary>
		/// Each line starts with the age truncated to a whole number, for example age 12.7 gives
		/// "12: born".
		/// </summary>
		void AddHistory( string text )
		{
			history.Add( ( (int)age ).ToString() + ": " + text );
			if( history.Count > HistoryLength )
				history.RemoveAt( 0 );
			historyUpdated = true;
		}

		/// <summary>
		/// Scans every entity and skips trees already set for deletion; it returns null when there
		/// is none. The distance here is measured in 3D, while the Eat branch ignores height.
		/// </summary>
		static eTree FindNearestTree( Vec3 position )
		{
			eTree nearest = null;
			float best = float.MaxValue;
			foreach( Entity entity in Engine.EntitySystem.Entities.Instance.EntitiesCollection )
			{
				eTree tree = entity as eTree;
				if( tree == null || tree.IsSetForDeletion )
					continue;
				float distance = ( tree.Position - position ).Length();
				if( distance < best )
				{
					best = distance;
					nearest = tree;
				}
			}
			return nearest;
		}

		void StepTowards( Vec3 direction, float delta )
		{
			// A near-zero direction is ignored, so the creature neither moves nor turns instead of
			// normalising a zero vector.
			if( direction.Length() < 0.0001f )
				return;
			direction = direction.GetNormalize();
			Position = Position + direction * ( Speed * delta );
			Rotation = Quat.FromDirectionZAxisUp( direction );
		}

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );
			count++;
			counted = true;
			oldPosition = Position;
			AddHistory( "born" );
		}

		protected override void OnTick()
		{
			base.OnTick();
			if( deleted )
				return;

			float delta = TickDelta;
			// Cleared at the start of every tick, so IsHistoryUpdated reports only lines added
			// during this tick.
			historyUpdated = false;
			oldPosition = Position;

			age += delta;
			energy -= delta;
			hungry += delta * 0.5f;
			libido += delta * 0.2f;

			// Death is checked after the drains and before any action. When both limits are
			// reached on the same tick, the message says age.
			if( age >= maxAge || energy <= 0 )
			{
				AddHistory( age >= maxAge ? "died of age" : "died of hunger" );
				SetDeleted();
				return;
			}

			// The strongest drive decides the task.
			Task task = Task.Walk;
			// Eat wins a tie with libido. Breed also needs energy above half of maxEnergy. Example
			// with walk 1: hungry 1.2 and libido 1.2 gives Eat; hungry 0.8 and libido 1.1 give
			// Breed at energy 60 but Walk at energy 40.
			if( hungry > walk && hungry >= libido )
				task = Task.Eat;
			else if( libido > walk && energy > maxEnergy * 0.5f )
				task = Task.Breed;
			if( task != currentTask )
			{
				currentTask = task;
				AddHistory( "task " + task.ToString() );
			}

			if( currentTask == Task.Walk )
			{
				World world = World.Instance;
				// On about 5% of ticks a new horizontal direction is picked, with X and Y in [-1,
				// 1), so how often it turns depends on the number of ticks, not on elapsed time.
				if( world != null && world.Random.NextFloat() < 0.05f )
					walkDirection = new Vec3( world.Random.NextFloatCenter(), world.Random.NextFloatCenter(), 0 );
				StepTowards( walkDirection, delta );
			}
			else if( currentTask == Task.Eat )
			{
				eTree tree = FindNearestTree( Position );
				if( tree == null )
					return;
				Vec3 toTree = tree.Position - Position;
				// Height is ignored, so a creature within 1 unit horizontally of the tree eats
				// instead of walking.
				toTree.Z = 0;
				if( toTree.Length() > 1 )
					StepTowards( toTree, delta );
				else
				{
					// Eats at 10 * grass per unit of tick time, limited to what the tree has left:
					// at delta 0.1 and grass 1 the bite is 1, or 0.4 if only 0.4 is left. Energy
					// is capped at maxEnergy and hunger stops at 0.
					float bite = Math.Min( tree.Energy, 10 * delta * grass );
					tree.Energy -= bite;
					energy = Math.Min( maxEnergy, energy + bite );
					hungry = Math.Max( 0, hungry - bite );
					if( hungry <= 0 )
						AddHistory( "ate " + tree.Name );
				}
			}
			else if( currentTask == Task.Breed )
			{
				// The child gets the parent's grass, meat and walk and is placed 1 unit along X;
				// these are set before its PostCreate call.
				eFlex child = (eFlex)Engine.EntitySystem.Entities.Instance.Create( "eFlex", Parent );
				if( child != null )
				{
					child.Position = Position + new Vec3( 1, 0, 0 );
					child.grass = grass;
					child.meat = meat;
					child.walk = walk;
					child.PostCreate();
					AddHistory( "gave birth to " + child.Name );
				}
				// The cost is paid even when no child was created; libido goes back to 0, so the
				// next task is not Breed again until libido outweighs walk.
				energy -= maxEnergy * 0.3f;
				libido = 0;
			}
		}

		protected override void OnDestroy()
		{
			if( counted )
				count--;
			base.OnDestroy();
		}
	}

	public class eTreeType : MapObjectType
	{
	}

	/// <summary>
	/// A tree gains growth energy per unit of tick time up to maxEnergy and removes itself once its
	/// energy has been eaten down to 0 or below.
	/// </summary>
	public class eTree : MapObject
	{
		static int count;

		[FieldSerialize( "age" )]
		float age;

		[FieldSerialize( "energy" )]
		float energy = 50;

		[FieldSerialize( "maxEnergy" )]
		float maxEnergy = 100;

		[FieldSerialize( "growth" )]
		float growth = 1;

		bool deleted;
		bool counted;

		/// <summary>Number of living trees.</summary>
		public static int GetCount()
		{
			return count;
		}

		public float Age
		{
			get { return age; }
		}

		/// <summary>Food left on the tree; it disappears when none is left.</summary>
		public float Energy
		{
			get { return energy; }
			set { energy = value; }
		}

		public void SetDeleted()
		{
			if( deleted )
				return;
			deleted = true;
			SetShouldDelete();
		}

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );
			count++;
			counted = true;
		}

		protected override void OnTick()
		{
			base.OnTick();
			if( deleted )
				return;
			age += TickDelta;
			// Checked before growth, so a tree left at 0 is removed on its next tick instead of
			// growing back.
			if( energy <= 0 )
			{
				SetDeleted();
				return;
			}
			// Growth is capped, for example 99.5 + 1 * 1 gives 100.
			energy = Math.Min( maxEnergy, energy + growth * TickDelta );
		}

		protected override void OnDestroy()
		{
			if( counted )
				count--;
			base.OnDestroy();
		}
	}
}
