/*
 * Lists raycast start points: none, the camera center or the mouse pointer.
 */
namespace BrivaTec.Framework.Interaction
{
    public enum RaycastOrigin
    {
        None,
        CameraCenter,
        MousePointer
    }
}
