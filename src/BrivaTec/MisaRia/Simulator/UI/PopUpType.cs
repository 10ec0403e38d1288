/*
 * Pop-up kinds: none, information, notification, or one that asks for a choice.
 */
namespace BrivaTec.MisaRia.Simulator.UI
{
    public enum PopUpType
    {
        None,
        Information,
        Notification,
        Choice
    }
}
