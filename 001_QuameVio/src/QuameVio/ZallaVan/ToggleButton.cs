/*
 * A Toggle that raises a plain C# event after each pointer click, once the standard Toggle click
 * handling has run.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

namespace QuameVio.ZallaVan
{
public class ToggleButton : Toggle 
{
	public event Action ClickEvent;

	public override void OnPointerClick(PointerEventData eventData)
	{
		base.OnPointerClick(eventData);
		if(ClickEvent != null)
		{
			ClickEvent();
		}
	}
}
}
