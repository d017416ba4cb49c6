/*
 * Supplies the InjectName string that names an injected service.
 */
namespace ZALVETIA.Essentials
{
    public interface IServiceName
    {
        string InjectName { get; }
    }
}
