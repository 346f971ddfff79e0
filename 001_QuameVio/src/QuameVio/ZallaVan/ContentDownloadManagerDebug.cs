/*
 * Every fifth button click deletes all cached and persistent content through
 * ContentDownloadManagerOld. The label is rewritten each frame with a fixed progress text.
 */
using UnityEngine;
using UnityEngine.UI;




namespace QuameVio.ZallaVan 
{
	public class ContentDownloadManagerDebug : MonoBehaviour 
	{
		public Button button;
		public Text text;

		private int clickCount = 0;


		void Start()
		{
			button.onClick.AddListener(OnClick);
		}


		void OnDestroy()
		{
			button.onClick.RemoveListener(OnClick);
		}


		void OnClick()
		{
			clickCount++;

			// Fires on clicks 5, 10, 15 and so on.
			if(clickCount%5 == 0)
				ContentDownloadManagerOld.DeleteEverything();
		}


		void Update()
		{
			text.text = "Progress 100%";
		}
	}
}
