/*
 * Makes a column blast: Activate plays a sound and a detached effect, then schedules the bubbles
 * in the nine rows with lower row numbers to go off one row per interval, and then schedules its
 * own pop. Activation can come from a touch before activation, from Pop, or from another blast
 * through ScheduleActivate, which locks the board until the delayed Activate runs. m_hasLock
 * records that this instance owes that unlock, which RemoveLock pays back on Pop, Drop or
 * OnDespawn.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan {
  /// <summary>
  /// Class for top to 9 rocket shattered
  /// </summary>
  public class RocketBubble : BaseBubble, IHandleBubbleTouchBeforeActivation, ISchedulableActivation {

    [SerializeField]
    private GameObject m_artPrefab;

    [SerializeField]
    private GameObject m_blastVFX;

    [SerializeField]
    private AudioClip m_blastSFX;


    // the number of bubbles to be off by the blast, top to bottom
    private const int SUPER_HEIGHT = 9;

    private bool m_hasActivated = false;

    [SerializeField]
    private float m_startDelay = 0.25f;

    [SerializeField]
    private float m_intervalDelay = 0.25f;

    private bool m_scheduled;

    // whether or not this object is responsible for the lock
    private bool m_hasLock = false;

    public override void OnSpawn()
    {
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
      // A drop is ignored while this rocket's own activation is pending, or once it is popped,
      // dropped or due to pop, so a pending blast is not lost.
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
        // Parenting with a zero local position puts the effect on the bubble; unparenting with
        // worldPositionStays leaves it in place without following the bubble afterwards.
        vfx.transform.SetParent(transform, true);
        vfx.transform.localPosition = Vector3.zero;
        vfx.transform.localScale = Vector3.one;
        vfx.transform.rotation = Quaternion.Euler(-90,0,0);
        vfx.transform.SetParent(null, true);
      }

      PopBubbles();
      SchedulePop(m_startDelay, false);
      // Cleared after the neighbours and the self-pop are scheduled, so the guards in Pop and Drop
      // stop blocking this bubble once its blast has run.
      m_scheduled = false;
      base.Activate();
    }

    void PopBubbles()
    {
      // The side column depends on the rocket's own row parity: odd rows add 1 to col, even rows
      // subtract 1. Example: a rocket at row 5, col 3 with a 0.25 interval hits cols 4 and 3 of
      // row 4 at 0.25s, col 3 of row 3 at 0.5s, cols 4 and 3 of row 2 at 0.75s, and so on to row
      // -4 at 2.25s.
      int popDirection = row % 2 == 1 ? 1 : -1;

      for(int i = 1; i <= SUPER_HEIGHT; i++)
      {
        var rowToBlast = row - i;
        float delay = i * m_intervalDelay;

        if(i % 2 == 1) {
          SetOffBubble(VectorHex.FromColumnRowCoordinates(col + popDirection, rowToBlast), delay);
          SetOffBubble(VectorHex.FromColumnRowCoordinates(col, rowToBlast), delay);
        } else {
          SetOffBubble(VectorHex.FromColumnRowCoordinates(col, rowToBlast), delay);
        }
      }
    }

    void SetOffBubble(VectorHex positionToPop, float delay)
    {
      var bubbles = GetBubbleToPop(positionToPop);
      if (bubbles != null && bubbles.Count > 0)
      {
        for (int i = 0; i < bubbles.Count; i++)
        {
          // A bubble that can schedule its own activation chains its blast at the same delay; any
          // other bubble is just scheduled to pop.
          var bubble = bubbles[i] as ISchedulableActivation;
          if (bubbles[i] != null)
          {
            if(bubble != null)
            {
              bubble.ScheduleActivate(delay);
            } else {
              bubbles[i].SchedulePop(delay, false);
            }
          }
        }
      }
    }

    // ------------------------------
    // ISchedulableActivation methods
    // ------------------------------

		public void ScheduleActivate(float howMuchTime) {
			if (m_scheduled || isPopped || isDropped || isScheduledToPop) return;
			// The lock is taken before the coroutine starts, and m_hasLock marks this instance as
			// the one that must release it.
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

    public virtual void OnBubbleTouchBeforeActivation(IBubble bubble) {
      if (!isPoppable) return;
      Activate();
    }


  }
} 
