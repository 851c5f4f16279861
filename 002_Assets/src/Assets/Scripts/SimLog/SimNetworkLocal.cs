/*
 * A network over a room created locally with a random numeric seed. In replay mode, join, send and
 * heard skip the room's client handling, and Restore supplies the client id.
 */
namespace SimLog
{
	// A replay watches a restored log: it neither joins the room's game nor sends.
	public class SimNetworkLocal : SimNetwork
	{
		private readonly bool _replay;
		private string _replayClientId = string.Empty;

		public SimNetworkLocal(bool replay)
		{
			_replay = replay;
			room = new SimRoom("local", UnityEngine.Random.Range(0, int.MaxValue).ToString());
		}

		public override string Join(int ticksPerSecond, int inputDelay)
		{
			if (!_replay)
			{
				return base.Join(ticksPerSecond, inputDelay);
			}
			// A replay starts the room at the restored tick rate when it has one, otherwise at the
			// requested rate. It answers with the snapshot's client id, which is empty before any
			// Restore.
			room.Start(room.TicksPerSecond > 0 ? room.TicksPerSecond : ticksPerSecond, inputDelay);
			return _replayClientId;
		}

		public override void Send(string clientId, string type, string json)
		{
			if (!_replay)
			{
				base.Send(clientId, type, json);
			}
		}

		public override void Heard(string clientId)
		{
			if (!_replay)
			{
				base.Heard(clientId);
			}
		}

		public override void Restore(Snapshot snapshot)
		{
			base.Restore(snapshot);
			_replayClientId = snapshot.clientId;
		}
	}
}
