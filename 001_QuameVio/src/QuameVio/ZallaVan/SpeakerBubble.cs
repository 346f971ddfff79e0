/*
 * A rotating speaker bubble that fires a wedge-shaped blast in one of three directions, chosen by
 * BlastIndex. At each turn end, unless IsLocked is set, BlastIndex steps by RotationDirection and
 * wraps within 0 to 2, and the artwork turns to match. When activated, it plays its sound and a
 * pooled effect and hides its art. It then schedules three widening rings of cells along two hex
 * directions with growing delays, and finally schedules its own pop after the last ring.
 * ScheduleActivate locks the board, and m_hasLock tracks that lock until RemoveLock releases it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan {
  public class SpeakerBubble : BaseBubble, IHandleTurnEnd, IHandleBubbleTouchBeforeActivation, ISchedulableActivation {
    
    [SerializeField]
    private GameObject m_artPrefab;

    [SerializeField]
    private GameObject m_blastVFX;

    [SerializeField]
    private AudioClip m_blastSFX;

    private GameObject m_blastVFXInstance;

    private bool m_hasActivated = false;

    [SerializeField]
    private float m_startDelay = 0.25f;

    [SerializeField]
    private float m_intervalDelay = 0.25f;

    private bool m_scheduled;

    // whether or not this object is responsible for the lock
    private bool m_hasLock = false;

		private int m_blastIndex;

    private int m_rotationDirection = 1;

    private bool m_isLocked;

    public override void OnSpawn() {
      SetArt(m_artPrefab,artPlacement);
      if(RotationDirection == 0)
      {
        if(UnityEngine.Random.Range(0,100) < 50)
        {
          RotationDirection = -1;
        }
        else
        {
          RotationDirection = 1; 
        }
      }
      SetArt(m_artPrefab,artPlacement);
      UpdateTheArt();
      m_hasActivated = false;
      m_scheduled = false;
      base.OnSpawn();
    }

    public override void OnDespawn()
    {
      CleanUpEffectInstance();
      RemoveLock();
      base.OnDespawn();
    }

    void RemoveLock() {
      if (m_hasLock) {
        m_hasLock = false;
        UnlockBoard();
      }
    }

    public int BlastIndex
    {
      get{ return m_blastIndex;}
      set
      {
        m_blastIndex = value;
        // Wrapping only handles one-step moves: 2 + 1 becomes 0 and 0 - 1 becomes 2, but a loaded
        // value of 5 also becomes 0. The setter refreshes the art, so values loaded from level
        // data turn the artwork as well.
        if(m_blastIndex > 2){m_blastIndex = 0;}
        if(m_blastIndex < 0){m_blastIndex = 2;}
        UpdateTheArt();
      }
    }

    public int RotationDirection
    {
      get
      {
        return m_rotationDirection;    
      }
      set
      {
        m_rotationDirection = value;
        // Clamps to -1 or 1, with zero mapped to 1, so OnTurnEnd always moves BlastIndex by
        // exactly one step.
        if(m_rotationDirection == 0){m_rotationDirection = 1;};
        if(m_rotationDirection > 1){m_rotationDirection = 1;}
        if(m_rotationDirection < -1){m_rotationDirection = -1;}

      }
    }

    public bool IsLocked
    {
      get
      {
        return m_isLocked;
      }
      set
      {
        m_isLocked = value;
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


      if(m_blastVFX)
      {
        // Any earlier instance goes back to the pool first. The new effect is placed at the art,
        // rotated to the blast direction and kept parented to this bubble until
        // CleanUpEffectInstance returns it.
        CleanUpEffectInstance();
        m_blastVFXInstance = PoolManager.GetInstance(m_blastVFX);
        m_blastVFXInstance.transform.position = artPlacement.transform.position;
        m_blastVFXInstance.transform.localScale = Vector3.one;
        m_blastVFXInstance.transform.rotation = GetActualAngleEffect();
        m_blastVFXInstance.transform.SetParent(transform, true);
      }


      if(m_blastSFX != null)
      {
        AudioManager.instance.PlaySoundEffect(m_blastSFX);       
      }

      m_hasActivated = true;
      // Scaling to zero hides the art while the bubble waits for its own delayed pop.
      bubbleArt.transform.localScale = new Vector3(0,0,0);


      int rings = 3;
      var popList = new HashSet<VectorHex>[rings];
      var directionVectors = GetBlastDirectionVectors(BlastIndex);
      // Ring 0 is one step from Position along each of the two directions, and each later ring
      // steps every cell of the ring before it along both directions again. The HashSet stores a
      // position reached by more than one path only once per ring.
      for(int i = 0; i < popList.Length; i++)
      {
        popList[i] = new HashSet<VectorHex>();
        if(i==0)
        {
          popList[i].Add(Position + directionVectors[0]);
          popList[i].Add(Position + directionVectors[1]);
        }else{
          foreach(VectorHex position in popList[i-1])
          {
            popList[i].Add(position + directionVectors[0]);
            popList[i].Add(position + directionVectors[1]);
          }
        }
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
                // Each ring waits one more interval: with the defaults, ring 0 goes at 0.25s, ring
                // 1 at 0.5s and ring 2 at 0.75s. maxDelay follows only cells that held bubbles, so
                // the self-pop lands at 1.05s when ring 2 hit something and at 0.3s when nothing
                // was found.
                float thisDelay = m_startDelay + i * m_intervalDelay;
                if(thisDelay > maxDelay) { maxDelay = thisDelay; }
                if(bubble != null)
                {
                  bubble.ScheduleActivate(thisDelay);
                }else 
                {
                  bubbles[b].SchedulePop(thisDelay, true);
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
			m_scheduled = true;
			m_hasLock = true;
			LockBoard();
			StartCoroutine(DoScheduleActivate(howMuchTime));
		}
    
		IEnumerator DoScheduleActivate(float howMuchTime) {
			yield return new WaitForSeconds(howMuchTime);
			Activate();
		}

    /// <summary>
    /// The artwork and the effect use separate angle tables, each 120 degrees apart per index; for
    /// BlastIndex 1 the art sits at -60 and the effect at 120.
    /// </summary>
    Quaternion GetActualAngleArtwork()
    {
      Quaternion angle = Quaternion.identity;

      if(BlastIndex == 0)
      {
        angle = Quaternion.Euler(0,0,-180);
      } else if(BlastIndex == 1)
      {
        angle = Quaternion.Euler(0,0,-60);
      }else {
        angle = Quaternion.Euler(0,0,60);
      }

      return angle;
    }

    Quaternion GetActualAngleEffect()
    {
      Quaternion angle = Quaternion.identity;

      if(BlastIndex == 0)
      {
        angle = Quaternion.Euler(0,0,0);
      } else if(BlastIndex == 1)
      {
        angle = Quaternion.Euler(0,0,120);
      }else {
        angle = Quaternion.Euler(0,0,240);
      }

      return angle;
    }

    void UpdateTheArt()
    {
      artPlacement.localRotation = GetActualAngleArtwork();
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

    /// <summary>
    /// Any index other than 0 or 1 falls to the Left and UpLeft pair.
    /// </summary>
    static VectorHex[] GetBlastDirectionVectors(int blastIndex)
    {
      switch(blastIndex)
      {
        case 0:
          return new VectorHex[] {VectorHex.DownLeft, VectorHex.DownRight};
        case 1:
          return new VectorHex[] {VectorHex.Right, VectorHex.UpRight};
        default:
          return new VectorHex[] {VectorHex.Left, VectorHex.UpLeft};
      }
    }

    void CleanUpEffectInstance()
    {
      // The reference is cleared even when it is already null, so a later OnDespawn or Activate
      // cannot pool the same instance twice.
      if(m_blastVFXInstance != null)
      {
        PoolManager.PoolObject(m_blastVFXInstance);
      }
      m_blastVFXInstance = null;
    }

// ------------------
// IHandleTurnEnd
// ------------------

		public void OnTurnEnd ()
		{
      if(isPopped || isScheduledToPop || isDropped)
        return;

      // A locked speaker keeps its direction, but its art is still realigned every turn.
      if(!IsLocked)
      {
        BlastIndex += RotationDirection;
      }
      UpdateTheArt();
		}

    public virtual void OnBubbleTouchBeforeActivation(IBubble bubble) {
      if (!isPoppable) return;
      Activate();
    }

		protected override Dictionary<string, string> KeyAndPropertyNameMapping() {
			var keyMap = base.KeyAndPropertyNameMapping();
			keyMap.Add("zallavan_speakerBlastIndex", PropertyHelper<SpeakerBubble>.GetProperty(x => x.BlastIndex).Name);
			keyMap.Add("zallavan_speakerkDirection", PropertyHelper<SpeakerBubble>.GetProperty(x => x.RotationDirection).Name);
			keyMap.Add("zallavan_speakerkLocked", PropertyHelper<SpeakerBubble>.GetProperty(x => x.IsLocked).Name);
			return keyMap;
		}
  }

} 
