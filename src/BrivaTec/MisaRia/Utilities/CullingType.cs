/*
 * Culling modes: none, frustum-based, or all.
 */
namespace BrivaTec.MisaRia.Utilities
{
    public enum CullingType
    {
        None,
        Frustum,
        All
    }
}
