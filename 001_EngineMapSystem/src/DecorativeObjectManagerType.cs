/*
 * Defines a map object type that sets the unique-entity-instance and empty-name flags and forbids
 * creating types based on it.
 */
using Engine.Utils;
using Engine.MathEx;
using Engine.Renderer;
using Engine.FileSystem;
using Engine.EntitySystem;

namespace Engine.MapSystem
{
	[AllowToCreateTypeBasedOnThisClass( false )]
	public class DecorativeObjectManagerType : MapGeneralObjectType
	{
		public DecorativeObjectManagerType()
		{
			UniqueEntityInstance = true;
			AllowEmptyName = true;
		}
	}
}
