// Stand-in for namespaces of the absent engine that the game names only in `using` directives: one
// empty placeholder type each, so that the namespaces exist.
namespace Engine.Sound
{
	public static class SoundNamespacePlaceholder
	{
	}
}

namespace Engine.Networking
{
	public static class NetworkingNamespacePlaceholder
	{
	}
}

namespace Engine.PhysicsSystem
{
	public static class PhysicsSystemNamespacePlaceholder
	{
	}
}

namespace Engine.DataManagementSystem
{
	public static class DataManagementSystemNamespacePlaceholder
	{
	}
}

namespace Engine.ResourceManagement
{
	public static class ResourceManagementNamespacePlaceholder
	{
	}
}

namespace Engine.DataBaseSystem
{
	public static class DataBaseSystemNamespacePlaceholder
	{
	}
}
