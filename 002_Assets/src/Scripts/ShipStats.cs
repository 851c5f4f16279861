/*
 * Holds one ship type's settings as a ScriptableObject asset, which Ship reads through its stats
 * field. The AI values weight target scores. The effect values set when modifiers apply and how
 * long they last. The spawner values let a ship produce another card's ships at a tick interval,
 * optionally paying in hit points.
 */
using UnityEngine;

namespace Royale {
    [System.Serializable]
    [CreateAssetMenu(menuName = "AlvaTra/RoyaleShipStats")]
    public class ShipStats : ScriptableObject {

        [SerializeField]
        public ShipType type;

        [SerializeField]
        [Header("Life")]
        public Life life;

        [SerializeField]
        [Header("Movement")]
        public Movement movement;

        [SerializeField]
        [Header("Attack Stats")]
        public Attack attack;

        // AI Behaviour

        [SerializeField]
        [Header("AI Behaviour")]
        public int ai_defendRange;
        /// <summary>
        /// Multiplied by the threat level of the ship being scored, as is ai_aggroPriority; a
        /// priority of 2 against a threat of 3 scores 6.
        /// </summary>
        [SerializeField]
        public int ai_defendPriority;
        [SerializeField]
        public int ai_aggroRange;
        [SerializeField]
        public int ai_aggroPriority;
        /// <summary>
        /// The threat this ship poses, read by other ships when they score it.
        /// </summary>
        [SerializeField]
        public int ai_threatLevel;
        /// <summary>
        /// When true, each attack or self effect resets the ship's acceleration.
        /// </summary>
        [SerializeField]
        public bool attackStopMove = true;
        /// <summary>
        /// Score for the enemy station at any range. The default of 1 beats the zero starting
        /// score, so the station is chosen when nothing else scores higher.
        /// </summary>
        [SerializeField]
        public int ai_stationPriority = 1;

        // Effect Data

        [SerializeField]
        [Header("Effect")]
        public EffectMoment effectMoment;
        /// <summary>
        /// Duration handed to StatManager with each modifier record.
        /// </summary>
        [SerializeField]
        public int effectDuration;

        [SerializeField]
        [Header("Effect FX")]
        public GameObject endOfLifeFX;
        [SerializeField]
        public GameObject effectedShipFX;

        [SerializeField]
        [Header("Stat Modifiers")]
        public bool modifyAllyStats;
        [SerializeField]
        public Ship.StatModifiers allyStatModifiers;

        [SerializeField]
        [Space]
        public bool modifyEnemyStats;
        [SerializeField]
        public Ship.StatModifiers enemyStatModifiers;

        [SerializeField]
        [Header("Spawner")]
        public bool spawnShips;
        [SerializeField]
        public Card cardToSpawn;
        [SerializeField]
        public SpawnCost spawnCost;
        [SerializeField]
        public int spawnCostAmount; // hp
        /// <summary>
        /// Ticks counted between spawns; the default of 40 gives one spawn every 41 ticks.
        /// </summary>
        [SerializeField]
        public int spawnRate = 40;

    }
}
