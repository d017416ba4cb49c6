/// <summary>
/// Implementers expose a read-only integer count of instances.
/// </summary>
public interface IListCreator
{
    int InstanceCount { get; }
}
