using System;
using UnityEngine;

[Serializable]
public class SpriteWithId
{
	public string Id;
	public Sprite Sprite;
}
