/*
 * Holds the inspector-editable segments of a wheel. Each segment has a colour, a starting bubble
 * count, a booster bubble count and an integer weight.
 */
using UnityEngine;
using FullInspector;
namespace QuameVio.ZallaVan{
	public class WheelProperties : BaseBehavior
	{

		public SegmentProperties[] wheelSegments;

		#region inner Class 

		[System.Serializable]
		public class SegmentProperties
		{
			public Color segmentColor;
			public int startBubbleCount;
			public int bubblesBooster;
			/// <summary>
			/// Range limits only the inspector slider to 0 to 100; nothing here checks the value in
			/// code or requires the weights to add up to any total.
			/// </summary>
			[Range(0, 100)]
			public  int weight; //we use int to allow more precise control

		}
		#endregion


		private void Start () 
		{
		
		}
		

		private void Update () 
		{
		
		}
	}

}
