/*
 * A horizontal wave blast: Activate plays a sound and a detached effect, then schedules the
 * bubbles up to ten cells to the left and right of it, nearest pair first, and then schedules its
 * own pop. It reacts to a touch after activation, to Pop, or to ScheduleActivate from another
 * blast. ScheduleActivate locks the board until the delayed Activate runs, and m_hasLock records
 * that RemoveLock must release it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan {
  public class WaveBlastBubble : BaseBubble, IHandleBubbleTouchAfterActivation, ISchedulableActivation {

    [SerializeField]
    private GameObject m_artPrefab;

    [SerializeField]
    private GameObject m_blastVFX;

    [SerializeField]
    private AudioClip m_blastSFX;

    private bool m_hasActivated = false;

    [SerializeField]
    private float m_startDelay = 0.25f;

    [SerializeField]
    private float m_intervalDelay = 0.25f;

    private bool m_scheduled;

    // whether or not this object is responsible for the lock
    private bool m_hasLock = false;

    public override void OnSpawn() {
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

      if(m_blastSFX != null)
      {
        AudioManager.instance.PlaySoundEffect(m_blastSFX);       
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
        // The effect keeps identity rotation rather than the tilt used by other blasts.
        vfx.transform.rotation = Quaternion.identity;
        vfx.transform.SetParent(null, true);
      }

      int rings = 10;
      var popList = new HashSet<VectorHex>[rings];
      VectorHex leftPosition = Position;
      VectorHex rightPosition = Position;
      // Both positions move one cell outward per ring, so ring i holds the cells i + 1 steps to
      // either side; ring 9 is ten cells away.
      for(int i = 0; i < popList.Length; i++)
      {
        popList[i] = new HashSet<VectorHex>();
        leftPosition += VectorHex.Left;
        rightPosition += VectorHex.Right;
        popList[i].Add(rightPosition);
        popList[i].Add(leftPosition);
      }

      float maxDelay = 0;
      for(int i = 0; i < popList.Length; i++)
      {
        var bubblesToPop = popList[i];
        foreach(VectorHex position in bubblesToPop)
        {
          var bubbles = GetBubbleToPop(position);
          if (bubbles != null && bubbles.Count > 0)
          {
            for (int b = 0; b < bubbles.Count; b++)
            {
              var bubble = bubbles[b] as ISchedulableActivation;
              if (bubbles[b] != null)
              {
                // With the defaults, ring 0 goes at 0.25s and ring 9 at 2.5s. maxDelay counts only
                // cells that held bubbles, so the self-pop lands at 2.8s when ring 9 hit something
                // and at 0.3s when no cell did.
                float thisDelay = m_startDelay + i * m_intervalDelay;
                if(thisDelay > maxDelay) { maxDelay = thisDelay; }
                // A bubble that can schedule its own activation chains its blast at the same
                // delay; any other bubble is only scheduled to pop.
                if(bubble != null)
                {
                  bubble.ScheduleActivate(thisDelay);
                }else 
                {
                  bubbles[b].SchedulePop(thisDelay, false);
                }
              }
            }
          }
        }
      }
      SchedulePop(maxDelay + 0.3f, false);
      m_scheduled = false;
      base.Activate();
    }
    
    // ------------------------------
    // ISchedulableActivation methods
    // ------------------------------

		public void ScheduleActivate(float howMuchTime) {
			if (m_scheduled || isPopped || isDropped || isScheduledToPop) return;
			// The guard ensures one pending activation per bubble, and the board stays locked
			// until that delayed Activate has run.
			m_scheduled = true;
			m_hasLock = true;
			LockBoard();
			StartCoroutine(DoScheduleActivate(howMuchTime));
		}
    
		IEnumerator DoScheduleActivate(float howMuchTime) {
			yield return new WaitForSeconds(howMuchTime);
			Activate();
		}

    List<IBubble> GetBubbleToPop(VectorHex positionToPop)
    {
      var bubbles = board.GetCells( VectorHex.FromColumnRowCoordinates(positionToPop.col, positionToPop.row) );
      if (bubbles != null && bubbles.Count > 0)
      {
        return bubbles;
      }

      return null;
    }

    public virtual void OnBubbleTouchAfterActivation(IBubble bubble) {
      // Only a poppable wave bubble fires when touched.
      if (!isPoppable) return;
      Activate();
    }


  }
} 
