/*
 * Two small binding helpers. One maps a bound point of interest to its ConstructionSpot component,
 * giving null when unbound or absent. The other re-signals a click on the already-selected point.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
  public class PointOfInterestToConstructionSpotBinding : BindingToBinding<PointOfInterest, ConstructionSpot>
  {
    protected override ConstructionSpot GetData()
    {
      return Source.IsBound ? Source.Data.GetComponent<ConstructionSpot>() : null;
    }
  }

  public class SelectPointOfInterestButton : SetBindingDataButton<PointOfInterest>
  {
    protected override void OnClicked()
    {
      if (Source2.IsBound && EqualityComparer<PointOfInterest>.Default.Equals(Source.Data, Source2.Data))
        Source2.SetChanged();

      base.OnClicked();
    }
  }
}
