/*
 * Exposes debug and test overrides for loading and setting up a game, read from one private
 * DebugSettings value through a static singleton that registers itself in Awake. Every accessor
 * tolerates a missing setting. Booleans and numbers then fall back to fixed defaults: Textured3D
 * board style, start the game, no tutorial, no continue, zero energy and zero fear. Arrays and
 * strings come back null instead. Numbers for which zero means "not chosen" are returned as
 * nullable values, so callers can tell an unset value from a chosen one.
 */
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Model;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class DebugHelper : MonoBehaviour
    {

        /// <summary>
        /// Set in Awake, so it is null until this component has woken; if several instances exist,
        /// the last one to wake replaces the others.
        /// </summary>
        public static DebugHelper Instance { get; private set; }

        /// <summary>
        /// Source of every value below; while it is null, each property returns its fallback.
        /// </summary>
        private DebugSettings _setting;

        public DebugSettings[] Settings;

        private void Awake()
        {
            Instance = this;
        }

        // Game loading

        public BoardStyle BoardStyle => _setting?.BoardStyle ?? BoardStyle.Textured3D;
        public bool ContinueGame => _setting?.ContinueGame ?? false;
        public string ContinueFile => _setting?.ContinueFile;

        /// <summary>
        /// Zero counts as unset, so a stored seed of 0 yields null and a seed of 0 cannot be forced
        /// through this setting; any other value, e.g. 42, is returned unchanged.
        /// </summary>
        public int? RandomSeed
        {
            get
            {
                if (_setting != null && _setting.RandomSeed != 0)
                {
                    return _setting.RandomSeed;
                }

                return null;
            }
        }

        public bool Tutorial => _setting?.Tutorial ?? false;
        public bool StartGame => _setting?.StartGame ?? true;

        public string[] Boards => _setting?.Boards;
        public string[] LayoutKeys => _setting?.LayoutKeys;
        public string[] LayoutValues => _setting?.LayoutValues;

        /// <summary>
        /// Pairs LayoutKeys with LayoutValues by index, e.g. keys [a, b] and values [x, y] give (a,
        /// x), (b, y). LayoutValues must be at least as long as LayoutKeys or indexing throws, and
        /// extra values are ignored. With no keys it returns null rather than an empty sequence.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> Layout
        {
            get
            {
                List<KeyValuePair<string, string>> layout = null;
                if (LayoutKeys != null && LayoutKeys.Length != 0)
                {
                    layout = new List<KeyValuePair<string, string>>();
                    for (int i = 0; i < LayoutKeys.Length; i++)
                    {
                        var pair = new KeyValuePair<string, string>(LayoutKeys[i], LayoutValues[i]);
                        layout.Add(pair);
                    }
                }
                return layout;
            }
        }

        public string[] Spirits => _setting?.Spirits;
        public string[] SpiritsUsingProgression => _setting?.SpiritsUsingProgression;
        public string BlightCard => _setting?.BlightCard;
        public string Adversary => _setting?.Adversary;

        /// <summary>
        /// As with RandomSeed, a level of 0 is read as no level chosen and becomes null.
        /// </summary>
        public int? AdversaryLevel
        {
            get
            {
                if (_setting != null && _setting.AdversaryLevel != 0)
                {
                    return _setting.AdversaryLevel;
                }

                return null;
            }
        }

        public string Scenario => _setting?.Scenario;
        public PracticeModeType[] PracticeModes => _setting?.PracticeModes;

        // Story settings

        public string[] StackedMinorPowers => _setting?.StackedMinorPowers;
        public string[] StackedMajorPowers => _setting?.StackedMajorPowers;
        public string[] StackedInvaderCards => _setting?.StackedInvaderCards;
        public bool DiscardAllMinorPowers => _setting?.DiscardAllMinorPowers ?? false;
        public string[] PowersInHand => _setting?.PowersInHand;

        public ElementType[] InitialElements => _setting?.InitialElements;
        public int InitialEnergy => _setting?.InitialEnergy ?? 0;
        public int InitialFear => _setting?.InitialFear ?? 0;

        public string[] EarnedFearCards => _setting?.EarnedFearCards;
        public string[] StackedFearCards => _setting?.StackedFearCards;

        /// <summary>
        /// Only a positive level is returned; zero, a negative value or no setting gives null,
        /// because the lifted comparison is false when _setting is null.
        /// </summary>
        public int? InitialTerrorLevel
        {
            get
            {
                if (_setting?.InitialTerrorLevel > 0)
                {
                    return _setting?.InitialTerrorLevel;
                }

                return null;
            }
        }


    }
}
