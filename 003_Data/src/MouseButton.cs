/*
 * Invokes the serialized UnityEvent as soon as a pointer presses down on this object, not when it
 * is released.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class MouseButton : MonoBehaviour, IPointerDownHandler, IEventSystemHandler
{
    [SerializeField] private UnityEvent onMouseClick;

    public void OnPointerDown(PointerEventData eventData)
    {
        onMouseClick.Invoke();
    }
}
