/*
 * Maps the bound World to a GameCollection through a serialized dictionary. It yields null when
 * the source is unbound or the world has no entry.
 */
using ZALVETIA.Essentials;
using ZALVETIA.GameCollections;
using TelroDex;
using UnityEngine;

public class WorldToWorldCollectionBinding : BindingToBinding<World, GameCollection>
{
    [SerializeField]
    GenericDictionary<World, GameCollection> mapping;

    protected override GameCollection GetData()
    {
        GameCollection result;
        if(Source.IsBound && mapping.TryGetValue(Source.Data, out result))
        {
            return result;
        }

        return null;
    }
}
