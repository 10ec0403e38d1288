/*
 * Passes hover begin to the base class while enabled. On hover end it invokes OnHoverEnd with the
 * hand directly instead of calling the base logic.
 */
using UnityEngine;

namespace BrivaTec.Framework.Interaction.OpenXR
{
    public class TouchInteraction : BaseVRInteraction
    {
        public override void OnHandHoverBegin(Transform hand)
        {
            if (!enabled)
                return;

            base.OnHandHoverBegin(hand);
        }

        public override void OnHandHoverEnd(Transform hand)
        {
            if (enabled)
                OnHoverEnd?.Invoke(hand);

        }
    }
}
