/*
 * Counts the hands attached and sends the count as a float, through OnClickBegin on each attach
 * and OnClickEnd on each detach; the base attach and detach logic is not called.
 */
using UnityEngine;
using BrivaTec.Framework.Interaction.OpenXR;

namespace BrivaTec.Framework.Interaction 
{
    public class TwoHandedInteraction : BaseVRInteraction
    {
        int _handCount;
        public override void OnAttachedToHand(Transform hand)
        {
            _handCount++;

            OnClickBegin?.Invoke((float)_handCount);
        }
        public override void OnDetachedFromHand(Transform hand)
        {
            _handCount--;
            OnClickEnd?.Invoke((float)_handCount);
        }
    }
}
