/*
 * Lists the eight elements; order sets each member's underlying number.
 */
namespace Handelabra.SpiritIsland.Engine
{
    public enum ElementType
    {
        Sun,
        Moon,
        Fire,
        Air,
        Water,
        Earth,
        Plant,
        Animal
    }
}
