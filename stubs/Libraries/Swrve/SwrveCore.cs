// Stands in for the Swrve SDK (SwrveCore): the analytics calls the game makes: the user, user properties, named events and in-app purchases. No Swrve server is on this machine: the events are queued as the SDK queues them before a send, and go no further.
using System.Collections.Generic;

public static class SwrveCore
{
	public class QueuedEvent
	{
		public string name;
		public Dictionary<string, string> payload;
	}

	const int MaxQueued = 500;

	static readonly List<QueuedEvent> sQueue = new List<QueuedEvent>();

	public static IList<QueuedEvent> queuedEvents
	{
		get { return sQueue; }
	}

	static void Queue(string name, Dictionary<string, string> payload)
	{
		if (sQueue.Count >= MaxQueued)
		{
			sQueue.RemoveAt(0);
		}
		sQueue.Add(new QueuedEvent { name = name, payload = payload ?? new Dictionary<string, string>() });
	}

	public static string userId { get; private set; }

	public static void Init(string appUserId)
	{
		userId = appUserId;
	}

	public static void UserUpdate(Dictionary<string, string> attributes)
	{
		Queue("user", attributes);
	}

	public static void NamedEvent(string name, Dictionary<string, string> payload = null)
	{
		Queue(name, payload);
	}

	public static void SendIAP(string productId, double productPrice, string currency, string listing, int quantity, string receipt, string transactionId)
	{
		Queue("iap", new Dictionary<string, string>
		{
			{ "product_id", productId },
			{ "price", productPrice.ToString(System.Globalization.CultureInfo.InvariantCulture) },
			{ "currency", currency },
			{ "listing", listing },
			{ "quantity", quantity.ToString() },
			{ "receipt", receipt },
			{ "transaction_id", transactionId }
		});
	}
}
