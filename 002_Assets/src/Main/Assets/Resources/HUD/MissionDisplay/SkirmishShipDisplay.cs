/*
 * Fills a skirmish ship panel with icon, name, rarity, stat rows and a hull bar that accounts for
 * bonus hull and damage taken, then passes the ship on to the station and action displays. Set
 * stores ship, bonus and damage first, because CurrentHull and MaxHull are computed from them on
 * each read. The info button reads the same stored ship and bonus when clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SkirmishShipDisplay : MonoBehaviour
{
    [Header("Ship Slots and Actions")]
    [SerializeField] public SkirmishBattleStationsDisplay _battleStationsDisplay;
    [SerializeField] private SkirmishShipActionDisplay _shipActionDisplay;

    [Header("Ship Info")]
    [SerializeField] private WebSprite _shipIcon;
    [SerializeField] private BattleStat _shieldsStat;
    [SerializeField] private BattleStat _hullStat;
    [SerializeField] private BattleStat _attackStat;
    [SerializeField] private BattleStat _accuracyStat;
    [SerializeField] private BattleStat _evasionStat;
    [SerializeField] private Button _infoButton;
    [SerializeField] private TextMeshProUGUI _shipName;
    [SerializeField] private RarityDisplay _rarityDisplay;
    [SerializeField] private Slider _hullProgressbar;
    [SerializeField] private Image _fill;

    private Ship Ship { get; set; }
    private int BonusHull { get; set; }
    private int CurrentDamage { get; set; }
    /// <summary>
    /// Example: hull 100, bonus 20 and damage 30 give 90 current of 120 max.
    /// </summary>
    private int CurrentHull => Ship.hull + BonusHull - CurrentDamage;
    private int MaxHull => Ship.hull + BonusHull;

    public void Start()
    {
        _infoButton.onClick.AddListener(delegate
        {
            if (Ship != null)
            { 
                ItemInfoPopup.ShowShip(Ship, BonusHull); 
            }
        });
    }

    public void OnDestroy()
    {
        _infoButton.onClick.RemoveAllListeners();
    }

    public void CleanUp()
    {
        _battleStationsDisplay.CleanUp();
    }

    public void Set(Ship ship, int bonusHull = 0, int currentDamage = 0, GameEvent.SkirmishEventContent.SkirmishEventBattleStation[] battleStations = null)
    {
        Ship = ship;
        BonusHull = bonusHull;
        CurrentDamage = currentDamage;

        SetHullProgressBar();

        _shipIcon.ImageRef = Ship.icon;
        _shipName.text = Ship.name;
        _rarityDisplay.SetRarity(Ship.rarity, Ship.rarity);

        _shieldsStat.Set(BattleStat.StatType.Shields, Ship.shields, false, false);
        // The hull row shows remaining hull rather than the ship's base hull.
        _hullStat.Set(BattleStat.StatType.Hull, CurrentHull, false, false);
        _attackStat.Set(BattleStat.StatType.Attack, Ship.attack, true, true);
        _accuracyStat.Set(BattleStat.StatType.Accuracy, Ship.accuracy, true, true);
        _evasionStat.Set(BattleStat.StatType.Evasion, Ship.evasion, true, true);

        SetBattleStation(Ship, battleStations);
        SetShipActions(Ship);
    }

    private void SetBattleStation(Ship ship, GameEvent.SkirmishEventContent.SkirmishEventBattleStation[] battleStations)
    {
        // Without station data the stations display is left as it was.
        if (battleStations == null) return;

        _battleStationsDisplay.Set(ship, battleStations);
    }

    private void SetShipActions(Ship ship)
    {
        _shipActionDisplay.Set(ship);
    }

    private void SetHullProgressBar()
    {
        if(_hullProgressbar != null)
        {
            float percent = (float)CurrentHull / (float)MaxHull;

            // Shifts the fill from white at full hull toward dark red (145, 0, 0) as hull drops.
            // At 90 of 120, percent 0.75 gives red 227 and green and blue 191 after truncation.
            byte value = (byte)(Mathf.Lerp(145, 255, percent));
            byte value2 = (byte)(Mathf.Lerp(0, 255, percent));

            _hullProgressbar.maxValue = MaxHull;
            _hullProgressbar.value = CurrentHull;
            _fill.color = new Color32(value, value2, value2, 255);
        }
    }
}
