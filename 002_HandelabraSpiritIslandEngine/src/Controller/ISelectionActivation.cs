/*
 * Declares a selection that counts its choices and gives info on one by index.
 */
namespace Handelabra.SpiritIsland.Engine.Controller
{
    public interface ISelectionActivation
    {
        int NumberOfChoices { get; }

        void GiveInfo(int index);
    }
}
