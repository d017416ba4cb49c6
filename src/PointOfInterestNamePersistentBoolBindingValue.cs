/*
 * Persists a bool under a key built from dataKeyName, then an optional underscore and the postfix
 * transform's name, then the parent point of interest's name or, without one, this object's name.
 */
using TelroDex;
using ZALVETIA.GameSDK;

public class PointOfInterestNamePersistentBoolBindingValue : PersistentBoolBindingValue
    {
        protected override string DataKey
        {
            get
            {
                // The key is built once and cached. For example, "Door" with postfix "Left" under
                // a point of interest named "Mill" gives "Door_LeftMill", with no separator before
                // the last part.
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
