/*
 * A spirit's presence piece, numbered per spirit by its instance identifier.
 */
using System;
using Handelabra.SpiritIsland.Engine.Model.Definitions;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [Serializable]
    public class Presence : Piece
    {
        public Spirit OwnerSpirit { get; private set; }
        /// <summary>
        /// Computed on each read, so it follows the spirit's current title.
        /// </summary>
        public override string Title { get { return $"{OwnerSpirit.Title}'s Presence {InstanceIdentifier}"; } }
        public int InstanceIdentifier { get; private set; }

        public Presence(Location ownerLocation, Spirit spirit, int instanceIdentifier) : base(ownerLocation)
        {
            InstanceIdentifier = instanceIdentifier;
            // Uses the spirit's ShortTitle, so instance 3 gives an identifier ending in
            // "Presence3".
            Identifier = $"{spirit.ShortTitle}Presence{InstanceIdentifier}";
            OwnerSpirit = spirit;
        }
    }
}
