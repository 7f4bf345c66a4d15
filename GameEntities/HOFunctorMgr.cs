// GameEntities: timed and repeating callbacks (functors) driven by the game window's tick.
using System;
using System.Collections.Generic;

namespace GameEntities
{
	/// <summary>
	/// A functor. It returns the delay in seconds until it runs again; 0 or less ends it.
	/// </summary>
	public delegate float Func( object arg );

	/// <summary>
	/// Runs functors after a delay measured in ProcessFunctors time. A functor never runs inside
	/// AddFunctor; a due functor runs at most once per ProcessFunctors call; functors added or
	/// removed while functors run take effect from the next call on.
	/// </summary>
	public class HOFunctorMgr
	{
		class Functor
		{
			public Func func;
			public object owner;
			public float remaining;
			public bool removed;
		}

		static HOFunctorMgr instance = new HOFunctorMgr();

		List<Functor> functors = new List<Functor>();

		public static HOFunctorMgr Instance
		{
			get { return instance; }
		}

		/// <summary>Runs f once delay seconds have passed; owner is the key for RemoveFunctor and the argument of f.</summary>
		public void AddFunctor( float delay, Func f, object owner )
		{
			if( f == null )
				return;
			Functor functor = new Functor();
			functor.func = f;
			functor.owner = owner;
			functor.remaining = delay;
			functors.Add( functor );
		}

		/// <summary>Removes every pending functor whose owner equals the given one.</summary>
		public void RemoveFunctor( object owner )
		{
			foreach( Functor functor in functors )
			{
				if( object.Equals( functor.owner, owner ) )
					functor.removed = true;
			}
			functors.RemoveAll( delegate( Functor f ) { return f.removed; } );
		}

		public void ProcessFunctors( float delta )
		{
			Functor[] snapshot = functors.ToArray();
			foreach( Functor functor in snapshot )
			{
				if( functor.removed )
					continue;
				// The small tolerance absorbs float drift, so a delay of 2 s runs on tick 60 at 1/30 s.
				functor.remaining -= delta;
				if( functor.remaining > 0.0001f )
					continue;

				float next = functor.func( functor.owner );
				if( functor.removed )
					continue;
				if( next > 0 )
					functor.remaining = next;
				else
				{
					functor.removed = true;
					functors.Remove( functor );
				}
			}
		}
	}
}
