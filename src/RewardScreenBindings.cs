/*
 * Bindings that expose a reward-screen data provider and its fields. The first finds the provider
 * among the bound point of interest's children; the others turn its amount, description and name
 * into strings. While their source is unbound they give null or an empty string.
 */
using ZALVETIA.Essentials;
using UnityEngine;
using TelroDex;

public class PointOfInterestToIRewardScreenDataProviderBinding : BindingToBinding<PointOfInterest, IRewardScreenDataProvider>
{
    protected override IRewardScreenDataProvider GetData()
    {
        if(!this.Source.IsBound)
        {
            return null;
        }

        // Passing false skips providers on inactive objects.
        return this.Source.Data.GetComponentInChildren<IRewardScreenDataProvider>(false);
    }
}

public class RewardScreenDataProviderAmountToStringBinding : BindingToBinding<IRewardScreenDataProvider, string>
{
    protected override string GetData()
    {
        if(!this.Source.IsBound)
        {
            return "";
        }

        // Format "0" prints the whole number without decimals, e.g. 5 gives "5".
        return this.Source.Data.Amount.ToString("0");
    }
}

public class RewardScreenDataProviderDescriptionToStringBinding : BindingToBinding<IRewardScreenDataProvider, string>
{
    protected override string GetData()
    {
        if(!this.Source.IsBound)
        {
            return "";
        }

        return this.Source.Data.Description;
    }
}

public class RewardScreenDataProviderNameToStringBinding : BindingToBinding<IRewardScreenDataProvider, string>
{
    protected override string GetData()
    {
        if(!this.Source.IsBound)
        {
            return "";
        }

        return this.Source.Data.Name;
    }
}
