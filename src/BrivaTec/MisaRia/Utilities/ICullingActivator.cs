/*
 * Contract for any object whose culling mode can be read and set.
 */
namespace BrivaTec.MisaRia.Utilities
{
    public interface ICullingActivator
    {
        public CullingType CullingType { get; set; }
    }
}
