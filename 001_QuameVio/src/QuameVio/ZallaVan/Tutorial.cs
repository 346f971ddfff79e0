/*
 * Starts at most one tutorial controller each time Init runs. It first looks for an entry for the
 * current level; failing that, it picks the first bubble type on the board that has a tutorial the
 * player has not seen. Entries come from one of two serialized lists, chosen by the
 * TUTORIAL_COHORT constant and indexed lazily. Controllers reach the shared anchors and popups
 * through this object.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;
using QuameVio.ZallaVan;
using System.Collections.Generic;
using System;

namespace QuameVio.ZallaVan{
	/// <summary>
	/// Serialized entry tying a level number, an optional bubble whose type triggers the tutorial,
	/// and the controller prefab to spawn.
	/// </summary>
	[Serializable]
	public class LevelTutorialPair{
		public int level;
		public BaseBubble bubbleTarget;
		public BaseTutorialController tutorialPrefab;
	}

	public class Tutorial : MonoBehaviour {
		public Transform centerAnchor;
		public Transform leftAnchor;
		public Transform rightAnchor;
		public Transform topAnchor;
		public Transform bottomAnchor;

		public AnimatorPopup dim;
		public  TutorialTooltipPopup tutorialTooltip;
		public  AnimatorPopup tutorialArrow;
		public  AnimatorPopup aimingAnimation;
		public  ThreePanelTutorialPopup threePanelPopup;

		private Image m_dimImage;

		public RegularGame game { get; private set; }

		/// <summary>
		/// Write-only: true lets the dim image catch raycasts so UI beneath it can't be clicked,
		/// and false lets clicks pass through. The Image is fetched from dim on first use.
		/// </summary>
		public bool scrimSolid { 
			set{ 
				if(m_dimImage == null){
					m_dimImage = dim.GetComponent<Image>();
				}
				m_dimImage.raycastTarget = value;
			}
		}

		/// <summary>
		/// Set by Init and stays null when no tutorial applies, which keeps HasTutorialPopup false.
		/// </summary>
		BaseTutorialController activeTutorial;

		[SerializeField] private LevelTutorialPair[] tutorialList;
		[SerializeField] private LevelTutorialPair[] tutorialListA;

		[SerializeField] private bool m_disableAllTutorials  = false;

		private Dictionary<int,LevelTutorialPair> m_tutorialDatabase;
		/// <summary>
		/// Built once on first access and then cached. Keys are level - 1 to match the game's
		/// levelIndex, so an entry for level 5 is found when levelIndex is 4.
		/// </summary>
		private Dictionary<int,LevelTutorialPair> tutorialDatabase{
			get{
				if(m_tutorialDatabase == null){
					m_tutorialDatabase = new Dictionary<int, LevelTutorialPair>();

					if(GameConstants.strings["TUTORIAL_COHORT"] == "A"){
						LogIt.Jones("Using Tutorial AB Test Cohort - A", null);
						for(int i = 0; i < tutorialListA.Length; i++){
							// Add throws on a repeated key, so each level may appear only once in
							// the active list.
							m_tutorialDatabase.Add(tutorialListA[i].level - 1, tutorialListA[i]);
						}
					}else{
						for(int i = 0; i < tutorialList.Length; i++){
							m_tutorialDatabase.Add(tutorialList[i].level - 1, tutorialList[i]);
						}
					}
				}

				return m_tutorialDatabase;
			}
		}

		private Dictionary<Type,LevelTutorialPair> m_tutorialBubbleDatabase;
		/// <summary>
		/// Uses the same cohort choice but is keyed by the runtime type of each entry's
		/// bubbleTarget; entries without one are skipped, and a later entry for the same type
		/// replaces an earlier one.
		/// </summary>
		private Dictionary<Type,LevelTutorialPair> tutorialBubbleDatabase{
			get{
				if(m_tutorialBubbleDatabase == null){
					m_tutorialBubbleDatabase = new Dictionary<Type, LevelTutorialPair>();

					if(GameConstants.strings["TUTORIAL_COHORT"] == "A"){
						LogIt.Jones("Using Tutorial AB Test Cohort - A", null);
						for(int i = 0; i < tutorialListA.Length; i++){
							if(tutorialListA[i].bubbleTarget != null){
								m_tutorialBubbleDatabase[tutorialListA[i].bubbleTarget.GetType()] = tutorialListA[i];
							}
						}
					}else{
						for(int i = 0; i < tutorialList.Length; i++){
							if(tutorialList[i].bubbleTarget != null){
								m_tutorialBubbleDatabase[tutorialList[i].bubbleTarget.GetType()] = tutorialList[i];
							}
						}
					}

				}

				return m_tutorialBubbleDatabase;
			}
		}
		
		public void Init(RegularGame game) {
			this.game = game;

			// game is assigned before this check, so it is set even when no tutorial runs.
			if (m_disableAllTutorials || this.game.isMinimap) {
				return;
			}

			if(tutorialDatabase.ContainsKey(this.game.levelIndex)){

				// Marks the level tutorial's bubble type as seen so the type-based fallback won't
				// show it again; bubblesSeen is keyed by the type's full name.
				if (tutorialDatabase [this.game.levelIndex].bubbleTarget != null && !SaveService.instance.playerData.bubblesSeen.ContainsKey (tutorialDatabase [this.game.levelIndex].bubbleTarget.GetType ().ToString())) {
					SaveService.instance.playerData.bubblesSeen.Add (tutorialDatabase[this.game.levelIndex].bubbleTarget.GetType().ToString(), 0);
				}

				activeTutorial = Instantiate<BaseTutorialController>(tutorialDatabase[this.game.levelIndex].tutorialPrefab);
				activeTutorial.Init(this);
			} else {
				
				// Serves as a set of the distinct bubble types on the board; the values are
				// ignored.
				Dictionary<Type, int> dictionary = new Dictionary<Type, int>();

				IBubble[] bubbleArray = game.zallavanBubbleShooter.bubbleShooter.board.cells;

				for (int i = 0; i < bubbleArray.Length; i++) {
					if(!dictionary.ContainsKey(bubbleArray[i].GetType())) {
						dictionary.Add(bubbleArray[i].GetType(), 1);
					}
				}

				Type[] keyArray = new Type[dictionary.Count];
				dictionary.Keys.CopyTo(keyArray, 0);

				// Starts only the first unseen type that has a tutorial, marking it seen before
				// stopping.
				for (int i = 0; i < dictionary.Count; i++) {
					if(tutorialBubbleDatabase.ContainsKey(keyArray[i]) && !SaveService.instance.playerData.bubblesSeen.ContainsKey(keyArray[i].ToString())) {
						SaveService.instance.playerData.bubblesSeen.Add (keyArray[i].ToString(), 0);
						activeTutorial = Instantiate<BaseTutorialController>(tutorialBubbleDatabase[keyArray[i]].tutorialPrefab);
						activeTutorial.Init(this);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Editor action that bubble-sorts both lists by ascending level in place; only strictly
		/// smaller levels swap, so equal levels keep their order.
		/// </summary>
		[ContextMenu("Sort By Level")]
		public void Sort(){
			bool swapped = true;
			while(swapped){
				swapped = false;
				for(int i = 1; i < tutorialList.Length; i++){
					if(tutorialList[i].level < tutorialList[i-1].level){
						LevelTutorialPair temp = tutorialList[i-1];
						tutorialList[i-1] = tutorialList[i];
						tutorialList[i] = temp;
						swapped = true;
					}
				}
			}

			swapped = true;
			while(swapped){
				swapped = false;
				for(int i = 1; i < tutorialListA.Length; i++){
					if(tutorialListA[i].level < tutorialListA[i-1].level){
						LevelTutorialPair temp = tutorialListA[i-1];
						tutorialListA[i-1] = tutorialListA[i];
						tutorialListA[i] = temp;
						swapped = true;
					}
				}
			}
		}

		/// <summary>
		/// True only while a tutorial is active and its tooltip or three-panel popup is on, or the
		/// controller's HasPrefab returns true.
		/// </summary>
		public bool HasTutorialPopup{
			get{
				if(activeTutorial != null){

					if(tutorialTooltip.isOn){
						return true;
					}
					if(threePanelPopup.isOn){
						return true;
					}
					if(activeTutorial.HasPrefab()){
						return true;
					}
				}
				return false;
			}
		}
	}
}
