/// <summary>
/// A criterion that counts things towards a target.
/// </summary>
public interface ILevelFinishCriteriaWithCount
{
  int AllCount { get; }

  int DoneCount { get; }

  int RemainingCount { get; }
}
