/*
 * Holds the area data, equipment type and zone for one piece of placed equipment. Its footprint is
 * read from the transform's x and z scale, so a scale of (4, 1, 2) gives a Size of (4, 2). Delete
 * tells subscribers first and then destroys the GameObject.
 */
using System;
using BrivaTec.MisaRia.Simulator.Eden;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Equipments
{
    public class ForestEquipment : MonoBehaviour
    {
        public AreaData AreaData { get; set; }
        public InternalEquipmentType Type { get; set; }
        public EdenTypeTools.LAND_TAG Zone { get; set; }

        public Vector2 Size => new Vector2(transform.localScale.x, transform.localScale.z);

        [SerializeField] private GameObject _deleteButton;

        public event Action<ForestEquipment> OnEquipmentDelete;

        public void Delete()
        {
            // Subscribers are called while the object still exists, so they can still read its
            // data before it is destroyed.
            OnEquipmentDelete?.Invoke(this);
            Destroy(gameObject);
        }

        public void ShowDeleteButton()
        {
            _deleteButton.SetActive(true);
        }
    }
}
