/*
 * Persists a float under a key made of dataKeyName, an optional underscore plus the postfix
 * transform's name, and the parent point of interest's name or this object's name.
 */
using TelroDex;
using ZALVETIA.GameSDK;

public class PointOfInterestNamePersistentFloatBindingValue : PersistentFloatBindingValue
{
    protected override string DataKey
    {
        get
        {
            // The key is rebuilt only while the cached value is null or whitespace, so later name
            // changes do not alter it.
            if (string.IsNullOrWhiteSpace(_dataKey))
            {
                _dataKey = dataKeyName;
                if(dataKeyTransformNamePostFix != null)
                {
                    _dataKey += "_" + dataKeyTransformNamePostFix.name;
                }
                var poi = GetComponentInParent<PointOfInterest>();
                if(poi == null)
                {
                    _dataKey += name;
                }
                else
                {
                    _dataKey += poi.Name;
                }
            }
            return _dataKey;
        }
    }
}
