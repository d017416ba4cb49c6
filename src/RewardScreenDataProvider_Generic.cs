/*
 * Reward-screen data provider whose name, description, amount and object are fixed inspector
 * values returned unchanged. Unlike the collection provider, it never signals a change, so
 * bindings read it only when something else triggers them.
 */
using ZALVETIA.Essentials;
using UnityEngine;

public class RewardScreenDataProvider_Generic : InitializationBehaviour, IRewardScreenDataProvider
{
    [SerializeField]
    private string _name;

    [SerializeField]
    private string _description;

    [SerializeField]
    private int _amount;

    [SerializeField]
    private GameObject _object;

    public string Name
    {
        get
        {
            return this._name;
        }
    }

    public string Description
    {
        get
        {
            return this._description;
        }
    }

    public int Amount
    {
        get
        {
            return this._amount;
        }
    }

    public GameObject Object
    {
        get
        {
            return this._object;
        }
    }
}
