/*
 * Advances or cuts the simulated forest while a loading spinner is shown. After each update from
 * the forest updater, the plot is rebuilt. Init must run first so the updater exists and the
 * rebuild is subscribed.
 */
using Cysharp.Threading.Tasks;
using BrivaTec.Framework.Core;
using BrivaTec.MisaRia.Simulator.Eden;
using BrivaTec.MisaRia.Simulator.Initializers;
using UnityEngine;
using UnityEngine.Serialization;

namespace BrivaTec.MisaRia.Simulator.Interactions
{
    public class ForestUpdateInteraction : MonoBehaviour
    {
        [SerializeField] private PlotInitializer _plotInitializer;
        [SerializeField] private GameObject _loadingSpinner;

        private IForestUpdater _forestUpdater;
        
        public void Init()
        {
            _forestUpdater = DependencyService.GetService<IForestUpdater>();
            
            // The argument of the event is ignored; every update rebuilds the plot.
            _forestUpdater.OnForestUpdate += _ =>
            {
                _plotInitializer.UpdateForest();
            };
        }
        
        public void CutTrees()
        {
            // Zero years runs an update that advances no time.
            UpdateForestRoutine(0).Forget();
        }

        public void UpdateForest(int numberOfYears)
        {
            UpdateForestRoutine(numberOfYears).Forget();
        }
        
        private async UniTaskVoid UpdateForestRoutine(int numberOfYears)
        {
            if (_loadingSpinner != null)
            {
                _loadingSpinner.SetActive(true);
            }
            
            // Waiting two frames gives the spinner a chance to render before the updater call,
            // which runs on the main thread without being awaited.
            await UniTask.Yield();
            await UniTask.Yield();

            _forestUpdater.UpdateForest(numberOfYears);
            
            if (_loadingSpinner != null)
            {
                _loadingSpinner.SetActive(false);
            }
        }
    }
}
