/*
 * A collection record from the server. Traits and extra_crew archetype ids decide which crew
 * belong to it, and progress compared with the current milestone goal decides whether it can be
 * claimed. CollectionSorter puts claimable collections first, ordered by name, and collections
 * with a goal of 0 last. The rest follow by descending progress, then by name. The crew list, its
 * count and TotalCrewOwned are not serialized; callers set them through SetCrewList and the
 * property.
 */
using System.Collections.Generic;
using static JsonSerializable;

public class CryoCollection : NetMsg.RootObject, ISerializable {
    public long id;
    public int typeId;
    public string name;
    public string description;
    public int progress;
    public List<string> traits;
    public List<int> extra_crew;
    public int claimable_milestone_index;
    public CryostasisMilestone currentMilestone;
    private int totalCrewOwned;
    private int totalCollectionCrew;
    public string image;
    private List<Crew> crewInCollection;

    public int TotalCrewOwned{
        get
        {
            return totalCrewOwned;
        }
        set
        {
            totalCrewOwned = value;
        }
    }

    public int TotalCollectionCrew{
        get{
            return totalCollectionCrew;
        }
    }

    public List<Crew> CrewInCollection{
        get{
            return crewInCollection;
        }
    }

    public bool claimable {
        get {
            // A goal of 0 is never claimable, whatever the progress.
            if (currentMilestone.goal == 0)
                return false;
            return progress >= currentMilestone.goal;
        }
    }

    public void Serialize(IStreamSerializer s) {
        s.Serialize("id", ref id);
        s.Serialize("type_id", ref typeId);
        s.Serialize("name", ref name);
        s.Serialize("image", ref image);
        s.Serialize("description", ref description);
        s.Serialize("progress", ref progress);
        s.SerializeList("traits", ref traits);
        s.SerializeList("extra_crew", ref extra_crew);
        s.Serialize("claimable_milestone_index", ref claimable_milestone_index);
        s.Serialize("milestone", ref currentMilestone);
    }

    public override string GetObjectTypeName() {
        return "collection";
    }

    public override string ToString() {
        string ToString = string.Empty;
        ToString += "Name: " + name + "\n";
        foreach (string eachTrait in traits) {
            ToString += "Trait: " + eachTrait + "\n";
        }
        foreach (int eachCrew in extra_crew) {
            ToString += "Crew: " + eachCrew + "\n";
        }
        ToString += "Type ID: " + typeId + "\n";
        ToString += "Description: " + description + "\n";
        ToString += "Current Claimable Milestone: " + claimable_milestone_index + "\n";
        ToString += "Current Goal: " + currentMilestone.goal + "\n";
        ToString += "Current Progress: " + progress + "\n";
        foreach (Reward eachReward in currentMilestone.rewards) {
            ToString += "Reward: " + eachReward.name + "\n";
            ToString += "Quantity: " + eachReward.quantity + "\n";
        }

        ToString += "BUFFS: WAITING IMPLEMENTATION" + '\n';
        ToString += "=============\n";

        return ToString;
    }

    /// <summary>
    /// Membership is either a matching trait or the crew's archetype id listed in extra_crew.
    /// </summary>
    public bool InCollection(Crew crew) {
        for (int i = 0; i < traits.Count; ++i) {
            if (crew.HasTrait(traits[i])) {
                return true;
            }
        }

        if (extra_crew.Contains(crew.archetypeId)) {
            return true;
        }

        return false;
    }

    public void SetCrewList(List<Crew> cList){
        crewInCollection = new List<Crew>();
        // Stores the caller's list itself, so later changes to cList appear here.
        // totalCollectionCrew is fixed at the count at call time.
        crewInCollection = cList;
        totalCollectionCrew = cList.Count;
    }

    public static int CollectionSorter(CryoCollection c1, CryoCollection c2) {
        // Example: if only c2 is claimable the result is 1, so c2 sorts first. If both are
        // claimable, names decide.
        if (c1.claimable && c2.claimable)
            return c1.name.CompareTo(c2.name);
        else if (c1.claimable)
            return -1;
        else if (c2.claimable)
            return 1;
        
        int maxComp = SortByMaxLevel(c1, c2);
        if (maxComp != 0)
            return maxComp;

        return SortByProgressThenName(c1, c2);
    }

    private static int SortByMaxLevel(CryoCollection c1, CryoCollection c2) {
        if (c1.currentMilestone.goal == 0 && c2.currentMilestone.goal == 0) {
            return c1.name.CompareTo(c2.name);
        }
        if (c1.currentMilestone.goal == 0) {
            return 1;
        }
        if (c2.currentMilestone.goal == 0) {
            return -1;
        }
        // Returns 0 when both goals are nonzero, letting CollectionSorter fall through to
        // progress.
        return 0;
    }

    private static int SortByProgressThenName(CryoCollection c1, CryoCollection c2) {
        // Arguments are swapped so higher progress sorts first. Example: c1 progress 3 and c2
        // progress 7 give 1, putting c2 ahead.
        int progress = c2.progress.CompareTo(c1.progress);
        if (progress != 0)
            return progress;
        return c1.name.CompareTo(c2.name);
    }
}
