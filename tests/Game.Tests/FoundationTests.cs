/*
 * Checks two engine-level pieces through EngineLoop's simulated time, with no server. StimPack is
 * read from server-style JSON, written back through JsonSerializable and read again. SceneFader's
 * fades are timed, including callbacks queued while paused.
 */
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class FoundationTests : EngineTest
	{
		[Fact]
		public void StimPackIsReadFromServerJsonAndWrittenBack()
		{
			var json = "{\"ends_in\": 60, \"energy_discount\": 25, \"nonpremium_currency_multiplier\": 1.5, \"crew_xp_multiplier\": 2}";
			var data = (IDictionary<string, object>)SmallerJSON.Json.Deserialize(Encoding.UTF8.GetBytes(json));
			var stim = new StimPack();
			JsonSerializable.Deserialize(stim, data);

			Assert.True(stim.IsActive);
			// energy_discount is a percentage: 25% of 40 is 10.
			Assert.Equal(10, stim.DiscountForEnergyCost(40));
			Assert.Equal(1.5f, stim.nonpremiumCurrencyMultiplier);

			var written = JsonSerializable.Serialize(stim);
			Assert.Equal(25L, System.Convert.ToInt64(written["energy_discount"]));
			var copy = new StimPack();
			JsonSerializable.Deserialize(copy, written);
			Assert.True(copy.IsActive);
			Assert.Equal(2f, copy.crewXpMultiplier);

			// 61 seconds passes the 60-second ends_in, so the pack expires and discounts nothing.
			EngineLoop.Run(61f);
			Assert.False(stim.IsActive);
			Assert.Equal(0, stim.DiscountForEnergyCost(40));
		}

		[Fact]
		public void SceneFaderIsCreatedOnRequestAndFadesOverFrames()
		{
			bool done = false;
			SceneFader.FadeOut(1f, Color.black, Ease.Linear, () => done = true);

			var fader = Object.FindObjectOfType<SceneFader>();
			Assert.NotNull(fader);
			var canvas = fader.GetComponent<Canvas>();
			var group = fader.GetComponent<CanvasGroup>();
			Assert.True(canvas.enabled);
			// FadeOut creates the fader on demand, with its canvas shown and alpha starting at 0.
			Assert.Equal(0f, group.alpha);

			EngineLoop.Run(0.5f);
			// Halfway through a linear one-second fade, alpha is near 0.5.
			Assert.InRange(group.alpha, 0.4f, 0.6f);
			Assert.False(done);

			// 0.5 plus 0.6 is 1.1 seconds, past the fade's end. The callback has run, the canvas
			// is hidden and alpha stays at 1.
			EngineLoop.Run(0.6f);
			Assert.True(done);
			Assert.False(canvas.enabled);
			Assert.Equal(1f, group.alpha);
		}

		[Fact]
		public void PausedSceneFaderSkipsQueuedFadesButTheLast()
		{
			var calls = new List<string>();
			SceneFader.SetPaused(true);
			SceneFader.FadeOut(0.2f, Color.black, Ease.Linear, () => calls.Add("first"));
			SceneFader.FadeIn(0.2f, Color.black, Ease.Linear, () => calls.Add("last"));
			EngineLoop.Run(0.5f);
			Assert.Empty(calls);

			SceneFader.SetPaused(false);
			// Unpausing runs the first queued fade's callback at once, before any time passes. The
			// last fade's callback follows within the next 0.3 seconds.
			Assert.Equal(new[] { "first" }, calls);
			EngineLoop.Run(0.3f);
			Assert.Equal(new[] { "first", "last" }, calls);
		}
	}
}
