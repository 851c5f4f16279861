/*
 * Holds a skill's core value and its min–max range, and builds one such value per skill from
 * server stat ids. FromIds maps each stat-description id to a (skill, stat) pair and adds the
 * amount into that skill's entry. SerializeSkillsArrays converts between comma-joined strings on
 * the wire and string arrays in memory.
 */
using System;
using static JsonSerializable;
using System.Collections.Generic;

public class SkillValue : JsonSerializable.ISerializable {
  public int core;
  public int range_min;
  public int range_max;

  public SkillValue() { }

  public void Serialize(IStreamSerializer s) {
    s.Serialize("core", ref core);
    s.Serialize("range_min", ref range_min);
    s.Serialize("range_max", ref range_max);
  }

  public SkillValue DeepCopy() {
    // The member-wise clone copies all three ints, so the copy shares no state with the original.
    return (SkillValue)this.MemberwiseClone();
  }

  public static Dictionary<Skill, SkillValue> FromIds(Dictionary<string, int> byStringIds) {
    var byIds = new Dictionary<int, int>();
    foreach (KeyValuePair<string, int> idToDataMap in byStringIds) {
      // int.Parse throws on a non-numeric key. Two keys that parse to the same number, such as "7"
      // and "07", make Add throw.
      byIds.Add(int.Parse(idToDataMap.Key), idToDataMap.Value);
    }
    return FromIds(byIds);
  }

  public static Dictionary<Skill, SkillValue> FromIds(Dictionary<int, int> byIds) {
    var skills = new Dictionary<Skill, SkillValue>();
    foreach (KeyValuePair<int, int> pair in byIds) {
      ConfigFromServer.StatsConfig.StatDescription desc;
      // Ids with no stat description are skipped. Example: id 10 maps to (S, core) with 50 and id
      // 11 maps to (S, range_min) with 20; together they give one entry for S with core 50 and
      // range_min 20.
      if (ConfigFromServer.Instance.statsConfig.statDescriptions.TryGetValue(pair.Key, out desc)) {
        SkillValue value;
        if (!skills.TryGetValue(desc.skill, out value)) {
          value = new SkillValue();
          skills.Add(desc.skill, value);
        }
        value.Add(desc.stat, pair.Value);
      }
    }
    return skills;
  }

  public void Add(Stat stat, int value) {
    // Stat values other than these three are ignored.
    switch (stat) {
    case Stat.core: core += value; break;
    case Stat.range_min: range_min += value; break;
    case Stat.range_max: range_max += value; break;
    }
  }

  //IMPORTANT: turns arrays of skill func strings into arrays of skill strings
  public static void SerializeSkillsArrays(IStreamSerializer s, ref List<string[]> skills) {
    if (s.isLoading) {
      string[] skillsJoined = null;
      // Each joined string is split on commas, so "a,b" becomes {"a","b"}. Skills is left
      // untouched when the key is absent or its value is null.
      if (s.SerializeArray("skills", ref skillsJoined) && skillsJoined != null) {
        skills = new List<string[]>();
        for (var i = 0; i < skillsJoined.Length; i++) {
            skills.Add(skillsJoined[i].Split(','));
        }
      }
    }

    if (s.isSaving) {
      string[] skillsJoined = new string[skills.Count];
      for (int i = 0; i < skills.Count; i++) {
          skillsJoined[i] = string.Join(",", skills[i]);
      }
      s.SerializeArray("skills", ref skillsJoined);
    }
  }
}
