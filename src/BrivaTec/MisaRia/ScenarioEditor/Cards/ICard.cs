/*
 * Contract for a UI card bound to one item of type T: display, click callbacks, selection,
 * reordering and removal.
 */
using UnityEngine.Events;

namespace BrivaTec.MisaRia.ScenarioEditor.Cards
{
    public interface ICard<T>
    {
        void LoadData(T data, UnityAction<T> onClick, UnityAction<T> onDoubleClick);
        void ReadData();
        void WriteData();
        void Select(bool value);
        bool Contains(T data);
        void Up();
        void Down();
        void Destroy();
    }
}
