using UnityEngine;

/// <summary>
/// What a reward screen shows: a name, a description, an amount and an object to display.
/// </summary>
public interface IRewardScreenDataProvider
{
    string Name { get; }
    string Description { get; }
    int Amount { get; }
    GameObject Object { get; }
}
