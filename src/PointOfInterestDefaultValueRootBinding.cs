/*
 * Concrete DefaultValueRootBinding for PointOfInterest values, adding no members.
 */
using TelroDex;
using ZALVETIA.Essentials;

public class PointOfInterestDefaultValueRootBinding : DefaultValueRootBinding<PointOfInterest>
{}
