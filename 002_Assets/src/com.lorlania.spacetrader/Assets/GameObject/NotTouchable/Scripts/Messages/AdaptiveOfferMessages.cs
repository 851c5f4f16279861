/*
 * Requests "adaptive_offers/get_offer" through NetMsg.Get; both callbacks are optional and default
 * to null.
 */
using UnityEngine;

namespace DBUtils
{
    public static class AdaptiveOfferMessages
    {
        public static void GetOffer(NetMsg.CallbackDelegate success = null, NetMsg.CallbackDelegate error = null)
        {
            NetMsg.Get("adaptive_offers/get_offer", success, error);
        }
    }
}
