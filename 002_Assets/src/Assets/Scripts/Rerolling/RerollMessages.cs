/*
 * Posts a crew reroll request. Crew IDs are joined with commas (IDs 4 and 9 give "4,9"; an empty
 * list gives an empty string) and sent with the rarity and the guarantee flag as string
 * parameters.
 */
using UnityEngine;
using System.Collections.Generic;

public static class RerollMessages
{
    public static void Reroll(List<Crew> crew, int rarity, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error, bool guarantee_crew = false)
    {
        string crewIds = string.Empty;
        for (int i = 0; i < crew.Count; ++i)
        {
            if (i > 0)
            {
                crewIds += ",";
            }
            crewIds += crew[i].id;
        }

        NetMsg.Post("crew_reroll/reroll_crew", success, error, new string[] { "crew_ids", crewIds, "rarity", rarity.ToString(), "guarantee_owned", guarantee_crew.ToString() });
    }
}
