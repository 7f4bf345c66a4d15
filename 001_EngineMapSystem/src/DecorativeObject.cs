using System;
using System.ComponentModel;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.Renderer;

namespace Engine.MapSystem
{
	/// <summary>
	/// Represents a decorative object on the <see cref="Map"/>.
	/// </summary>
	[EditorBrowsable( EditorBrowsableState.Never )]
	public sealed class DecorativeObject : Entity
	{
		[TypeField]
		DecorativeObjectType __type = null;

		/// <summary>
		/// Creation of this entity is forbidden; a fatal error is reported.
		/// </summary>
		internal DecorativeObject()
		{
			// Instances are never meant to exist as real entities. The constructor only reports a
			// fatal error, and the type exists to carry the TypeField.
			Log.Fatal( "DecorativeObject: Creation of entity is forbidden." );
		}

		/// <summary>
		/// Gets the type of decorative object.
		/// </summary>
		public DecorativeObjectType Type
		{
			get { return __type; }
		}
	}
}
