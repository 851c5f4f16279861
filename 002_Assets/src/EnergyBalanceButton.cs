/*
 * Shows the character's energy balance and, after a slash, its maximum, colouring the balance once
 * it reaches or exceeds the maximum. While enabled it refreshes on the character's
 * EnergyDataUpdated event and once a second through a coroutine. OnDisable removes both.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class EnergyBalanceButton : MonoBehaviour
{
    public TMPro.TextMeshProUGUI totalEnergy;
    public TMPro.TextMeshProUGUI currentEnergy;

    public Color excessEnergyTextColor;
    public Color defaultEnergyTextColor;

    private int _currentEnergy;
    private int _totalEnergy;

    private Coroutine _updateCoroutine;
    
    private void OnEnable()
    {
        Character character = Account.Instance.character;
        character.EnergyDataUpdated += UpdateEnergyUI;
        _currentEnergy = _totalEnergy = 0;
        UpdateEnergyUI();
        _updateCoroutine = StartCoroutine(UpdateEnergyUIEverySecond());
    }

    private void OnDisable()
    {
        if(Account.Instance.character != null)
        {
            Account.Instance.character.EnergyDataUpdated -= UpdateEnergyUI;
        }

        if(_updateCoroutine != null)
        {
            StopCoroutine(_updateCoroutine);
            _updateCoroutine = null;
        }
    }

    public void UpdateEnergyUI()
    {
        Character character = Account.Instance.character;

        // Rewrites the balance when it has changed or when the label no longer shows the cached
        // value.
        if(_currentEnergy != character.energy.Balance || currentEnergy.text != _currentEnergy.ToString())
        {
            _currentEnergy = character.energy.Balance;
            currentEnergy.text = _currentEnergy.ToString();
            currentEnergy.color = (_currentEnergy >= character.energy.max ? excessEnergyTextColor : defaultEnergyTextColor);
        }

        if(_totalEnergy != character.energy.max)
        {
            _totalEnergy = character.energy.max;
            totalEnergy.text = "/" + _totalEnergy;
        }
    }

    public void OnClick()
    {
        PurchasePopupPanel.OpenExchange(Currency.Energy, string.Empty);
    }

    IEnumerator UpdateEnergyUIEverySecond()
    {
        while(true)
        {
            UpdateEnergyUI();
            // Loops until OnDisable stops the coroutine or the object is disabled.
            yield return Yielders.Seconds(1f);
        }
    }
}
