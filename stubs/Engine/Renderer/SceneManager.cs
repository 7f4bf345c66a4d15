// Stand-in for the absent engine's Engine.Renderer scene graph (headless): scene nodes are just an owner
// (UserData) with live world bounds; the scene query returns the visible nodes whose bounds a ray hits.
using System;
using System.Collections.Generic;
using System.Linq;
using Engine.MathEx;

namespace Engine.Renderer
{
	public class SceneNode
	{
		object userData;
		Func<Bounds> boundsProvider;

		/// <summary>A node whose bounds are asked from the owner each time (they follow the owner's moves).</summary>
		public SceneNode( object userData, Func<Bounds> boundsProvider )
		{
			this.userData = userData;
			this.boundsProvider = boundsProvider;
			Visible = true;
		}

		public object UserData
		{
			get { return userData; }
			set { userData = value; }
		}

		public bool Visible { get; set; }

		public Bounds GetWorldBounds()
		{
			return boundsProvider();
		}
	}

	public class SceneManager
	{
		public delegate bool GetSceneNodesDelegate( SceneNode node, float scale );

		static SceneManager instance = new SceneManager();
		List<SceneNode> nodes = new List<SceneNode>();

		public static SceneManager Instance
		{
			get { return instance; }
		}

		public bool DrawEffects { get; set; } = true;

		public Camera CreateCamera( string name )
		{
			return new Camera( name );
		}

		/// <summary>Adds a node to the scene queries (map objects do this when created).</summary>
		public void AddSceneNode( SceneNode node )
		{
			if( !nodes.Contains( node ) )
				nodes.Add( node );
		}

		public void RemoveSceneNode( SceneNode node )
		{
			nodes.Remove( node );
		}

		/// <summary>
		/// Calls back for every visible node whose bounds the ray hits, nearest first. The scale is the
		/// entry point as a fraction of the ray's direction. The callback returns false to stop.
		/// </summary>
		public void GetSceneNodes( Ray ray, GetSceneNodesDelegate callback )
		{
			List<KeyValuePair<float, SceneNode>> hits = new List<KeyValuePair<float, SceneNode>>();
			foreach( SceneNode node in nodes )
			{
				float scale;
				if( node.Visible && RayIntersectsBounds( ray, node.GetWorldBounds(), out scale ) )
					hits.Add( new KeyValuePair<float, SceneNode>( scale, node ) );
			}
			// OrderBy is a stable sort, so equal distances keep the creation order.
			List<KeyValuePair<float, SceneNode>> sorted = hits.OrderBy( h => h.Key ).ToList();
			foreach( KeyValuePair<float, SceneNode> hit in sorted )
			{
				if( !callback( hit.Value, hit.Key ) )
					break;
			}
		}

		/// <summary>
		/// Slab test of a ray segment (origin .. origin + direction) against an axis-aligned box. The
		/// scale is where the segment enters the box (0 when it starts inside).
		/// </summary>
		public static bool RayIntersectsBounds( Ray ray, Bounds bounds, out float scale )
		{
			float tMin = 0;
			float tMax = 1;
			float[] origin = { ray.Origin.X, ray.Origin.Y, ray.Origin.Z };
			float[] direction = { ray.Direction.X, ray.Direction.Y, ray.Direction.Z };
			float[] min = { bounds.Minimum.X, bounds.Minimum.Y, bounds.Minimum.Z };
			float[] max = { bounds.Maximum.X, bounds.Maximum.Y, bounds.Maximum.Z };
			scale = 0;
			for( int i = 0; i < 3; i++ )
			{
				if( Math.Abs( direction[ i ] ) < 1e-12f )
				{
					if( origin[ i ] < min[ i ] || origin[ i ] > max[ i ] )
						return false;
					continue;
				}
				float t1 = ( min[ i ] - origin[ i ] ) / direction[ i ];
				float t2 = ( max[ i ] - origin[ i ] ) / direction[ i ];
				if( t1 > t2 )
				{
					float t = t1;
					t1 = t2;
					t2 = t;
				}
				tMin = Math.Max( tMin, t1 );
				tMax = Math.Min( tMax, t2 );
				if( tMin > tMax )
					return false;
			}
			scale = tMin;
			return true;
		}
	}
}
