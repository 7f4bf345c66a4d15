// GameEntities.Entities: property tweening. A Tweener moves public float properties of an object
// (found by name) from their current values to targets along an easing curve, one step per functor
// pass (HOFunctorMgr), then calls its completion callback. Durations and delays are counted in steps.
using System;
using System.Collections.Generic;
using System.Reflection;
using Engine;

namespace GameEntities.Entities
{
	/// <summary>Property names with their target values.</summary>
	public class TweenPairs
	{
		internal List<KeyValuePair<string, float>> pairs = new List<KeyValuePair<string, float>>();

		public void Add( string propertyName, float target )
		{
			pairs.Add( new KeyValuePair<string, float>( propertyName, target ) );
		}
	}

	public class Tweener
	{
		/// <summary>Easing curve: the value at step t of d, going from b by the change c.</summary>
		public delegate float EaseFunction( float t, float b, float c, float d );

		public delegate void CompleteDelegate( object refObj );

		// Functors are run again after this delay, i.e. on the next pass.
		const float NextStep = 0.0001f;

		object target;
		TweenPairs values;
		EaseFunction ease;
		float duration;
		float delay;
		int step;
		PropertyInfo[] properties;
		float[] startValues;
		CompleteDelegate completeCallback;
		object completeRefObj;

		/// <summary>Tweens the target's properties over duration steps, after delay steps.</summary>
		public Tweener( object target, TweenPairs values, EaseFunction ease, float duration, float delay )
		{
			this.target = target;
			this.values = values;
			this.ease = ease != null ? ease : new EaseFunction( Linear );
			this.duration = duration;
			this.delay = delay;
		}

		/// <summary>Starts a tweener; it runs as a functor owned by its target.</summary>
		public static void Add( Tweener tweener )
		{
			HOFunctorMgr.Instance.AddFunctor( 0, tweener.Step, tweener.target );
		}

		/// <summary>The callback is called with refObj when the tween ends.</summary>
		public void OnComplete( CompleteDelegate callback, object refObj )
		{
			completeCallback = callback;
			completeRefObj = refObj;
		}

		void Start()
		{
			int count = values.pairs.Count;
			properties = new PropertyInfo[ count ];
			startValues = new float[ count ];
			for( int n = 0; n < count; n++ )
			{
				string name = values.pairs[ n ].Key;
				PropertyInfo property = target.GetType().GetProperty( name, BindingFlags.Public | BindingFlags.Instance );
				if( property == null || !property.CanRead || !property.CanWrite )
				{
					Log.Warning( "Tweener: no property \"" + name + "\" on " + target.GetType().Name );
					continue;
				}
				properties[ n ] = property;
				startValues[ n ] = Convert.ToSingle( property.GetValue( target, null ) );
			}
		}

		float Step( object arg )
		{
			if( delay > 0 )
			{
				delay--;
				return NextStep;
			}
			if( properties == null )
				Start();

			step++;
			bool done = step >= duration;
			for( int n = 0; n < properties.Length; n++ )
			{
				if( properties[ n ] == null )
					continue;
				float end = values.pairs[ n ].Value;
				float value = done ? end : ease( step, startValues[ n ], end - startValues[ n ], duration );
				properties[ n ].SetValue( target, Convert.ChangeType( value, properties[ n ].PropertyType ), null );
			}

			if( !done )
				return NextStep;
			if( completeCallback != null )
				completeCallback( completeRefObj );
			return 0;
		}

		public static float Linear( float t, float b, float c, float d )
		{
			return c * t / d + b;
		}

		public static float EaseInOutQuad( float t, float b, float c, float d )
		{
			t /= d / 2;
			if( t < 1 )
				return c / 2 * t * t + b;
			t--;
			return -c / 2 * ( t * ( t - 2 ) - 1 ) + b;
		}

		public static float EaseInCubic( float t, float b, float c, float d )
		{
			t /= d;
			return c * t * t * t + b;
		}

		public static float EaseOutCubic( float t, float b, float c, float d )
		{
			t = t / d - 1;
			return c * ( t * t * t + 1 ) + b;
		}

		public static float EaseInExpo( float t, float b, float c, float d )
		{
			if( t == 0 )
				return b;
			return c * (float)Math.Pow( 2, 10 * ( t / d - 1 ) ) + b;
		}
	}
}
