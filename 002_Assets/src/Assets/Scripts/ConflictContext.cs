// the older name of a quest context: a conflict context resumes what led to the conflict
public interface ConflictContext : QuestContext
{
}
