/*
 * Describes one ship battle: what started it, the opponent's name, icon and behavior, both sides'
 * unit specs, a BattleConfig, a time limit, boss and fleet flags, and background battles.
 * Serialize passes each field by ref under a snake_case key, so the serializer can read or assign
 * it.
 */
using ShipBattle.Behaviors;

namespace ShipBattle
{
	public class Battle : JsonSerializable.ISerializable
	{
		public BattleType type;
		public int questId;
		public int contextId;
		public Quest.MasteryLevel masteryLevel;
		public string opponentName;
		public ImageRef opponentIcon;
		public BehaviorType opponentBehavior = BehaviorType.WithCombos;
		public UnitSpec player;
		public UnitSpec enemy;
		public BattleConfig config;
		public int timeLimit;
		public bool bossFight;
		public bool fleetBattle;
		public BackgroundBattle[] backgroundBattles;
		public bool preloaded;

		public void Serialize(JsonSerializable.IStreamSerializer s)
		{
			s.SerializeEnum("type", ref type);
			s.Serialize("quest_id", ref questId);
			s.Serialize("context_id", ref contextId);
			s.SerializeEnum("mastery_level", ref masteryLevel);
			s.Serialize("opponent_name", ref opponentName);
			s.Serialize("opponent_icon", ref opponentIcon);
			// Enums go through SerializeEnum, the background battles array through SerializeArray,
			// and nested objects such as player and config through the plain Serialize overload.
			s.SerializeEnum("opponent_behavior", ref opponentBehavior);
			s.Serialize("player", ref player);
			s.Serialize("enemy", ref enemy);
			s.Serialize("config", ref config);
			s.Serialize("time_limit", ref timeLimit);
			s.Serialize("boss_fight", ref bossFight);
			s.Serialize("fleet_battle", ref fleetBattle);
			s.SerializeArray("background_battles", ref backgroundBattles);
		}
	}
}
