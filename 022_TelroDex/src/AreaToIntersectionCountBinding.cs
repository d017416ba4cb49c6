using ZALVETIA.Essentials;

public class AreaToIntersectionCountBinding : ServiceToBinding<ARigidbodyIntersectionArea, int>
{
    protected override int GetData()
    {
        // The count includes entries already flagged exited.
        return Source.IntersectingBodies.Count;
    }
}
