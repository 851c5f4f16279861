using System;
using UnityEngine;

namespace Assets.AlvaTra.Scripts.Utility.YieldInstructions
{
	// Sends one request at once and waits until its answer or its error has come.
	public class WaitForNetMessage : CustomYieldInstruction
	{
		private bool _answered;

		public WaitForNetMessage(Action<NetMsg.CallbackDelegate, NetMsg.CallbackDelegate> send, Action onSuccess)
		{
			send(response =>
			{
				_answered = true;
				if (onSuccess != null)
				{
					onSuccess();
				}
			}, response => _answered = true);
		}

		public override bool keepWaiting
		{
			get { return !_answered; }
		}
	}
}
