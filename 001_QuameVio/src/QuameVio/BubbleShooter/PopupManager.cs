/*
 * Keeps popups in a list used as a stack, with the last entry as the active popup, and runs at
 * most one transition at a time. Adding a popup over another closes the current top first. When
 * that outro ends, the manager deactivates the closed popup and activates and opens the new top.
 * Open and Close do nothing while a transition is running, and the flags are cleared only by the
 * intro-end and outro-end callbacks. A popup's events are subscribed when it is first added and
 * unsubscribed at its outro end once it is no longer in the stack.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace QuameVio.BubbleShooter
{
	public class PopupManager : MonoBehaviour
	{
		private List<IPopup> m_popupStack;
		private List<IPopup> popupStack
		{
			get
			{
				if(m_popupStack == null)
				{
					m_popupStack = new List<IPopup>();
				}
				
				return m_popupStack;
			}
		}

		public event Action<IPopup> PopupIntroEndEvent;
		public event Action<IPopup> PopupOutroEndEvent;
		public event Action<IPopup> PopupIntroStartEvent;
		public event Action<IPopup> PopupOutroStartEvent;
		
		public bool isTransitioningIn { get; private set; }

		public bool isTransitioningOut { get; private set; }

		public bool isTransitioning
		{
			get
			{
				return isTransitioningIn || isTransitioningOut;
			}
		}

		public IPopup activePopup
		{
			get { return popupStack.Count > 0 ? popupStack[popupStack.Count - 1] : null; }
		}

		/// <summary>
		/// Lets QueuePopup accept at most one popup per frame. Later calls in the same frame are
		/// dropped after the log line.
		/// </summary>
		private int frameLastPopupOpened = 0;

		private void Awake()
		{
			isTransitioningIn = false;
			isTransitioningOut = false;
		}

		/// <summary>
		/// Open a popup and transition the popup in or out.
		/// </summary>
		public void OpenPopup(IPopup popup)
		{
			LogIt.Log(Time.frameCount + " PopupManager is queueing and opening "+popup);
			
			// Subscribes only on the first add, so handlers are not doubled. A repeated popup is
			// still appended a second time.
			if(!popupStack.Contains(popup))
			{
				popup.IntroEndEvent += OnPopupIntroEnded;
				popup.OutroEndEvent += OnPopupOutroEnded;
				popup.IntroStartEvent += OnPopupIntroStarted;
				popup.OutroStartEvent += OnPopupOutroStarted;
			}
			else
			{
				LogIt.Error("PopupManager", "Why are we double adding "+popup+" to the stack?");
			}
			
			popupStack.Add(popup);
			
			// For example, with stack [A], OpenPopup(B) gives [A, B] and closes A. When A's outro
			// ends, OnPopupOutroEnded deactivates A and opens B.
			if(popupStack.Count == 1)
			{
				Open(popup);
			}
			else 
			{
				Close(popupStack[popupStack.Count - 2]);
			}
		}

		public void QueuePopup(IPopup popup)
		{
			LogIt.Log(Time.frameCount + " PopupManager is opening "+popup);

			if(Time.frameCount > frameLastPopupOpened)
			{
				frameLastPopupOpened = Time.frameCount;

				if(!popupStack.Contains(popup))
				{
					popup.IntroEndEvent += OnPopupIntroEnded;
					popup.OutroEndEvent += OnPopupOutroEnded;
					popup.IntroStartEvent += OnPopupIntroStarted;
					popup.OutroStartEvent += OnPopupOutroStarted;
				}
				else
				{
					LogIt.Error("PopupManager", "Why are we double adding "+popup+" to the stack?");
				}

				popupStack.Add(popup);
				
				if(popupStack.Count == 1)
				{
					Open(popup);
				}
				else
				{
					Close(popupStack[popupStack.Count - 2]);
				}
			}
		}
		
		/// <summary>
		/// Inserts at the bottom of the stack, so the popup opens at once only if the stack was
		/// empty. Otherwise it waits until every popup above it has closed.
		/// </summary>
		public void StackPopup(IPopup popup)
		{
			if(!popupStack.Contains(popup))
			{
				popup.IntroEndEvent += OnPopupIntroEnded;
				popup.OutroEndEvent += OnPopupOutroEnded;
				popup.IntroStartEvent += OnPopupIntroStarted;
				popup.OutroStartEvent += OnPopupOutroStarted;
			}
			
			popupStack.Insert(0, popup);
			
			if(popupStack.Count == 1)
			{
				Open(popup);
			}
		}

		public void ClosePopup(IPopup popup)
		{
			LogIt.Log(Time.frameCount + " PopupManager is closing "+popup);

			if(popup == null)
			{
				LogIt.Error("PopupManager", "Cannot close a null popup");
				return;
			}

			int? index = null;
			// Searches from the top, so if the popup appears twice the most recent entry is
			// removed.
			for(int i = popupStack.Count - 1; i >= 0; i--)
			{
				if(popupStack[i] == popup)
				{
					index = i;
					break;
				}
			}

			if(index.HasValue == false)
			{
				LogIt.Error("PopupManager", "Can't find popup in stack.");
				return;
			}

			IPopup foundPopup = popupStack[index.Value];
			popupStack.RemoveAt(index.Value);

			// A popup that is not on, such as a queued one not yet shown, is only removed. A
			// closed one triggers the outro, and its end opens the next top.
			if(popup.isOn)
			{
				Close(foundPopup);
			}
		}

		/// <summary>
		/// Clears the flags and the stack without closing popups or unsubscribing their events.
		/// </summary>
		public void Reset()
		{
			isTransitioningIn = false;
			isTransitioningOut = false;
			popupStack.Clear();
		}

		private void OnPopupIntroStarted(IPopup popup)
		{
			if(PopupIntroStartEvent != null)
			{
				PopupIntroStartEvent(popup);
			}
		}
		
		private void OnPopupIntroEnded(IPopup popup)
		{
			isTransitioningIn = false;
			
			if(PopupIntroEndEvent != null)
			{
				PopupIntroEndEvent(popup);
			}
			
			// Close is refused while an intro runs. If another popup was pushed during this intro,
			// this popup is closed now. For example, with A opening, OpenPopup(B) cannot close A;
			// when A's intro ends, A is not on top, so it closes and B opens after A's outro.
			if(popupStack.Count > 0 && popupStack[popupStack.Count - 1] != popup)
			{
				Close(popup);
			}
		}

		private void OnPopupOutroStarted(IPopup popup)
		{
			if(PopupOutroStartEvent != null)
			{
				PopupOutroStartEvent(popup);
			}
		}

		private void OnPopupOutroEnded(IPopup popup)
		{
			isTransitioningOut = false;
			
			if(!popupStack.Contains(popup))
			{
				popup.IntroEndEvent -= OnPopupIntroEnded;
				popup.OutroEndEvent -= OnPopupOutroEnded;
				popup.IntroStartEvent -= OnPopupIntroStarted;
				popup.OutroStartEvent -= OnPopupOutroStarted;
			}
			
			if(PopupOutroEndEvent != null)
			{
				PopupOutroEndEvent(popup);
			}
			
			popup.gameObject.SetActive(false);
			
			if(popupStack.Count > 0)
			{
				popupStack[popupStack.Count - 1].gameObject.SetActive(true);
				Open(popupStack[popupStack.Count - 1]);
			}
		}

		/// <summary>
		/// The flag is set before isOn so the intro-end callback can clear it. A refused Open is
		/// made up for later by OnPopupOutroEnded, which opens whatever is then on top.
		/// </summary>
		private void Open(IPopup popup)
		{
			if (isTransitioningIn || isTransitioningOut)
			{
				return;
			} 

			popup.gameObject.SetActive(true);
			isTransitioningIn = true;
			popup.isOn = true;
		}

		private void Close(IPopup popup)
		{
			if (isTransitioningIn || isTransitioningOut)
			{
				LogIt.Warn("Is Transitioning In : "+isTransitioningIn+"   Is Transitioning Out : "+isTransitioningOut);
				return;
			} 

			isTransitioningOut = true;
			popup.isOn = false;
		}
	}
}
