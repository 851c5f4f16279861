/*
 * Holds one shuttle adventure from the server and ties its shuttles to it. Serialize reads or
 * writes the fields and points each shuttle back at this adventure. It then runs AfterLoad and
 * raises the character's shuttles-changed event.
 */
using static JsonSerializable;
using System.Collections.Generic;

public class ShuttleAdventure : NetMsg.RootObject, JsonSerializable.ISerializable {
  public int id;
  public string symbol;
  public string name;
  public int factionId;

  public int token_archetype_id;

  public float challenge_rating;
  public int completesInSeconds;
  public float x;
  public float y;

  public List<Shuttle> shuttles;

  public void Serialize(IStreamSerializer s) {
    s.Serialize("id", ref id);
    s.Serialize("symbol", ref symbol);
    s.Serialize("name", ref name);
    s.Serialize("faction_id", ref factionId);
    s.Serialize("token_archetype_id", ref token_archetype_id);

    s.Serialize("challenge_rating", ref challenge_rating);
    s.Serialize("completes_in_seconds", ref completesInSeconds);
    s.Serialize("x", ref x);
    s.Serialize("y", ref y);

    // SetAdventure runs only when SerializeList reports the list was handled. It lets each shuttle
    // run any notification update it had to defer while it had no adventure.
    if (s.SerializeList("shuttles", ref shuttles)) {
      for (int i = 0; i < shuttles.Count; i++) {
        Shuttle shuttle = shuttles[i];
        shuttle.SetAdventure(this);
      }
    }

    AfterLoad();

    Character.DispatchShuttlesChangedEvent();
  }

  public override string GetObjectTypeName() {
    return "shuttle_adventure";
  }

  /// <summary>
  /// Sums Quantity over every item whose archetype matches token_archetype_id, so stacks of 3 and 5
  /// give 8. No match gives 0.
  /// </summary>
  public int GetTokenCount() {
    int count = 0;
    List<Item> items = Account.Instance.character.items;
    for (int i = 0; i < items.Count; i++) {
      Item item = items[i];
      if (item.ArchetypeId == token_archetype_id)
        count += item.Quantity;
    }
    return count;
  }

  /// <summary>
  /// Returns null when the character has no faction with this factionId, because List.Find yields
  /// the default.
  /// </summary>
  public Faction GetFaction() {
    var faction = Account.Instance.character.factions.Find(faction1 => faction1.id == this.factionId);
    return faction;
  }
}
