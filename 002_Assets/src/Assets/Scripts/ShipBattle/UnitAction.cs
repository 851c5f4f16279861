/*
 * Models a ship-battle action, with its cooldowns, bonus, optional ability and penalty, and charge
 * phases, all read through the JSON stream serializer. It also builds the action's localized
 * description. Charge phases are numbered from 1; phase 0 maps to an empty shared phase.
 */
using System.Text;
namespace ShipBattle
{
	public sealed class UnitAction : JsonSerializable.ISerializable
	{
		/// <summary>
		/// Shared zero-length default, so PhaseCount is 0 when no phases have been loaded.
		/// </summary>
		private static ChargePhase[] EMPTY_PHASES = new ChargePhase[0];
		public string name;
		public string symbol;
		public float cooldown;
		public float initialCooldown;
		public float duration;
		public int limit;
		public CondensedStatType bonusType;
		public int bonusAmount;
		public ImageRef icon;
		public ImageRef fullBody;
		public int crewId;
		public UnitStatus status;
		public Ability ability;
		public Penalty penalty;
		public bool special;
		public ChargePhase[] chargePhases = UnitAction.EMPTY_PHASES;
		/// <summary>
		/// A crewId of 0 or below means the action is not tied to a crew member.
		/// </summary>
		public bool isCrew
		{
			get
			{
				return this.crewId > 0;
			}
		}
		public bool HasLimit
		{
			get
			{
				return this.limit > 0;
			}
		}
		public int PhaseCount
		{
			get
			{
				return this.chargePhases.Length;
			}
		}
		/// <summary>
		/// Phase 1 maps to chargePhases[0]; 0 or below gives ChargePhase.EMPTY, and anything above
		/// PhaseCount is out of range.
		/// </summary>
		public ChargePhase GetPhase(int phase)
		{
			return (phase <= 0) ? ChargePhase.EMPTY : this.chargePhases[phase - 1];
		}
		public string BuildDescription()
		{
			StringBuilder b = new StringBuilder();
			b.Append(LanguageManager.Get("ActionDesc", new object[]
			{
				BattleStat.NameForStat(this.bonusType),
				this.bonusAmount
			}));
			// Only five statuses add text; any other status appends an empty string.
			string str = string.Empty;
			switch (this.status)
			{
	    		case UnitStatus.Position:
	    			str = LanguageManager.Get("ActionDescPosition");
	    			break;
	    		case UnitStatus.Cloak:
	    			str = LanguageManager.Get("ActionDescCloak");
	    			break;
	    		case UnitStatus.Boarding:
	    			str = LanguageManager.Get("ActionDescBoarding");
	    			break;
	    		case UnitStatus.BoardingBlocked:
	    			str = LanguageManager.Get("ActionDescBoardingBlocked");
	    			break;
	    		case UnitStatus.ShieldsDisruptor:
	    			str = LanguageManager.Get("ActionDescShieldsDisruptor");
	    			break;
			}
			b.Append(str);
			if (this.penalty != null)
			{
				// The penalty goes on its own line, as rich text in a red color tag with a leading
				// dash.
				b.Append("\n<color=#D04444FF>- ");
				b.Append(this.PenaltyDescription(this.penalty));
				b.Append("</color>");
			}
			return b.ToString();
		}
		private string PenaltyDescription(Penalty penalty)
		{
			switch (penalty.type)
			{
	    		case PenaltyType.Attack:
	    			return LanguageManager.Get("PenaltyAttack", new object[]
					{
			   			penalty.amount
					});
	    		case PenaltyType.Evasion:
	    			return LanguageManager.Get("PenaltyEvasion", new object[]
					{
			    		penalty.amount
					});
	    		case PenaltyType.Accuracy:
	    			return LanguageManager.Get("PenaltyAccuracy", new object[]
					{
				    	penalty.amount
					});
				case PenaltyType.ShieldRegen:
					return LanguageManager.Get("PenaltyShieldRegen", new object[]
					{
						penalty.amount
					});
	    		// Types other than the four handled ones produce fixed English text, not a
	    		// localized string.
	    		default:
	    			return "UNKNOWN PENALTY";
			}
		}
		public void Serialize(JsonSerializable.IStreamSerializer s)
		{
			s.Serialize("name", ref this.name);
			s.Serialize("symbol", ref this.symbol);
			s.Serialize("cooldown", ref this.cooldown);
			s.Serialize("initial_cooldown", ref this.initialCooldown);
			s.Serialize("duration", ref this.duration);
			s.Serialize("limit", ref this.limit);
			s.SerializeEnum<CondensedStatType>("bonus_type", ref this.bonusType);
			s.Serialize("bonus_amount", ref this.bonusAmount);
			s.Serialize<ImageRef>("icon", ref this.icon);
			s.Serialize<ImageRef>("full_body", ref this.fullBody);
			s.Serialize("crew", ref this.crewId);
			s.SerializeEnum<UnitStatus>("status", ref this.status);
			s.Serialize<Ability>("ability", ref this.ability);
			s.Serialize<Penalty>("penalty", ref this.penalty);
			s.SerializeArray<ChargePhase>("charge_phases", ref this.chargePhases);
			s.Serialize("special", ref this.special);
			// After all keys are read, an unknown status becomes None and an invalid ability or
			// penalty becomes null, so later code sees either a valid value or null, which
			// BuildDescription's null check relies on.
			if (UnitStatusUtil.IsUnknown(this.status))
			{
				this.status = UnitStatus.None;
			}
			if (this.ability != null && this.ability.Invalid)
			{
				this.ability = null;
			}
			if (this.penalty != null && this.penalty.Invalid)
			{
				this.penalty = null;
			}
		}
	}
}
