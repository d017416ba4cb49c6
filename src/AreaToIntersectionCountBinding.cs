using System.Linq;
using ZALVETIA.Essentials;

public class AreaToIntersectionCountBinding : ServiceToBinding<ARigidbodyIntersectionArea, int>
{
    protected override int GetData()
    {
        // Counts only the bodies still inside; entries flagged exited stay in the list.
        return Source.IntersectingBodies.Count(body => !body.exited);
    }
}
