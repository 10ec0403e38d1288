/*
 * Keeps one card per data element, each instantiated from a prefab under a parent transform. Every
 * operation on an element is routed to the card whose Contains matches it. Each new card is bound
 * to the group's click and double-click callbacks. Selection is single unless multiple selection
 * is allowed, in which case earlier cards stay selected.
 */
using System.Collections.Generic;
using BrivaTec.Framework.Core.ClassExtension;
using UnityEngine;
using UnityEngine.Events;

namespace BrivaTec.MisaRia.ScenarioEditor.Cards
{
    public class CardGroup<T>
    {
        private Transform _cardParent;
        private GameObject _cardPrefab;
        private bool _allowMultipleSelection;
        private UnityAction<T> _onClick;
        private UnityAction<T> _onDoubleClick;
        
        /// <summary>
        /// Holds cards in creation order, which GetCard searches from the start.
        /// </summary>
        private List<ICard<T>> _cards = new ();
        
        public CardGroup(Transform cardParent, GameObject cardPrefab, UnityAction<T> onClick, UnityAction<T> onDoubleClick = null, bool allowMultipleSelection = false)
        {
            _cardParent = cardParent;
            _cardPrefab = cardPrefab;
            _onClick = onClick;
            _onDoubleClick = onDoubleClick;
            _allowMultipleSelection = allowMultipleSelection;
            // Starting empty destroys every existing child of the parent, including any objects
            // placed there in the scene.
            ClearCards();
        }
        
        // Crud
        
        public void CreateCard(T element)
        {
            var cardGameObject = Object.Instantiate(_cardPrefab, _cardParent);
            // The prefab must carry a component implementing ICard<T>. Otherwise the new object is
            // destroyed, an error is logged and the element gets no card.
            if (cardGameObject.TryGetComponent(out ICard<T> card))
            {
                _cards.Add(card);
                // Binding comes before reading because ReadData works on the bound element.
                card.LoadData(element, _onClick, _onDoubleClick);
                card.ReadData();
            }
            else
            {
                Object.Destroy(cardGameObject);
                Debug.LogError("Can't find " + typeof(ICard<T>) + " object on the " + cardGameObject.name + ".");
            }
        }
        
        public void SelectCard(T data)
        {
            // In single-selection mode every card is cleared first, so only the new one stays
            // selected.
            if (!_allowMultipleSelection)
            {
                UnselectCards();
            }
            
            GetCard(data).Select(true);
        }

        public void UnselectCards()
        {
            foreach (var card in _cards)
            {
                card.Select(false);
            }
        }
        
        public void UpCard(T data)
        {
            GetCard(data).Up();
        }
        
        public void DownCard(T data)
        {
            GetCard(data).Down();
        }
        
        public void RemoveCard(T data)
        {
            var card = GetCard(data);
            // The card leaves the list before its object is destroyed, so later lookups skip it.
            _cards.Remove(card);
            card.Destroy();
        }

        public void ReadCardData(T data)
        {
            GetCard(data).ReadData();
        }

        public void WriteCardData(T data)
        {
            GetCard(data).WriteData();
        }

        public void ClearCards()
        {
            _cards.Clear();
            _cardParent.DestroyAllChildren();
        }

        // Utility

        private ICard<T> GetCard(T data)
        {
            // Linear search returning the first card whose Contains matches, or null when none
            // does. Every public method that looks up a card therefore expects the element to have
            // one.
            foreach (var card in _cards)
            {
                if (card.Contains(data))
                {
                    return card;
                }
            }

            return null;
        }
    }
}
