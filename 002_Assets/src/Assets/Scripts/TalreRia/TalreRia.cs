/*
 * Holds platform-level server configuration. Config gathers realm, commerce settings and
 * notification definitions keyed by symbol; NotificationDef schedules a local or in-game
 * notification from its settings; PlayerEnvironment carries feature flags and tuning values for
 * the client. The static NotificationDef.TryNotify reads definitions from
 * ConfigFromServer.Instance.platform, so that configuration must be loaded before notifications
 * are requested. PlayerEnvironment.Serialize also has a UI side effect: it shows server
 * environment info through GameInit when the data asks for it.
 */
using System;
using System.Collections.Generic;
using TalreRia;
using static JsonSerializable;

namespace TalreRia
{
	public sealed class Config : JsonSerializable.ISerializable
	{
		public Realm realm;
		public CommerceConfig commerce;
		public Dictionary<string, TalreRia.NotificationDef> notificationDefs;
		public void Serialize(IStreamSerializer s)
		{
			s.Serialize<Realm>("realm", ref this.realm);
			s.Serialize<CommerceConfig>("commerce", ref this.commerce);
			// Definitions arrive as a list and are re-indexed by symbol into a fresh dictionary on
			// every Serialize, replacing any earlier one.
			List<TalreRia.NotificationDef> __NotificationDefsItems = new List<TalreRia.NotificationDef>();
			this.notificationDefs = new Dictionary<string, TalreRia.NotificationDef>();
			s.SerializeList<List<TalreRia.NotificationDef>>("notification_defs", ref __NotificationDefsItems);
			for (int i = 0; i < __NotificationDefsItems.Count; i++) {
				// Dictionary.Add throws on a duplicate or null symbol, which stops the loop.
				this.notificationDefs.Add(__NotificationDefsItems[i].symbol, __NotificationDefsItems[i]);
			}
		}
	}
}

namespace TalreRia
{
	public sealed class NotificationDef : JsonSerializable.ISerializable
	{
		public string symbol;
		public string noteId;
		public string type;
		public int trackingId;
		public string title;
		public string message;
		public bool enabled;
		public bool restrictTime;
		/// <summary>
		/// Components of the default delay that timeSpan adds together.
		/// </summary>
		public int days;
		public int hours;
		public int minutes;
		public int seconds;
		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("symbol", ref this.symbol);
			s.Serialize("note_id", ref this.noteId);
			s.Serialize("type", ref this.type);
			s.Serialize("tracking_id", ref this.trackingId);
			s.Serialize("title", ref this.title);
			s.Serialize("message", ref this.message);
			s.Serialize("enabled", ref this.enabled);
			s.Serialize("restrict_time", ref this.restrictTime);
			s.Serialize("days", ref this.days);
			s.Serialize("hours", ref this.hours);
			s.Serialize("minutes", ref this.minutes);
			s.Serialize("seconds", ref this.seconds);
		}
		/// <summary>
		/// Only positive components are added, so zero and negative values are ignored; e.g. days
		/// 1, hours 2, minutes 0, seconds 30 gives 1 day 2 hours 30 seconds.
		/// </summary>
		public TimeSpan timeSpan()
		{
			TimeSpan span = new TimeSpan(0L);
			if (this.days > 0)
			{
				span = span.Add(TimeSpan.FromDays((double)this.days));
			}
			if (this.hours > 0)
			{
				span = span.Add(TimeSpan.FromHours((double)this.hours));
			}
			if (this.minutes > 0)
			{
				span = span.Add(TimeSpan.FromMinutes((double)this.minutes));
			}
			if (this.seconds > 0)
			{
				span = span.Add(TimeSpan.FromSeconds((double)this.seconds));
			}
			return span;
		}
		public void TryNotify(TimeSpan timeFromNow, Dictionary<string, string> customData = null, Notification.InGameNotificationCB callback = null)
		{
			if (!this.enabled)
			{
				return;
			}
			// A zero delay, which is the default argument, means use the configured span, so an
			// explicit zero delay can't be requested.
			if (timeFromNow == default(TimeSpan))
			{
				timeFromNow = this.timeSpan();
			}
			// type selects the channel: "local" schedules a device notification with tracking id,
			// time restriction and custom data, "ingame" goes through the Notification singleton
			// with the callback, and any other value schedules nothing.
			switch (this.type)
			{
				case "local":
					Notification.ScheduleLocalNotification(this.noteId, this.trackingId, this.title, this.message, timeFromNow, this.restrictTime, customData);
					break;
				case "ingame":
					SingletonMonoBehaviour<Notification, CreateOnRequest>.instance.ScheduleInGameNotification(this.noteId, this.message, timeFromNow, callback);
					break;
			}
		}
		public static void TryNotify(string key, TimeSpan timeFromNow = default(TimeSpan), Dictionary<string, string> customData = null, Notification.InGameNotificationCB callback = null, string noteKey = null)
		{
			TalreRia.NotificationDef def = null;
			// An unknown key returns quietly, with no notification and no error.
			if (!ConfigFromServer.Instance.platform.notificationDefs.TryGetValue(key, out def))
			{
				return;
			}
			// When given, noteKey replaces the definition's noteId before it is scheduled.
			if (noteKey != null)
			{
				def.noteId = noteKey;
			}
			def.TryNotify(timeFromNow, customData, callback);
		}
	}
}

namespace TalreRia
{
	public class PlayerEnvironment : JsonSerializable.ISerializable
	{
		/// <summary>
		/// Per-campaign video ad rate: a chance and a period in minutes.
		/// </summary>
		public class VideoAdRate : JsonSerializable.ISerializable
		{
			public float chance;
			public int period_minutes;
			public void Serialize(IStreamSerializer s)
			{
				s.Serialize("chance", ref this.chance);
				s.Serialize("period_minutes", ref this.period_minutes);
			}
		}
		public List<string> tutorials = new List<string>();
		public string current_tutorial;
		public int background_idle_period;
		public int hud_special_offer_poll_frequency;
		/// <summary>
		/// Field initializers set the values seen before Serialize runs; these two flags start
		/// true, unlike most others.
		/// </summary>
		public bool stasisVaultEnabled = true;
		public bool displayServerEnvironment = true;
		public Dictionary<string, TalreRia.PlayerEnvironment.VideoAdRate> videoAdCampaignLimit = new Dictionary<string, TalreRia.PlayerEnvironment.VideoAdRate>();
		public float event_refresh_min_seconds;
		public float event_refresh_max_seconds;
		public bool pvpEnabled;
		public bool gauntletEnabled;
		public bool squadronsEnabled;
		public bool locationChatEnabled;
		public bool fleetActivitiesRestrictionEnabled = true;
		public float minimum_toast_delay_in_seconds = 1f;
		public bool buyBackEnabled;
		public bool honorEnabled;
		public bool forceOfferPopupAtLogin;
		public bool adaptiveOffersEnabled;
		public bool factionEventOrderRandom;
		public bool fleetActivitiesEnabled;
		public bool oneTapCraftEnabled;
		public bool voyagesEnabled;
		public bool collectionsEnabled;
		public int starbaseRefreshTimer;
		public bool starbaseEnabled;
		public bool dilithiumPurchasePopupEnabled;
		public int dilithiumPurchasePopupThreshold;
		public bool lazyLoadUI;
		public bool helpCenterButtonEnabled;
		public bool shuttleReworkEnabled;
		public bool allowWebGLLoopingAudio;
		public bool dismissCrewFromItemInfoPanel;
		public bool dismissAllCrewFromPurchaseResultsPanel;
		public int shuttle_rental_dil_cost;
		public int LevelRequirement123s;
		public bool useUpdatedShuttleSpeedCost;
		public bool rentalShuttlesEnabled;
		public bool useV2ActivitiesPanel;
		public bool seasonsEnabled;
		public int season123NoPremiumTierThreshold = -1;
		public int season123TierThreshold = -1;
		public bool useV2FleetLeaderboardModule;
		public bool fixChronitonAdBoost;
		/// <summary>
		/// Private behind the read-only RerollEnabled, so only Serialize sets it.
		/// </summary>
		private bool _rerollEnabled;
		/// <summary>
		/// A poll frequency of 0 turns the HUD special offer poll off.
		/// </summary>
		public bool HudSpecialOfferPollDisabled
		{
			get
			{
				return this.hud_special_offer_poll_frequency == 0;
			}
		}
		public bool RerollEnabled
		{
			get
			{
				return this._rerollEnabled;
			}
		}
		public void Serialize(IStreamSerializer s)
		{
			s.SerializeList<List<string>>("tutorials", ref this.tutorials);
			s.Serialize("current_tutorial", ref this.current_tutorial);
			s.Serialize("background_idle_period", ref this.background_idle_period);
			s.Serialize("hud_special_offer_poll_frequency", ref this.hud_special_offer_poll_frequency);
			s.Serialize("pvp_enabled", ref this.pvpEnabled);
			s.Serialize("gauntlet_enabled", ref this.gauntletEnabled);
			s.Serialize("shuttle_rental_dil_cost", ref this.shuttle_rental_dil_cost);
			s.Serialize("stasis_vault_enabled", ref this.stasisVaultEnabled);
			s.Serialize("honor_enabled", ref this.honorEnabled);
			s.Serialize("event_refresh_min_seconds", ref this.event_refresh_min_seconds);
			s.Serialize("event_refresh_max_seconds", ref this.event_refresh_max_seconds);
			s.Serialize("squadrons_enabled", ref this.squadronsEnabled);
			s.Serialize("location_chat_enabled", ref this.locationChatEnabled);
			s.Serialize("force_offer_popup_at_login", ref this.forceOfferPopupAtLogin);
			s.Serialize("adaptive_offers_enabled", ref this.adaptiveOffersEnabled);
			s.Serialize("buy_back_enabled", ref this.buyBackEnabled);
			s.Serialize("starbase_enabled", ref this.starbaseEnabled);
			s.Serialize("collections_enabled", ref this.collectionsEnabled);
			s.Serialize("lazy_load_ui", ref this.lazyLoadUI);
			s.Serialize("shuttle_rework_enabled", ref this.shuttleReworkEnabled);
			s.Serialize("allow_webgl_looping_audio", ref this.allowWebGLLoopingAudio);
			s.Serialize("dismiss_crew_from_iteminfopanel", ref this.dismissCrewFromItemInfoPanel);
			s.Serialize("dismiss_all_crew_from_purchaseresultspanel", ref this.dismissAllCrewFromPurchaseResultsPanel);
			s.Serialize("level_requirement_123s", ref this.LevelRequirement123s);
			s.Serialize("use_updated_speed_up_cost", ref this.useUpdatedShuttleSpeedCost);
			// Text is built only when the serializer reports the key and its value is true. The
			// environment name falls back to Development when the server config or its environment
			// is missing, and the result has three lines: name and server, "v." with the client
			// version, and "CL" with the revision.
			if (s.Serialize("display_server_environment", ref this.displayServerEnvironment) && this.displayServerEnvironment)
			{
				string text = "Development";
				if (ConfigFromServer.Instance != null && ConfigFromServer.Instance.serverEnvironment != null && ConfigFromServer.Instance.serverEnvironment.environment != null)
				{
					text = ConfigFromServer.Instance.serverEnvironment.environment;
				}
				string serverDebug = string.Format("{0} ({1})\nv.{2}\nCL {3}", new object[] {
			text,
			global::Config.GetString("server"),
			BuildVersion.ClientVersion,
			BuildVersion.Revision
			});
				SingletonMonoBehaviour<GameInit, DontCreateOnRequest>.instance.DisplayEnvironmentInfo(serverDebug);
			}
			s.SerializeDictionary<TalreRia.PlayerEnvironment.VideoAdRate>("video_ad_campaign_limit", ref this.videoAdCampaignLimit);
			s.Serialize("faction_event_order_randomized", ref this.factionEventOrderRandom);
			s.Serialize("fleet_activities_enabled", ref this.fleetActivitiesEnabled);
			// The else branch means a missing key always yields true.
			if (s.HasKey("fleet_activities_restriction_enabled"))
			{
				s.Serialize("fleet_activities_restriction_enabled", ref this.fleetActivitiesRestrictionEnabled);
			}
			else
			{
				this.fleetActivitiesRestrictionEnabled = true;
			}
			s.Serialize("one_tap_craft_enabled", ref this.oneTapCraftEnabled);
			s.Serialize("minimum_toast_delay_in_seconds", ref this.minimum_toast_delay_in_seconds);
			s.Serialize("voyages_enabled", ref this.voyagesEnabled);
			s.Serialize("starbase_refresh", ref this.starbaseRefreshTimer);
			s.Serialize("reroll_enabled", ref this._rerollEnabled);
			s.Serialize("dilithium_purchase_popup_enabled", ref this.dilithiumPurchasePopupEnabled);
			s.Serialize("dilithium_purchase_popup_threshold", ref this.dilithiumPurchasePopupThreshold);
			s.Serialize("help_center_button_enabled", ref this.helpCenterButtonEnabled);
			s.Serialize("rental_shuttles_enabled", ref this.rentalShuttlesEnabled);
			s.Serialize("use_v2_activities_panel", ref this.useV2ActivitiesPanel);
			s.Serialize("seasons_enabled", ref this.seasonsEnabled);
			s.Serialize("use_v2_fleet_leaderboard_module", ref this.useV2FleetLeaderboardModule);
			s.Serialize("fix_chroniton_ad_boost", ref this.fixChronitonAdBoost);
			s.Serialize("season_123_no_premium_tier_threshold", ref this.season123NoPremiumTierThreshold);
			s.Serialize("season_123_tier_threshold", ref this.season123TierThreshold);
		}
	}
}
