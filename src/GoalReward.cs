/// <summary>
/// Five values, Queue 0 through Hard 4, in declaration order.
/// </summary>
public enum GoalReward
{
	Queue,
	Soft,
	Doonie,
	Soap,
	Hard
}
