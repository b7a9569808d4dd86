/*
 * Configures the 2D island display. The scroll rect is assigned as map animator before the base
 * setup runs, and the background sprite switches to the thematic one if any board is thematic.
 * After base finishing, each board view is configured with its controller key.
 */
using System.Linq;
using Handelabra.SpiritIsland.Engine.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class IslandView2D : IslandView
    {
        public Image BackgroundImage;

        public Sprite ThematicBackgroundSprite;

        public override void Configure(IslandController island, BoardStyle? boardStyle = null)
        {
            _mapAnimator = IslandScrollRect;
            base.Configure(island, boardStyle);
            if (BackgroundImage != null)
            {
                // With no thematic board the sprite stays as assigned.
                if (island.IslandBoardControllers.Any(b => b.IsThematic)) BackgroundImage.sprite = ThematicBackgroundSprite;
            }
        }

        public override void FinishConfiguration()
        {
            base.FinishConfiguration();
            foreach(var entry in _boardViews)
            {
                entry.Value.Configure(entry.Key);
            }
        }
    }
}
