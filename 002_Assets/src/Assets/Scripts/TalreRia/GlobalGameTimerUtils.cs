/*
 * Runs a persistent timer object that fires a handler at each global daily reset.
 * StartDailyRefreshTimer asks the server for the "global_daily_reset" timer and starts a coroutine
 * that checks the returned countdown once a second. When the countdown completes, the coroutine
 * stops itself, runs the handler and requests the next timer. Only one refresh coroutine is kept,
 * because each start cancels the previous one first.
 */
using System;
using UnityEngine;
using System.Collections;

namespace TalreRia
{
	using static JsonSerializable;

//*****************************************************
	public sealed class GlobalGameTimerResponse : ISerializable
	{
		public GlobalGameTimer	timer;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize<GlobalGameTimer>("global_timer", ref timer);
		}
	}

//*****************************************************
	public sealed class GlobalGameTimer : ISerializable
	{
		public string 	name;
		public long 	millisecsUTC;
		public Timestamp 	secsTillFire;
		public long 	secsInPeriod;

		/// <summary>
		/// Reads "nextFire" into millisecsUTC and "secsTillFire" through the Timestamp helper.
		/// secsTillFire is the value RefreshInSecs polls.
		/// </summary>
		public void Serialize(IStreamSerializer s)
		{
			s.Serialize ("name", ref name);
			s.Serialize ("nextFire", ref millisecsUTC);
			s.SerializeTimestamp ("secsTillFire", ref secsTillFire);
			s.Serialize ("nextFire", ref millisecsUTC);
		}
	}

//*****************************************************
		public class GlobalGameTimerUtils : MonoBehaviour
		{
			static GlobalGameTimerUtils sInstance = null;

			/// <summary>
			/// Created lazily on first access and kept across scene loads by DontDestroyOnLoad, so
			/// the daily check keeps running when scenes change.
			/// </summary>
			public static GlobalGameTimerUtils Instance
			{
				get
				{
					if(sInstance == null)
					{
						sInstance = new GameObject("GlobalGameTimerUtils").AddComponent<GlobalGameTimerUtils>();
						DontDestroyOnLoad(sInstance.gameObject);
					}

					return sInstance;
				}
			}

			Coroutine _refreshCoroutine;
			bool checkRunning = false;
			
		public void StartDailyRefreshTimer(Action refreshHandler)
		{
            // Cancelling first stops two coroutines from polling and firing the handler twice.
            CancelRefreshCoroutine();
		
			GameTimerMessages.GetTimer ("global_daily_reset", 
				                            (NetMsg.Response response) => 
			                                {
												GlobalGameTimerResponse tr = new GlobalGameTimerResponse();
                                                response.DeserializeInto(tr);

												// The flag must be set before the coroutine starts,
												// or its loop would exit at once.
												checkRunning= true;
                                                _refreshCoroutine = StartCoroutine(RefreshInSecs(tr.timer.secsTillFire, refreshHandler));
		                                    	}, null);
		}

        void CancelRefreshCoroutine()
        {
            if (_refreshCoroutine !=null)
            {
                StopCoroutine(_refreshCoroutine);
				checkRunning= false;
                _refreshCoroutine = null;
            }
        }

	    /// <summary>
	    /// Polls once a second instead of waiting the full duration, so completion is judged by the
	    /// Timestamp itself. The handler therefore runs up to a second after the reset.
	    /// </summary>
	    IEnumerator RefreshInSecs(Timestamp seconds, Action refreshHandler)
	    {
			while( checkRunning ) {
				yield return Yielders.Seconds (1.0f);

				if (seconds.IsComplete) {
	                CancelRefreshCoroutine();
	                refreshHandler();
					StartDailyRefreshTimer(refreshHandler);
				}
			}
	    }
    }
}
