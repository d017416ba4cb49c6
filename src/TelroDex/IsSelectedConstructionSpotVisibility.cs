/*
 * Applies the inherited binding-match visibility to ConstructionSpot bindings without adding
 * members.
 */
namespace TelroDex
{
    public class IsSelectedConstructionSpotVisibility : BindingMatchVisibility<ConstructionSpot> 
    {
    }
}
