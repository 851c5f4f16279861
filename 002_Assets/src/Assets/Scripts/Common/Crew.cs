/*
 * Defines the data a crafting recipe carries and the crew-related helpers around it. A recipe
 * lists the item demands it consumes, and it may have a jackpot that asks for crew. The jackpot
 * scores a crew member by taking the best average across alternative skill groups and then
 * applying any bonus the current gathering event gives for that crew. Owned crew register with and
 * leave the notification manager as serialization and deletion change them. The crew-count change
 * is queued until deserialization finishes.
 */
using System;
using static JsonSerializable;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using PiecewiseCurves;

public class CraftRecipe : ISerializable
{
    public RecipeDemand[]            demands;
    public string validityHash = null;

    
    /// <summary>
    /// A null jackpot means the recipe needs no crew, and RequiresCrew reads it that way.
    /// </summary>
    public Jackpot jackpot = null;         // we key off this to see if we use crew
    public class Jackpot : ISerializable
    {
        public List<Reward> reward;
        public List<string[]> skills;               // an array of alternates
        public Dictionary<string, float> trait_bonuses; // map from crew trait->multiplier

        public void Serialize( IStreamSerializer s )
        {
            s.SerializeList  ("reward", ref reward);
            SkillValue.SerializeSkillsArrays(s, ref skills);
            s.SerializeDictionary ("trait_bonuses", ref trait_bonuses);
        }

        
        /// <summary>
        /// Starts at 1 so that crew with no event entry are unchanged; only a symbol found in the
        /// current gather event's crew_bonuses replaces it.
        /// </summary>
        public float GetBonusMultiplier(Crew crew)
        {            
            float bonus = 1.0f;
            // get any event bonus
            if (Account.Instance.character.events != null && Account.Instance.character.events.Count > 0)
            {
                GameEvent evt = Account.Instance.character.GetCurrentEvent();

                var content = evt.content as GameEvent.GatherEventContent;

                if (content != null && content.crew_bonuses != null)
                {
                    var evtmultiplier = 1.0f;

                    // TryGetValue sets evtmultiplier to 0 on a miss, but bonus is assigned only
                    // when the lookup succeeds.
                    if (content.crew_bonuses.TryGetValue(crew.symbol, out evtmultiplier))
                        bonus = evtmultiplier;
                }
            }

            return bonus;
        }
        
        
        /// <summary>
        /// Each inner array is averaged and the highest average wins, so the bonus is applied after
        /// the choice. For example, alternates averaging 75 and 80 give 80, and an event bonus of
        /// 1.5 makes it 120. An empty skills list returns 0.
        /// </summary>
        public float CalcSkillValue(Crew crew)
        {
            if (crew == null) return 0.0f;

            float bestOption = 0.0f;
            // take the best average value across the alternates
            for (int i = 0; i < skills.Count; i++)
            {
                float option = 0.0f;
                for (int j = 0; j < skills[i].Length; j++)
                {
                    // Enum.Parse throws if a stored name is not a Skill member, so the serialized
                    // strings must match the enum names exactly, case included.
                    Skill skill = (Skill)Enum.Parse(typeof(Skill), skills[i][j]);
                    option += crew.GetSkillValue(skill, true);
                }

                bestOption = Mathf.Max(bestOption, option / skills[i].Length);
            }

            var bonus = GetBonusMultiplier(crew);

            if (bonus != 1.0f) 
                bestOption *= bonus;

            return bestOption;
        }

        /// <summary>
        /// Flattens every alternate into one list of distinct skills, in the order each first
        /// appears.
        /// </summary>
        public List<Skill> GetAllSkills()
        {
            List<Skill> allSkills = new List<Skill>();
            for (int i = 0; i < skills.Count; i++)
            {
                for (int j = 0; j < skills[i].Length; j++)
                {
                    Skill skill = (Skill)Enum.Parse(typeof(Skill), skills[i][j]);
                    if (!allSkills.Contains(skill))
                        allSkills.Add(skill);
                }
            }

            return allSkills;
        }

    }

    /// <summary>
    /// True whenever a jackpot is present, whatever it contains.
    /// </summary>
    public bool RequiresCrew { get {return jackpot != null; } }

    public void Serialize( IStreamSerializer s )
    {
        s.SerializeArray("demands", ref demands);
        s.Serialize<Jackpot>("jackpot", ref jackpot);
        s.Serialize("validity_hash", ref validityHash);
    }
}

public sealed class RecipeDemand : ISerializable
{


    public int              archetypeId;
    public int              count;

    public RecipeDemand()
    {
        archetypeId = count = 0;
    }

    public RecipeDemand( int archetypeId, int count )
    {
        this.archetypeId = archetypeId;
        this.count = count;
    }

    public void Serialize( IStreamSerializer s )
    {
        s.Serialize( "archetype_id",                ref archetypeId );
        s.Serialize( "count",                       ref count );
    }
}

public static class SkillUtil
{
    /// <summary>
    /// Holds Enum.GetNames output, which is ordered by underlying value.
    /// </summary>
    private static readonly string[] sSkillStrings;

    static SkillUtil()
    {
        sSkillStrings = Enum.GetNames( typeof( Skill ) );
    }

    /// <summary>
    /// The lookup indexes by the numeric value, so the name matches only while Skill's values run
    /// 0, 1, 2, … with no gaps.
    /// </summary>
    public static string     ToString( Skill skill )
    {
        int v = (int)skill;
        return sSkillStrings[v];
    }

    public static string     ToLocalizedName( Skill skill, bool useFull = false )
    {
        string symbol = ToString( skill );
        // The full name is a separate localization key made by adding "_full" to the enum name.
        if ( useFull )
            symbol += "_full";

        return LanguageManager.Get(symbol);
    }
}

public struct CrewLevelPair
{
    public Crew crew;
    public int level;

    public CrewLevelPair( Crew crew, int level )
    {
        this.crew = crew;
        this.level = level;
    }
}

public struct SkillEntry : IComparable<SkillEntry>
{
    public readonly Skill skill;
    public readonly float value;
    public readonly bool isCoreSkill;
    public readonly float proficiencyModifier;

    internal SkillEntry( Skill skill, float value )
    {
        this.skill = skill;
        this.value = value;
        this.isCoreSkill = false;
        this.proficiencyModifier = 0f;
    }

    // a skill with no proficiency range is its core alone; the proficiency's middle adds its share of the core
    internal SkillEntry( Skill skill, SkillValue skillValue ) : this( skill, skillValue.core )
    {
        this.isCoreSkill = skillValue.range_max == 0;
        // For example, core 100 with range 10–30 gives (10 + 30) / 2 / 100 = 0.2. A core of 0
        // yields 0 rather than dividing by zero.
        this.proficiencyModifier = skillValue.core > 0 ? ( skillValue.range_min + skillValue.range_max ) / 2f / skillValue.core : 0f;
    }

    public int CompareTo( SkillEntry other )
    {
        // Negated so that sorting a list of entries puts the highest value first.
        return -value.CompareTo(other.value);
    }
}

public sealed class OwnedCrew : Crew, NetMsg.IRootObject, IDeletable
{
    public event Action NotificationsChanged;

    public override bool IsOwned { get { return true; } }

    public OwnedCrew() { }

    public override void Serialize( IStreamSerializer s )
    {
        // Both flags are captured before base.Serialize overwrites the fields, because new crew
        // still have id 0 until then and the buy-back change can only be detected against the old
        // value.
        bool isNew = id == 0;
        bool wasInBuyBackState = inBuyBackState;

        base.Serialize(s);

        if ( isNew )
        {
            CrewNotificationManager.RegisterCrew(this);
        }
        else if ( inBuyBackState != wasInBuyBackState )
        {
            // Leaving buy-back re-registers the crew, and entering it deregisters them. Either way
            // the equipment demands are registered again afterwards.
            if ( !inBuyBackState )
                CrewNotificationManager.RegisterCrew(this);
            else
                CrewNotificationManager.DeregisterCrew(this, true);

            CrewNotificationManager.RegisterCrewDemands( this );
        }

        if ( isNew || inBuyBackState != wasInBuyBackState )
        {
            // Queued through AfterDeserialize so that listeners see the count only after the whole
            // message has been applied.
            NetMsg.AfterDeserialize( response => Character.DispatchCrewCountChanged() );
        }

        // Runs on every serialize, not only for new crew, so the object is reported as created
        // each time it is read.
        AfterLoad();
    }

    public void AfterLoad()
    {
        NetMsg.OnObjectCreated(this);
    }

    public override void AfterDelete()
    {
        // The base cleanup runs first; after it the object is removed from NetMsg and the
        // notification manager, a count change is queued, and the character is told of the
        // deletion.
        base.AfterDelete();

        NetMsg.OnObjectDeleted(this);

        CrewNotificationManager.DeregisterCrew(this, false);

        NetMsg.AfterDeserialize( response => Character.DispatchCrewCountChanged() );

        Account.Instance.character.DispatchCrewDeleted(this);
    }

    protected override void OnEquipmentDemandsChanged()
    {
        CrewNotificationManager.RegisterCrewDemands( this );
    }

    public void DispatchNotificationsChanged()
    {
        if ( NotificationsChanged != null )
            NotificationsChanged();
    }

    public string GetObjectTypeName() { return "crew"; }
}

public sealed class UnownedCrew : Crew
{
    public UnownedCrew() { }

}
