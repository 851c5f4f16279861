/*
 * Holds a list of item requirements read from JSON, each an archetype id and a count, and checks
 * them against a character's inventory through Utils.Satisfied.
 */
using System.Collections.Generic;

public class Demands : JsonSerializable.ISerializable {
    public sealed class Demand : JsonSerializable.ISerializable {
        public int archetypeId;
        public int count;

        public Demand() {
            archetypeId = count = 0;
        }

        public Demand(int archetypeId, int count) {
            this.archetypeId = archetypeId;
            this.count = count;
        }

        public void Serialize(JsonSerializable.IStreamSerializer s) {
            s.Serialize("archetype_id", ref archetypeId);
            s.Serialize("count", ref count);
        }
    }

    public static class Utils {
        public static bool Satisfied(Demands demands, Dictionary<int, int> offsets, Character character = null) {
            // offsets tracks how many of each archetype earlier demands have already claimed, so
            // repeated archetypes add up: with 4 items of archetype 7 and demands of 3 then 2, the
            // second check sees 4 - 3 = 1 < 2 and fails.
            offsets.Clear();

            character = character ?? Account.Instance.character;

            for (int i = 0; i < demands.Length; ++i) {
                int offset;
                offsets.TryGetValue(demands[i].archetypeId, out offset);

                if (character.GetItemCount(demands[i].archetypeId) - offset < demands[i].count) {
                    return false;
                }

                offsets[demands[i].archetypeId] = offset + demands[i].count;
            }

            return true;
        }
    }

    private Demand[] _demands;
    /// <summary>
    /// One dictionary is shared by every Demands instance, and Satisfied clears it at the start of
    /// each call.
    /// </summary>
    private static Dictionary<int, int> _satisfiedOffsetWorkBuffer = new Dictionary<int, int>();

    public Demands() {
    }

    public Demand this[int key] {
        get { return _demands[key]; }
    }

    /// <summary>
    /// An unread array counts as zero demands, which Satisfied reports as met.
    /// </summary>
    public int Length { get { return _demands == null ? 0 : _demands.Length; } }

    public bool Satisfied { get { return Utils.Satisfied(this, _satisfiedOffsetWorkBuffer); } }

    public void Serialize(JsonSerializable.IStreamSerializer s) {
        s.SerializeArray("demands", ref _demands);
    }
}
