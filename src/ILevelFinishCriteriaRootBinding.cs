/*
 * A root binding for an ILevelFinishCriteria that adds no behaviour.
 */
using ZALVETIA.Essentials;

public class ILevelFinishCriteriaRootBinding : RootBinding<ILevelFinishCriteria>
{
}
