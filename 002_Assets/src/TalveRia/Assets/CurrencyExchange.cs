using System;
using static JsonSerializable;

public sealed class CurrencyExchange : ISerializable
{
	public struct Prediction
	{
		public Cost source;
		public Cost target;

		public int exchangesNeeded;

		public int exchangesToday;
		public int exchangeLimit;
		
		/// <summary>
		/// A limit of -1, the default, means no limit.
		/// </summary>
		public bool HasLimit { get { return exchangeLimit >= 0; } }
		/// <summary>
		/// Reaching the limit exactly is allowed. Only exceeding it counts as over.
		/// </summary>
		public bool OverLimit { get { return HasLimit && (exchangesNeeded + exchangesToday) > exchangeLimit; } }
	}
	
	public int id;
	public int amount;
	public int bonus;
	public Currency output;
	public Currency input;
	public int[] schedule;
	public int exchangesToday;

	public int AmountPlusBonus { get { return amount + bonus; } }

	public int limit = -1;

	public CurrencyExchange()
	{
	}
	
	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("id", ref id);
		s.Serialize("bonus", ref bonus);
		s.Serialize("amount", ref amount);
		s.Serialize("limit", ref limit);
		s.SerializeEnum("output", ref output);
		s.SerializeEnum("input", ref input);
		s.SerializeArray("schedule", ref schedule);
		s.Serialize("exchanges_today", ref exchangesToday);
	}
	
	public Prediction PredictExchange(Cost cost)
	{
		// This is the shortfall against the current balance. Zero or less means no exchange is
		// needed.
		int remainder = cost.Amount - Account.Instance.GetCurrency(cost.Currency);
		int input = 0;
		int filled = AmountPlusBonus;
		int loops = 0;
		// The price index starts at today's exchange count and is capped at the last entry, which
		// then repeats. With schedule {10,20,40}, one exchange today and three needed, the input
		// is 20+40+40=100.
		int timesRun = Math.Min(exchangesToday , schedule.Length - 1);

		// we need to exchange to fill the target
		while(remainder > 0)
		{
			// move the remaining cost to the next exchange
			remainder -= filled;

			// sum up the total input cost
			input += schedule[timesRun];

			// remember how many loops it took to fill the target
			loops++;

			// advance the index into the schedule but dunt go past the end of the schedule
			timesRun = Math.Min(timesRun + 1, schedule.Length - 1);
		}

		// Exchanges come in whole units, so the target can exceed the cost. A shortfall of 250
		// with AmountPlusBonus of 100 gives 3 exchanges and a target of 300.
		return new Prediction {
			target = new Cost(filled * loops, cost.Currency),
			source = new Cost(input, this.input),
			exchangesNeeded = loops,
			exchangesToday = this.exchangesToday,
			exchangeLimit = this.limit
		};
	}

	public Prediction ExchangeRate(int numExchanges)
	{
		int filled = AmountPlusBonus;
		int input = 0;
		int remainder = numExchanges;
		int timesRun = Math.Min(exchangesToday , schedule.Length - 1);

		// we need to exchange to fill the target
		for(;remainder > 0; --remainder)
		{
			// sum up the total input cost
			input += schedule[timesRun];

			// advance the index into the schedule but dunt go past the end of the schedule
			timesRun = Math.Min(timesRun + 1, schedule.Length - 1);
		}

		return new Prediction {
			target = new Cost(filled * numExchanges, output),
			source = new Cost(input, this.input),
			exchangesNeeded = numExchanges,
			exchangesToday = this.exchangesToday,
			exchangeLimit = this.limit
		};
	}
}
