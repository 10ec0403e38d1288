/*
 * Validates a step when an audio source finishes playing. If it has already finished, OnValidate
 * fires at once inside StartCheck; otherwise it fires on the play-end event.
 */
using System;
using UnityEngine;

namespace BrivaTec.Framework.ScenarioSystem
{
    public class AudioSourcePlayEndStepValidator : IStepValidator
    {
        public AudioSourceEvents AudioSource = null;

        bool isValidated = false;

        public void StartCheck()
        {
            if (AudioSource.FinishedPlaying)
                OnValidate?.Invoke();
            else
            {
                AudioSource.OnPlayEnd.AddListener(() => { OnValidate?.Invoke(); });
            }
        }

        public Action OnValidate { get; set; }
    }
}
