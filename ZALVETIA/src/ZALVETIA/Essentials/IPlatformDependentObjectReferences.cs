namespace ZALVETIA.Essentials
{
    /// <summary>
    /// Marks components that hold platform dependent references (APlatformDependentReference).
    /// </summary>
    public interface IPlatformDependentObjectReferences
    {
    }
}
