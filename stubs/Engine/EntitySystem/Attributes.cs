// Stand-in for the absent engine's Engine.EntitySystem attributes: which fields are serialized, which
// field receives the entity type, and which type classes may back a type file.
using System;

namespace Engine.EntitySystem
{
	/// <summary>The field is read from and written to the entity's (or type's) text block under the given name.</summary>
	[AttributeUsage( AttributeTargets.Field )]
	public sealed class FieldSerializeAttribute : Attribute
	{
		string propertyName;

		public FieldSerializeAttribute( string propertyName )
		{
			this.propertyName = propertyName;
		}

		/// <summary>The field's own name is used.</summary>
		public FieldSerializeAttribute()
		{
		}

		public string PropertyName
		{
			get { return propertyName; }
		}
	}

	/// <summary>The field receives the entity's type when the entity is created.</summary>
	[AttributeUsage( AttributeTargets.Field )]
	public sealed class TypeFieldAttribute : Attribute
	{
	}

	/// <summary>False: no type file may name this type class (through its entity class).</summary>
	[AttributeUsage( AttributeTargets.Class )]
	public sealed class AllowToCreateTypeBasedOnThisClassAttribute : Attribute
	{
		bool allow;

		public AllowToCreateTypeBasedOnThisClassAttribute( bool allow )
		{
			this.allow = allow;
		}

		public bool Allow
		{
			get { return allow; }
		}
	}
}
