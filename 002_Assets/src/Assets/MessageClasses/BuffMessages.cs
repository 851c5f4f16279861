/*
 * Asks the server for changed buffs using a builder set up step by step; Send is called last,
 * after both callbacks are attached.
 */
using UnityEngine;

namespace Assets.AlvaTra.Scripts.UI.Messages {
    public class BuffMessages{
        public BuffMessages() {
        }

        public static void UpdateBuffs(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
            var builder = NetMsg.Get("buff/buff_changed");
            builder.OnSuccess(success);
            builder.OnError(error);
            builder.Send();
        }
    }
}
