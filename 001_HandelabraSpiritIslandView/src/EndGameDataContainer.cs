/*
 * A single live holder for end-of-game data, reached through the static Instance; CreateInstance
 * replaces any earlier holder and can keep the new one across scene loads.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using System;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class EndGameDataContainer : MonoBehaviour
    {
        public static EndGameDataContainer CreateInstance(bool dontDestroy = false)
        {
            if (Instance != null)
            {
                Destroy(Instance.gameObject);
                // Instance is cleared right away because Destroy only takes effect later.
                Instance = null;
            }

            var gameObject = new GameObject("EndGameDataContainer");
            Instance = gameObject.AddComponent<EndGameDataContainer>();
            if (dontDestroy)
                DontDestroyOnLoad(gameObject);
            return Instance;
        }

        public static EndGameDataContainer Instance { get; private set; }

        [NonSerialized]
        public GameOverAction GameOverAction;
        public bool IsTutorialEnabled;
        public bool SocialRecorded = false;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            // This identity check keeps a replaced holder's later OnDestroy from clearing the
            // newer Instance.
            if (this == Instance)
                Instance = null;
        }
    }
}
