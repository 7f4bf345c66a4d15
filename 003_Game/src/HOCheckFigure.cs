using Engine;

namespace Game
{
}
