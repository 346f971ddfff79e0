/*
 * A colored balloon bubble that repaints the bubbles around it and sets them off. OnBubbleThrown
 * stores the thrown bubble's color in potentialMask. Activate plays the pop sound and effect and
 * calls ShiftNeighbors, which gathers the cells within two hex steps and recolors each colored,
 * non-balloon bubble it finds to that mask. ShiftNeighbors also starts a delayed Activate on each
 * of those bubbles, then schedules the balloon's own pop and a timed unlock. m_scheduled holds off
 * Pop and Drop until UnlockAfterDelay clears it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan {
  public class WaterBalloonBubble : ColoredBubble, IHandleBubbleTouchBeforeActivation, ISchedulableActivation, IHandleBubbleThrown {

    [SerializeField]
    private GameObject m_artPrefab;

    [SerializeField]
    private GameObject m_blastVFX;

    private const int SUPER_HEIGHT = 9;

    private bool m_hasActivated = false, m_hasPopped = false;

    [SerializeField]
    private float m_startDelay = 0.25f;

    [SerializeField]
    private float m_intervalDelay = 0.25f;

    private bool m_scheduled;

    // whether or not this object is responsible for the lock
    private bool m_hasLock = false;

    /// <summary>
    /// Reused buffer that GetNeighborsNonAlloc fills with six positions on each call.
    /// </summary>
    VectorHex[] neighborIndices = new VectorHex[6] {new VectorHex(),new VectorHex(),new VectorHex(),new VectorHex(),new VectorHex(),new VectorHex()};
    
    // Color mask the balloon will apply to the bubbles around it
    public BubbleColorMask potentialMask;
    
    public override void OnSpawn() {
      potentialMask = BubbleColorMask.BUBBLE_COLOR_NONE;
      m_hasActivated = false;
      m_scheduled = false;
      SetArt(m_artPrefab, artPlacement);
      base.OnSpawn();
    }

    public override void OnDespawn() {
      RemoveLock();
      base.OnDespawn();
    }

    void RemoveLock() {
      if (m_hasLock) {
        m_hasLock = false;
        UnlockBoard();
      }
    }

    public override void Drop() {
      if (m_scheduled || isPopped || isDropped || isScheduledToPop) return;
      
      RemoveLock();
      base.Drop();
    }

    public override void Pop() {
      if (m_scheduled || isPopped || isDropped) return;
      
      Activate();
      RemoveLock();
      base.Pop();
    }

    public override void Activate()
    {
      if(m_hasActivated)
        return;

      m_hasActivated = true;

      if (popSfx != null && !m_hasPopped)
      {
        AudioManager.instance.PlaySoundEffect(popSfx);       
      }


      if(m_blastVFX)
      {
        GameObject vfx = null;
        if(m_blastVFX.GetComponent<IPoolable>() != null)
        {
          vfx = PoolManager.GetInstance(m_blastVFX);
        } else {
          vfx = GameObject.Instantiate(m_blastVFX);
        }
        vfx.transform.SetParent(transform, true);
        vfx.transform.localPosition = Vector3.zero;
        vfx.transform.localScale = Vector3.one;
        vfx.transform.rotation = Quaternion.Euler(-90,0,0);
        vfx.transform.SetParent(null, true);
      }

      ShiftNeighbors();
      base.Activate();
    }


    // ------------------------------
    // IHandleBubbleThrown methods
    // ------------------------------

		public void OnBubbleThrown(IBubble bubble) {
			var scheduledBubble = bubble as ColoredBubble;
			if(scheduledBubble != null) {
				potentialMask = scheduledBubble.bubbleColorMask;
			} 
      else {
				Debug.LogError("Taylor you forgot to deal with this special case where no color is set.");
				potentialMask = BubbleColorMask.BUBBLE_COLOR_RED;
			}
		}

    void ShiftNeighbors()
    {
      // The first ring is copied out because the loop below refills neighborIndices with each
      // neighbour's own neighbours.
      VectorHex[] neighborIndices2 = new VectorHex[6];
      List<VectorHex> popPositions = new List<VectorHex>();
      Position.GetNeighborsNonAlloc(neighborIndices);
      popPositions.AddRange(neighborIndices);
      for(int i = 0; i < neighborIndices.Length; i++)
      {
        neighborIndices2[i] = neighborIndices[i];
      }

      for(int n = 0; n < neighborIndices2.Length; n++)
      {
        VectorHex neighbor = neighborIndices2[n];
        if(!board.IsValidGridPosition(neighbor))
          continue;
        neighbor.GetNeighborsNonAlloc(neighborIndices);
        popPositions.AddRange(neighborIndices);
      }

      // popPositions is a List, so a cell reached from several neighbours is visited more than
      // once. The balloon's own cell is among them, but it and any other balloon are skipped by
      // the type check below.
      for(int i = 0; i < popPositions.Count; i++)
      {
        var position = popPositions[i];
        if(!board.IsValidGridPosition(position))
          continue;
        ColoredBubble neighborBubble = GetBubbleToPop(position) as ColoredBubble;
				WaterBalloonBubble balloonBubble = GetBubbleToPop(position) as WaterBalloonBubble;
        if(neighborBubble != null && balloonBubble == null)
        { // if there is no bubble, it will not return a ColoredBubble type obj
          neighborBubble.bubbleColorMask = potentialMask;
          // Every neighbour found is scheduled; the balloon's guard and lock are taken once.
          if (!m_scheduled)
          {
            m_scheduled = true;
            m_hasLock = true;
            LockBoard();
          }
          // With the defaults each recolored bubble activates 0.5s from now.
          StartCoroutine(DoScheduleActivate(neighborBubble, m_startDelay + m_intervalDelay));
        }
      }
      // With the defaults, the unlock comes at 0.6s and the self-pop at 0.7s. UnlockAfterDelay
      // therefore clears m_scheduled before the pop arrives, so Pop's guard does not block it.
      float waitForActivateFinish = m_startDelay + m_intervalDelay + 0.1f;
      // This lock is taken in every case and is matched by the UnlockBoard in UnlockAfterDelay;
      // the lock guarded by m_hasLock is released separately by RemoveLock.
      LockBoard();
      if(!m_hasPopped)
      {
				SchedulePop (waitForActivateFinish + 0.1f, false);
      }

      StartCoroutine(UnlockAfterDelay(waitForActivateFinish));
    }

    IEnumerator UnlockAfterDelay(float timer)
    {
      yield return new WaitForSeconds(timer);
      UnlockBoard();
			m_scheduled = false;
    }
    // ------------------------------
    // ISchedulableActivation methods
    // ------------------------------

		public void ScheduleActivate(float howMuchTime) {
			if (m_scheduled || isPopped || isDropped || isScheduledToPop) return;
			m_scheduled = true;
			m_hasLock = true;
			LockBoard();
			StartCoroutine(DoScheduleActivate(this, howMuchTime));
		}

    /// <summary>
    /// Activates the given bubble after the delay, but the guard and the lock belong to this
    /// balloon.
    /// </summary>
    public void ScheduleActivate(IBubble bubble, float howMuchTime) {
			if (m_scheduled || isPopped || isDropped || isScheduledToPop) return;
			m_scheduled = true;
			m_hasLock = true;
			LockBoard();
			StartCoroutine(DoScheduleActivate(bubble, howMuchTime));
		}
    
		/// <summary>
		/// Calls Activate on the given bubble rather than Pop.
		/// </summary>
		IEnumerator DoScheduleActivate(IBubble bubble, float howMuchTime) {
			yield return new WaitForSeconds(howMuchTime);
			bubble.Activate();
		}

    /// <summary>
    /// Returns the last entry in the cell, or null when the cell is empty.
    /// </summary>
    IBubble GetBubbleToPop(VectorHex positionToPop)
    {
      var bubbles = board.GetCells( VectorHex.FromColumnRowCoordinates(positionToPop.col, positionToPop.row) );
      if (bubbles != null && bubbles.Count > 0)
      {
        return bubbles[bubbles.Count - 1];
      }

      return null;
		}

    public virtual void OnBubbleTouchBeforeActivation(IBubble bubble) {
      if (!isPoppable) return;
      Activate();
    }


  }
} 
