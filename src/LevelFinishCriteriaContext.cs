/// <summary>
/// The mode a criterion is judged in: while building, or while the model is simulated.
/// </summary>
public enum LevelFinishCriteriaContext
{
  BuildMode,
  SimulateMode,
}
