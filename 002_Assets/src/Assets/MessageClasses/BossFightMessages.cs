/*
 * Requests refreshed boss-fight data: one status by id through boss_fight/refresh, or everything
 * at once through the general event/refresh path.
 */
using UnityEngine;

public static class BossFightMessages {
    public static void Refresh(int statusId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
        NetMsg.Get("boss_fight/refresh",
            success, error,
            "status_id", statusId.ToString());
    }

    public static void RefreshAll(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
        NetMsg.Get("event/refresh",
            success, error);
    }
}
