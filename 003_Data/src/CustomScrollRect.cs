/*
 * ScrollRect that raises optional Action callbacks for potential drag, drag begin and drag end,
 * each after the base handler has run, so other code can react to scrolling.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CustomScrollRect : ScrollRect
{
	public System.Action OnDragInitialize { get; set; }
	public System.Action OnDragBegin { get; set; }
	public System.Action OnDragEnd { get; set; }
	
	public override void OnInitializePotentialDrag(PointerEventData eventData)
	{
		base.OnInitializePotentialDrag(eventData);
		
		OnDragInitialize?.Invoke();
	}
	
	public override void OnBeginDrag(PointerEventData eventData)
	{
		base.OnBeginDrag(eventData);
		
		OnDragBegin?.Invoke();
	}

	public override void OnEndDrag(PointerEventData eventData)
	{
		base.OnEndDrag(eventData);
	
		OnDragEnd?.Invoke();
	}
}
