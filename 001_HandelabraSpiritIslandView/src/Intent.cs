/*
 * Pairs an engine activation with the answer the view picked for it, and hands that answer to the
 * activation's typed GiveInfo overload. The first info entry is the usual answer; the multi-piece
 * activations cast the whole info array, and presence moves and power uses read two entries.
 * IntentManager builds these and calls GiveInfo either at once or when the intent is dequeued.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine;

namespace Handelabra.SpiritIsland.View
{
    public class Intent
    {
        public Activation Activation;
        public bool AllowProceed;
        public object[] Info;

        /// <summary>
        /// params lets callers pass the answer parts inline; with none given, Info is an empty
        /// array.
        /// </summary>
        public Intent(Activation activation, bool allowProceed, params object[] info)
        {
            Activation = activation;
            AllowProceed = allowProceed;
            Info = info;
        }

        public bool GiveInfo()
        {
            bool success = true;

            object element = null;
            // Null or empty Info leaves element null, so any branch that reads element passes null
            // to the activation through its as cast.
            if (Info != null && Info.Length > 0)
            {
                element = Info[0];
            }

            if (Activation is ChooseElementsActivation cea)
            {
                cea.GiveInfo(element as List<ElementType>);
            }
            else if (Activation is DealDamageActivation dda)
            {
                dda.GiveInfo(element as Dictionary<DamageTargetController, int>);
            }
            else if (Activation is GatherPiecesActivation gpa)
            {
                // The whole Info array is cast, not its first entry: this succeeds only when the
                // params array itself is a PieceController[], such as when the caller passes one
                // as the entire argument list; otherwise null is given.
                gpa.GiveInfo(Info as IEnumerable<PieceController>);
            }
            else if (Activation is MovePresenceActivation mpa)
            {
                // Indexes Info directly, so this case needs at least two entries, the presence
                // first and its destination second.
                mpa.GiveInfo(Info[0] as PresenceController, Info[1] as LocationController);
            }
            else if (Activation is PushPiecesActivation ppa)
            {
                ppa.GiveInfo(element as Dictionary<PieceController, LocationController>);
            }
            else if (Activation is SelectCardActivation sca)
            {
                sca.GiveInfo(element as CardController);
            }
            else if (Activation is SelectEffectActivation sea)
            {
                sea.GiveInfo(element as Effect);
            }
            else if (Activation is SelectGrowthGroupActivation sgg)
            {
                sgg.GiveInfo(element as GrowthGroupController);
            }
            else if (Activation is SelectLocationActivation sla)
            {
                sla.GiveInfo(element as LocationController);
            }
            else if (Activation is SelectPieceActivation spa)
            {
                spa.GiveInfo(element as PieceController);
            }
            else if (Activation is SelectPiecesActivation spsa)
            {
                spsa.GiveInfo(Info as IEnumerable<PieceController>);
            }
            else if (Activation is SelectSpiritActivation ssa)
            {
                ssa.GiveInfo(element as SpiritController);
            }
            else if (Activation is UsePowerActivation upa)
            {
                // Needs a second entry holding element counts, alongside the target in the first
                // entry.
                var info = Info[1] as Dictionary<ElementType, int>;
                upa.GiveInfo(element as PowerTargetController, info);
            }

            // success starts true and no branch changes it, so the activation is flagged as
            // answered and true is returned even when its type matched no branch.
            if (success)
                Activation.HasViewGivenInfo = true;

            return success;
        }
    }
}
