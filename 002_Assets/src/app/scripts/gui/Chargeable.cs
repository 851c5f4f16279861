/*
 * Models a currency that regenerates over time. Serialize turns the server's elapsed seconds into
 * a local basis time, and every other property derives the balance and timers from the time
 * elapsed since that basis, using rate seconds per unit. When max is positive the balance is
 * capped at max unless overflow is positive; when max is zero or below it grows without a cap.
 */
using DisruptorUtils;
using static JsonSerializable;
using System;
using UnityEngine;

public class Chargeable : ISerializable
{
    private string currencyType;
    /// <summary>
    /// Returns -1 as a sentinel when no basis was set.
    /// </summary>
    private int SecondsFromBasis
    {
        get
        {
            if (_basisTime == DateTime.MinValue)
            {
                return -1;
            }

            return (int)DateTime.Now.Subtract(_basisTime).TotalSeconds;
        }
    }

    /// <summary>
    /// Example: with max 5 and rate 60, 150 elapsed seconds give 150 / 60 = 2. An unset basis
    /// counts as full, and any positive overflow stacks on top of max.
    /// </summary>
    public int Balance
    {
        get
        {
            if (max > 0)
            {
                if (overflow > 0)
                {
                    return overflow + max;
                }

                int seconds = SecondsFromBasis;
                if (seconds == -1)
                {
                    return max;
                }

                int balance = seconds / rate;
               
                if (balance >= max)
                {
                    return max;
                }

                return balance;
            }

            // For an unset basis, -1 / rate truncates to 0 when rate is above 1.
            return overflow + SecondsFromBasis/rate;
        }
    }

    private DateTime _basisTime;

    public int max;
    public int rate;

    public int overflow;

    /// <summary>
    /// Only the "intel" currency has mappings; other types log an error and return an empty key.
    /// </summary>
    private string GetCurrencyLocalizedKey(string key)
    {
        string newKey = string.Empty;

        switch (currencyType)
        {
            case "intel":
                switch (key)
                {
                    case "ChargeableReplenishMessage":
                        newKey = "IntelReplenishMessage";
                        break;

                    case "ChargeableFullMessage":
                        newKey = "IntelFullMessage";
                        break;
                }

                break;

            default:
                Debug.LogError("Unknown Chargeable type");
                break;
        }

        return newKey;
    }
    
    /// <summary>
    /// Uses the replenish message with the next-unit and completion times while a capped balance is
    /// below max, and the full message otherwise.
    /// </summary>
    private string BuildTimerText()
    {
        if (Balance < max && max > 0)
        {
            return LanguageManager.Get(GetCurrencyLocalizedKey("ChargeableReplenishMessage"), Timestamp.FormatSecondsFromNow(SecondsToNextRegeneration), Timestamp.FormatSecondsFromNow(SecondsToRegenerationCompletion));
        }
        else
        {
            return LanguageManager.Get(GetCurrencyLocalizedKey("ChargeableFullMessage"));
        }
    }

    public bool Regenerating
    {
        get { return Balance < max || max <= 0; }
    }

    /// <summary>
    /// Example: with rate 60 and 150 elapsed seconds, 60 - 30 = 30 seconds remain.
    /// </summary>
    public int SecondsToNextRegeneration
    {
        get { return rate - (SecondsFromBasis % rate); }
    }

    /// <summary>
    /// Example: with max 5, balance 2, rate 60 and 30 seconds to the next unit, the result is 30 +
    /// 2 × 60 = 150. It returns -1 when uncapped.
    /// </summary>
    public int SecondsToRegenerationCompletion
    {
        get
        {
            if (max > 0)
            {
                int seconds = SecondsToNextRegeneration;
                int increments = max - Balance;
                if (increments > 1)
                {
                    seconds += (increments - 1) * rate;
                }

                return seconds;
            }
            else
            {
                return -1;
            }
        }
    }

    #region Serialization

    public virtual void Serialize( IStreamSerializer s )
    {
        s.Serialize("currency", ref currencyType);
        s.Serialize("max", ref max);
        s.Serialize("rate", ref rate);

        float seconds = -1;
        // The basis is set only when the key is present, and it is placed so that now minus the
        // basis equals the server's elapsed seconds; -1 marks no basis.
        if (s.Serialize("seconds_from_basis", ref seconds))
        {
            _basisTime = seconds == -1 ? DateTime.MinValue : DateTime.Now.AddSeconds(-seconds);
        }

        s.Serialize("overflow", ref overflow);
    }

    #endregion
}
