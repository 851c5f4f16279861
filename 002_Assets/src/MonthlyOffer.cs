/// <summary>
/// Groups the keys that one monthly offer needs: localization string keys for its titles, texts and
/// buttons, the ent_collect and ent_renew names, and the daily activity categories for collecting
/// and renewing. Currency is the only preset defined here, and it describes the monthly card.
/// </summary>
public class MonthlyOffer {
    public string key;
    public string ent_collect;
    public string ent_renew;
    public string title_str;
    public string refresh_str;
    public string nextClaim_str;
    public string available_str;
    public string monthly_card_title_with_day;
    public string renew_str;
    public string purchase_title_str;
    public string purchase_desc_str;
    public string purchase_button_str;
    public string claim_str;

    public DailyActivity.Category category_collect;
    public DailyActivity.Category category_renew;

    public MonthlyOffer() {
    }

    /// <summary>
    /// This is a single static instance, so a change to any of its fields is seen by every user of
    /// MonthlyOffer.Currency.
    /// </summary>
    public static MonthlyOffer Currency = new MonthlyOffer() {
        category_renew = DailyActivity.Category.monthly_card_daily_renewal,
        category_collect = DailyActivity.Category.monthly_card_daily_collect,
        key = "MONTHLYCARD",
        ent_collect = "monthly_card_daily_collect",
        ent_renew = "monthly_card_daily_renew",
        title_str = "monthly_card_title",
        purchase_title_str = "monthly_card_purchase_title",
        purchase_desc_str = "monthly_card_purchase_desc",
        purchase_button_str = "monthly_card_purchase_button",
        refresh_str = "monthly_card_refreshing",
        renew_str = "monthly_card_renew",
        nextClaim_str = "monthly_card_nextclaim",
        available_str = "monthly_card_available",
        claim_str = "monthly_card_claim",
        monthly_card_title_with_day = "monthly_card_title_with_day"
    };
}
