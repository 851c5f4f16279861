/*
 * Shows the balance, cap and refill timer of one ticket currency of the account's character, and
 * opens the exchange for that currency on click. Enabling updates the display at once, then starts
 * a coroutine that repeats the update each second. Disabling stops that coroutine.
 */
using System.Collections;
using UnityEngine;

public class TicketBalanceButton : MonoBehaviour
{
	public Currency currency = Currency.CadetTickets;

	public TMPro.TextMeshProUGUI totalEnergy;
	public TMPro.TextMeshProUGUI currentEnergy;
	public TMPro.TextMeshProUGUI timerText;

	public Color excessEnergyTextColor;
	public Color defaultEnergyTextColor;

	Coroutine _updateCoroutine;

	void OnEnable()
	{
		UpdateUI();
		_updateCoroutine = StartCoroutine(UpdateUIEverySecond());
	}

	void OnDisable()
	{
		if (_updateCoroutine != null)
		{
			StopCoroutine(_updateCoroutine);
			_updateCoroutine = null;
		}
	}

	/// <summary>
	/// Picks the character's ticket store for the chosen currency. Any currency other than PvP or
	/// event tickets reads the cadet tickets.
	/// </summary>
	Character.Tickets Tickets
	{
		get
		{
			Character character = Account.Instance.character;
			switch (currency)
			{
				case Currency.PvpTickets:
					return character.pvpTickets;
				case Currency.EventTickets:
					return character.eventTickets;
				default:
					return character.cadetTickets;
			}
		}
	}

	public void UpdateUI()
	{
		Character.Tickets tickets = Tickets;
		if (tickets == null)
		{
			currentEnergy.text = string.Empty;
			totalEnergy.text = string.Empty;
			return;
		}

		int balance = tickets.Balance;
		currentEnergy.text = balance.ToString();
		// At the cap or over it, such as 12 of 10, the count takes the excess color.
		currentEnergy.color = balance >= tickets.max ? excessEnergyTextColor : defaultEnergyTextColor;
		totalEnergy.text = "/" + tickets.max;
		if (timerText != null)
		{
			string timer = tickets.BuildTimerText();
			timerText.text = timer ?? string.Empty;
		}
	}

	public void OnClick()
	{
		PurchasePopupPanel.OpenExchange(currency, string.Empty);
	}

	IEnumerator UpdateUIEverySecond()
	{
		while (true)
		{
			UpdateUI();
			yield return Yielders.Seconds(1f);
		}
	}
}
