/*
 * Behavior kinds and the interface each behavior uses to choose an action.
 */
namespace ShipBattle.Behaviors {
	public enum BehaviorType {
		Basic,
		WithCombos
	}

	public interface IBehavior {
		ActionState SelectAction();
	}
}
