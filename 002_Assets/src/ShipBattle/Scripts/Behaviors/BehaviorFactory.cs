/*
 * Builds the unit's behavior: Basic gives BasicBehavior, and WithCombos or any other value gives
 * ComboingBehavior.
 */
namespace ShipBattle.Behaviors {
    public static class BehaviorFactory {
        public static IBehavior Create(BehaviorType type, ShipBattleUnit unit) {
            switch (type) {
                case BehaviorType.Basic:
                    return new BasicBehavior(unit);
                case BehaviorType.WithCombos:
                    return new ComboingBehavior(unit);
                default:
                    return new ComboingBehavior(unit);
            }
        }
    }
}
