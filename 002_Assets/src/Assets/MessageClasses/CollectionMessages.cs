/*
 * Posts collection requests: one recalculates all collections, and the other two claim a milestone
 * or fetch info for a single collection. Both per-collection calls send the id under type_id, so
 * 12 is sent as "12", and even the info fetch uses Post.
 */
using UnityEngine;

namespace Assets.AlvaTra.Scripts.UI.Messages {
    public static class CollectionMessages{
        public static void CalculateCollections(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
            NetMsg.Post("cryo_collections/calculate_collections", success, error);
        }

        public static void ClaimMilestone(int collection_id, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
            NetMsg.Post("cryo_collections/claim_milestone", success, error,
                "type_id", collection_id.ToString()
                );
        }

        public static void GetCollectionInfo(int collection_id, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
            NetMsg.Post("cryo_collections/get_collection_info", success, error,
                "type_id", collection_id.ToString()
                );
        }
    }
}
