/*
 * Carries a sapling's species and zone, and keeps the serialized _protection object's active state
 * matching IsProtected. That object must be assigned before IsProtected is set.
 */
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Eden;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Trees
{
    public class Sapling : MonoBehaviour
    {
        [SerializeField] private GameObject _protection;
        
        private bool _isProtected;
        public TreeSpecies TreeSpecies { get; set; }
        public EdenTypeTools.LAND_TAG Zone { get; set; }

        public bool IsProtected
        {
            get
            {
                return _isProtected;
            }

            set
            {
                _isProtected = value;
                _protection.SetActive(value);
            }
        }
        
    }
}
