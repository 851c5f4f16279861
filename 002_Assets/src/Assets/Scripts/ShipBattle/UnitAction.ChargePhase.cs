/*
 * Defines optional number wrappers that mark a missing value with a sentinel instead of a nullable
 * type, and ChargePhase, which uses them for per-phase overrides of a unit action. Each optional
 * field starts as NONE and becomes set only when the serializer fills it; readers call GetOr to
 * fall back to a default.
 */
namespace ShipBattle
{
	internal struct OptionalInt
	{
		/// <summary>
		/// int.MinValue, so that one value can't be stored as a real value.
		/// </summary>
		private const int SENTINEL = -2147483648;
		private int _value;
		/// <summary>
		/// A default(OptionalInt) holds 0 and reports HasValue, so fields must be set to NONE
		/// explicitly, as ChargePhase does.
		/// </summary>
		public static readonly OptionalInt NONE = new OptionalInt(SENTINEL);
		public bool HasValue
		{
			get
			{
				return this._value != SENTINEL;
			}
		}
		public OptionalInt(int value)
		{
			this._value = value;
		}
		public bool Serialize(JsonSerializable.IStreamSerializer s, string key)
		{
			return s.Serialize(key, ref this._value);
		}
		public int GetOr(int defaultValue)
		{
			return (this._value == SENTINEL) ? defaultValue : this._value;
		}
	}
	internal struct OptionalFloat
	{
		/// <summary>
		/// NaN never equals itself, so presence is tested with float.IsNaN instead of comparing
		/// against SENTINEL.
		/// </summary>
		private const float SENTINEL = float.NaN;
		private float _value;
		public static readonly OptionalFloat NONE = new OptionalFloat(SENTINEL);
		public bool HasValue
		{
			get
			{
				return !float.IsNaN(this._value);
			}
		}
		public OptionalFloat(float value)
		{
			this._value = value;
		}
		public bool Serialize(JsonSerializable.IStreamSerializer s, string key)
		{
			return s.Serialize(key, ref this._value);
		}
		public float GetOr(float defaultValue)
		{
			return float.IsNaN(this._value) ? defaultValue : this._value;
		}
	}
	public sealed class ChargePhase : JsonSerializable.ISerializable
	{
		/// <summary>
		/// Shared instance with every optional field unset, returned by UnitAction.GetPhase for
		/// phase 0 or below.
		/// </summary>
		internal static readonly ChargePhase EMPTY = new ChargePhase();
		public int chargeTime;
		internal OptionalFloat cooldown = OptionalFloat.NONE;
		internal OptionalFloat duration = OptionalFloat.NONE;
		internal OptionalInt bonusAmount = OptionalInt.NONE;
		internal OptionalInt abilityAmount = OptionalInt.NONE;
		internal OptionalInt penaltyAmount = OptionalInt.NONE;
		public void Serialize(JsonSerializable.IStreamSerializer s)
		{
			s.Serialize("charge_time", ref this.chargeTime);
			this.cooldown.Serialize(s, "cooldown");
			this.duration.Serialize(s, "duration");
			this.bonusAmount.Serialize(s, "bonus_amount");
			this.abilityAmount.Serialize(s, "ability_amount");
			this.penaltyAmount.Serialize(s, "penalty_amount");
		}
	}
}
