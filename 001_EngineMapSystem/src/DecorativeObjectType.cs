/*
 * Describes a decorative object type: a serialized list of mesh items, each with a probability,
 * plus settings for batch size, spacing, visibility, scale and shadows. The setters for
 * probability, batch size and spacing reject zero or negative values by logging a warning and
 * keeping the old value. The destroy-on-distance flag has no serialization attribute, so OnLoad
 * and OnSave read and write it by hand, and it is saved only when true. After loading, OnLoaded
 * caches the reciprocal of the batch size for GetBatchSizeInv and logs an error if there are more
 * than 256 items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.Utils;

namespace Engine.MapSystem
{
	/// <summary>
	/// Represents a type of <see cref="DecorativeObject"/>.
	/// </summary>
	public sealed class DecorativeObjectType : EntityType
	{
		/// <summary>
		/// Mesh choices for placed objects; each item's setter keeps its probability positive.
		/// </summary>
		[FieldSerialize( "items" )]
		List<Item> items = new List<Item>();

		[FieldSerialize( "batchSize" )]
		float batchSize = 50;

		[FieldSerialize( "distanceBetweenObjects" )]
		float distanceBetweenObjects = 5;

		[FieldSerialize( "visibilityDistance" )]
		float visibilityDistance;

		[FieldSerialize( "scaleRange" )]
		Range scaleRange = new Range( 1, 1 );

		bool destroyBatchOnDistance;

		[FieldSerialize( "storeObjectsPositionsInVertices" )]
		bool storeObjectsPositionsInVertices;

		[FieldSerialize( "castShadows" )]
		bool castShadows;

		/////////////////////////////////////////

		[TypeConverter( typeof( CollectionTypeConverter ) )]
		public List<Item> Items
		{
			get { return items; }
		}

		/// <summary>
		/// It an item of decorative object type.
		/// </summary>
		public class Item
		{
			[FieldSerialize( "meshName" )]
			string meshName = "";
			[FieldSerialize( "probability" )]
			[DefaultValue( 1f )]
			float probability = 1;

			/// <summary>
			/// Gets or sets the name of mesh of this decorative object.
			/// </summary>
			[Description( "The mesh name." )]
			[Editor( typeof( EditorMeshUITypeEditor ), typeof( UITypeEditor ) )]
			public string MeshName
			{
				get { return meshName; }
				set { meshName = value; }
			}

			/// <summary>
			/// Probability of creation of this mesh.
			/// </summary>
			[Description( "Probability of creation of this mesh. It is dependence on other mesh." )]
			[DefaultValue( 1f )]
			public float Probability
			{
				get { return probability; }
				set
				{
					if( value <= 0 )
						Log.Warning( "Invalid value." );
					else
						probability = value;
				}
			}

			public override string ToString()
			{
				// A null or empty mesh name shows a placeholder instead of the item label.
				if( string.IsNullOrEmpty( meshName ) )
					return "(not initialized)";
				else
					return "Item: " + meshName;
			}
		}

		/// <summary>
		/// Gets or sets the size of a batch (a piece).
		/// </summary>
		[Description( "The size of a batch at generating geometry for a videocard." )]
		[DefaultValue( 50f )]
		public float BatchSize
		{
			get { return batchSize; }
			set
			{
				if( value <= 0 )
					Log.Warning( "Invalid value." );
				else
					batchSize = value;
			}
		}

		/// <summary>
		/// Stays 0 until OnLoaded runs, so GetBatchSizeInv returns 0 before loading; with the
		/// default batch size of 50 it becomes 0.02.
		/// </summary>
		float batchSizeInv;
		internal float GetBatchSizeInv() { return batchSizeInv; }

		/// <summary>
		/// Gets or sets the size distance between items.
		/// </summary>
		[Description( "The minimal distance between objects at creation." )]
		[DefaultValue( 5f )]
		public float DistanceBetweenObjects
		{
			get { return distanceBetweenObjects; }
			set
			{
				if( value <= 0 )
					Log.Warning( "Invalid value." );
				else
					distanceBetweenObjects = value;
			}
		}

		/// <summary>
		/// Gets or sets the visibility distance. Default: 0.
		/// </summary>
		/// <remarks>
		/// Objects which further from the camera than this distance, will not be rendered.
		/// </remarks>
		[Description( "Visible distance. Objects which further from the camera than this distance, will not be rendered. Default: 0." )]
		[DefaultValue( 0f )]
		public float VisibilityDistance
		{
			get { return visibilityDistance; }
			set { visibilityDistance = value; }
		}

		[Description( "Batches which are further this distance will be destroyed in memory. Batches will be generated only when are visible. It is necessary for smaller quantity of used memory. If this value - 0, pieces will be generated at loading a map. Default: 0." )]
		[DefaultValue( false )]
		public bool DestroyBatchOnDistance
		{
			get { return destroyBatchOnDistance; }
			set { destroyBatchOnDistance = value; }
		}

		[Description( "Store objects positions in the vertices. Usually it is necessary for VegetationMaterial (for waving). Positions will be in Semantic: TextureCoordinates, Index: 4." )]
		[DefaultValue( false )]
		public bool StoreObjectsPositionsInVertices
		{
			get { return storeObjectsPositionsInVertices; }
			set { storeObjectsPositionsInVertices = value; }
		}

		[DefaultValue( false )]
		public bool CastShadows
		{
			get { return castShadows; }
			set { castShadows = value; }
		}

		/// <summary>
		/// Gets or sets the scale range of decorative object.
		/// </summary>
		[DefaultValue( typeof( Range ), "1 1" )]
		public Range ScaleRange
		{
			get { return scaleRange; }
			set { scaleRange = value; }
		}

		protected override bool OnLoad( TextBlock block )
		{
			// Stops and reports failure as soon as the base entity type fails to load the block.
			if( !base.OnLoad( block ) )
				return false;

			if( block.IsAttributeExist( "destroyBatchOnDistance" ) )
			{
				// TryParse stores false when the text is not a valid boolean, so a malformed
				// attribute turns the flag off without any warning.
				bool.TryParse( block.GetAttribute( "destroyBatchOnDistance" ), out destroyBatchOnDistance );
			}

			return true;
		}

		protected override bool OnSave( TextBlock block )
		{
			if( !base.OnSave( block ) )
				return false;

			// A false flag writes nothing; it still loads back as false, because OnLoad leaves the
			// field at its default when the attribute is missing.
			if( destroyBatchOnDistance )
				block.SetAttribute( "destroyBatchOnDistance", destroyBatchOnDistance.ToString() );

			return true;
		}

		protected override void OnLoaded()
		{
			base.OnLoaded();

			// Guards the division against zero; for example, a batch size of 25 gives an inverse
			// of 0.04.
			if( batchSize != 0 )
				batchSizeInv = 1.0f / batchSize;

			// Only logs the error; the items are kept exactly as loaded.
			if( Items.Count > 256 )
				Log.Error( "The number of items cannot be more 256." );
		}
	}
}
