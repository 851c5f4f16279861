/*
 * Holds one server-sent special offer and builds store layout objects from it for a full store
 * page and a small pop-up grid. Serialize ends by storing the object as
 * Account.Instance.adaptiveOffer, and every static builder reads that stored offer, not an
 * instance passed in. The full layout has one grid whose content carries the offer, its images,
 * titles and a VIP bonus text taken from the commerce config. The mini grid shows only the pop-up
 * image and the remaining time, and links to a panel.
 */
using System.Collections.Generic;
using TalreRia;

[System.Serializable]
public sealed class AdaptiveOffer : JsonSerializable.ISerializable
{   
    public string bundle;
    public string symbol;
    public CrewAvatar crew;
    public int characterId;
    public List<Reward> items;
    public int purchasesRemaining;
    public Timestamp timeRemaining;

    public string title;
    public string title2;
    public string subtitle;
    public string info_text;

    public ImageRef backgroundImage;
    public ImageRef hudPopUpImage;

    public void Serialize(JsonSerializable.IStreamSerializer s)
    {
        s.Serialize("bundle", ref bundle);
        s.Serialize("symbol", ref symbol);
        s.Serialize("crew", ref crew);
        s.Serialize("character_id", ref characterId);
        s.SerializeList("items", ref items);
        s.Serialize("purchases_remaining", ref purchasesRemaining);
        s.SerializeTimestamp("time_remaining", ref timeRemaining);
        s.Serialize("title", ref title);
        s.Serialize("title_2", ref title2);
        s.Serialize("subtitle", ref subtitle);
        s.Serialize("info_text", ref info_text);
        s.Serialize("background_image", ref backgroundImage);
        s.Serialize("hud_pop_up_image", ref hudPopUpImage);

        // Each newly read offer replaces the account's current one, so the builders below always
        // use the most recently serialized offer.
        Account.Instance.adaptiveOffer = this; 
    }

    public static StoreLayout GenerateStoreLayout()
    {
        return new StoreLayout()
        {
            grids = new List<StoreLayoutGrid>() {GenerateStoreLayoutGrid()},
            symbol = "store_layout_special_offer"
        };
    }

    private static StoreLayoutGrid GenerateStoreLayoutGrid()
    {
        return new StoreLayoutGrid()
        {
            primary_content = GenerateStoreLayoutGridContent(),
            format = "adaptive_offer_3x2",
            primary_click_action = GenerateClickAction("purchase", string.Empty)
        };
    }

    private static StoreLayoutGridContent GenerateStoreLayoutGridContent()
    {
        StoreLayoutGridContent content = new StoreLayoutGridContent();
        content.offer = GenerateOffer();
        content.symbol = Account.Instance.adaptiveOffer.symbol;
        content.action_type = "offer";
        content.locked = false;
        content.image = Account.Instance.adaptiveOffer.backgroundImage;
        // The crew field must be set here, since its full-body image is read directly.
        content.image_2 = Account.Instance.adaptiveOffer.crew.fullBody;
        content.title = Account.Instance.adaptiveOffer.title;
        content.title_2 = Account.Instance.adaptiveOffer.title2;
        // If the bundle's VIP amount is 500 the text reads "+500 VIP Points". With no matching
        // bundle the helper returns an empty string, giving "+ VIP Points".
        content.bonus_text = "+" + GetVIPFromBundle(Account.Instance.adaptiveOffer.bundle) + " VIP Points";
        content.bonus_text_2 = Account.Instance.adaptiveOffer.subtitle;
        content.bonus_text_3 = string.Empty;
        content.bonus_text_4 = string.Empty;
        content.info = string.Empty;
        content.info_text = Account.Instance.adaptiveOffer.info_text;
        return content;
    }

    private static Offer GenerateOffer()
    {
        Offer offer = new Offer();

        AdaptiveOffer adaptiveOffer = Account.Instance.adaptiveOffer;
        
        offer.currency_bundle = adaptiveOffer.bundle;
        offer.purchase_limit = adaptiveOffer.purchasesRemaining;
        offer.timeSecondsRemain = adaptiveOffer.timeRemaining;

        // gameItems refers to the same list as the offer's items, so this sort reorders the stored
        // offer's items in place.
        offer.gameItems = adaptiveOffer.items;
        offer.gameItems.Sort((Reward x, Reward y) => { return Reward.SortByCoolness(x, y);});

        // Always marked as available for purchase; the remaining count travels separately in
        // purchase_limit.
        offer.purchase_avail = 1;

        return offer;
    }

    public static StoreLayoutGrid GenerateMiniAdaptiveLayoutGrid()
    {
        return new StoreLayoutGrid()
        {
            primary_content = GenerateMiniStoreLayoutGridContent(),
            primary_click_action = GenerateClickAction("link", "SpecialOfferPanel:adaptive_offer")
        };
    }

    private static StoreLayoutGridContent GenerateMiniStoreLayoutGridContent()
    {
        return new StoreLayoutGridContent()
        {
            image = Account.Instance.adaptiveOffer.hudPopUpImage,
            offer = GenerateMiniOffer()
        };
    }

    private static Offer GenerateMiniOffer()
    {
        return new Offer()
        {
            timeSecondsRemain = Account.Instance.adaptiveOffer.timeRemaining
        };
    }

    private static StoreClickAction GenerateClickAction(string action, string target = "")
    {
        return new StoreClickAction()
        {
            action = action,
            target = target
        };
    }

    private static string GetVIPFromBundle(string bundle)
    {
        // Scans the configured bundles for the first one with a matching symbol that lists a "vip"
        // obtain entry. If a matching bundle has no VIP entry the scan continues, and an empty
        // string is returned when none is found.
        CommerceConfig commerceConfig = ConfigFromServer.Instance.platform.commerce;
        List<CurrencyBundle> currencyBundles = commerceConfig.currencyBundles;

        for (int i = 0; i < currencyBundles.Count; i++)
        {
            if (currencyBundles[i].symbol == bundle)
            {
                CurrencyAmount[]  obtainList = currencyBundles[i].obtain;

                for (int j = 0; j < obtainList.Length; j++)
                {
                    if (obtainList[j].currency_type == "vip")
                    {
                        return obtainList[j].amount.ToString();
                    }
                }
            }
        }

        return string.Empty;
    }
}
