/*
 * Makes foam bubbles that pop when the thrown bubble sweeps through them, instead of through
 * physics collisions. Static state shared by every foam bubble records the thrown bubble and its
 * last position. OnBubbleThrown sets that state, and OnBubbleLanded or OnTurnEnd clears it. In
 * each physics step, the first live foam bubble to run FixedUpdate casts a circle along the path
 * the thrown bubble moved since the last cast and pops each FoamBubble it hits. The fixed-time
 * check stops the other foam bubbles from repeating the cast in the same step.
 */
using UnityEngine;
 
 namespace QuameVio.BubbleShooter
 {
     public class FoamBubble : BaseBubble, IHandleBubbleThrown, IHandleTurnEnd, IHandleBubbleLanded
     {
         [SerializeField]
         private GameObject m_artPrefab;
 
         /// <summary>
         /// A shared buffer of 25 hits. CircleCastNonAlloc reports no more than fit, so any further
         /// foam crossed in one step is not popped.
         /// </summary>
         private static RaycastHit2D[] m_results = new RaycastHit2D[25];
         
         /// <summary>
         /// Turn collider off because we simulate the ping
         /// </summary>
         public override bool CollisionEnabled
         {
             get { return false; }
         }
 
         public override void OnSpawn()
         {
             base.OnSpawn();
             
             SetArt(m_artPrefab, this.artPlacement);
         }
 
         /// <summary>
         /// Keeps live foam on layer 0, the only layer the cast's mask of 1 selects.
         /// </summary>
         private void Update()
         {
             if (isPopped || isScheduledToPop || isDropped)
             {
                 return;
             }
 
             gameObject.layer = 0;
         }
 
         private static IBubble m_thrownBubble;
         private static float m_lastFixedTime;
         private static Vector3? m_lastThrownBubblePosition;
         private void FixedUpdate()
         {
             if (isPopped || isScheduledToPop || isDropped)
             {
                 return;
             }
 
             if (m_thrownBubble == null)
             {
                 return;
             }
 
             // Unity's overloaded bool test also catches destroyed objects, which a plain null
             // check misses.
             if (m_thrownBubble.gameObject == null || !m_thrownBubble.gameObject)
             {
                 return;
             }
 
             if (board == null)
             {
                 return;
             }
 
             if (m_results == null)
             {
                 m_results = new RaycastHit2D[25];
             }
 
             gameObject.layer = 0;
 
             // Time.fixedTime is the same for every bubble within a step, so only the first caller
             // per step casts.
             if (Time.fixedTime > m_lastFixedTime)
             {
                 if (m_lastThrownBubblePosition != null)
                 {
                     var mask = 1;
                     Vector2 directionVector =
                         m_thrownBubble.gameObject.transform.position - m_lastThrownBubblePosition.Value;
                     // Skipped when the thrown bubble has not moved, since there is no direction
                     // to cast along.
                     if (directionVector != Vector2.zero)
                     {
                         // Sweeps a circle of cell radius from the last position along the
                         // movement, for exactly the distance moved. A move from (0,0) to (0,0.5)
                         // casts 0.5 upward, so consecutive casts cover the path without gaps.
                         var hits = Physics2D.CircleCastNonAlloc(
                             m_lastThrownBubblePosition.Value,
                             board.cellRadius,
                             directionVector,
                             m_results,
                             directionVector.magnitude,
                             mask);
 
                         for (var i = 0; i < hits; i++)
                         {
                             if (!m_results[i].collider)
                             {
                                 continue;
                             }
 
                             var bubble = m_results[i].collider.GetComponent<FoamBubble>();
                             if (bubble == null)
                             {
                                 continue;
                             }
 
                             bubble.Pop();
                         }
                     }
                 }
 
                 // Recorded even when no cast ran, so the next step sweeps from here.
                 m_lastThrownBubblePosition = m_thrownBubble.gameObject.transform.position;
                 m_lastFixedTime = Time.fixedTime;
             }
         }
 
         public void OnBubbleThrown(IBubble bubble)
         {
             m_thrownBubble = bubble;
             // Recorded at the throw so the first physics step sweeps from the throw point.
             m_lastThrownBubblePosition = bubble.gameObject.transform.position;
         }
 
         public void OnBubbleLanded(IBubble bubble)
         {
             m_thrownBubble = null;
             m_lastThrownBubblePosition = null;
         }
 
         public void OnTurnEnd()
         {
             m_thrownBubble = null;
             m_lastThrownBubblePosition = null;
         }
     }
 }
