namespace Handelabra.SpiritIsland.View
{
    /// <summary>
    /// How much the player has played, as chosen by the player. Stored as its int and compared
    /// by order, so the values must stay ascending.
    /// </summary>
    public enum PlayerExperienceLevel
    {
        NotSet = 0,
        Beginner = 1,
        Intermediate = 2,
        Expert = 3
    }
}
