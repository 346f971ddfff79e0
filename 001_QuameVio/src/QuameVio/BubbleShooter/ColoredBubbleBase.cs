/*
 * Adds a color mask, randomization and match popping to a base bubble. Randomize draws a mask from
 * the assigned colorRandomizer, either as a plain draw or as a complement drawn once or each time.
 * Normalize clears the mask and labels the bubble with its randomizer's type. Activate flood-fills
 * from this bubble across hex neighbours of the same color and schedules staggered pops when at
 * least three are joined. A randomizable bubble needs colorRandomizer assigned before Randomize or
 * Normalize runs, and OnSpawn clears it.
 */
using System.Collections.Generic;
 using UnityEngine;
 using QuameVio.Extensions;
 using UnityEngine.UI;
 
 namespace QuameVio.BubbleShooter
 {
     /// <summary>
     /// Pairs a bubble with its breadth-first step count from the starting bubble. Activate uses
     /// that count to stagger the pop delays.
     /// </summary>
     public struct BubbleDistance
     {
         public IBubble bubble;
         public int distance;
         public BubbleDistance(IBubble bubble, int distance)
         {
             this.bubble = bubble;
             this.distance = distance;
         }
     }
 
     public class ColoredBubbleBase : BaseBubble, IRandomizable
     {
         public ColorRandomizer colorRandomizer { get; set; }
 
         public virtual bool isLayer
         {
             get { return false; }
         }
 
         public override BubbleColorMask bubbleColorMask
         {
             set
             {
                 base.bubbleColorMask = value;
                 // Unity's object test is false when the Text is unassigned or destroyed, so a
                 // bubble without a label still accepts colors.
                 if (randomBubbleText)
                 {
                     this.randomBubbleText.text = string.Empty;
                 }
             }
 
             get { return base.bubbleColorMask; }
         }
 
         /// <summary>
         /// Only this flag is a serialized field. Unity does not serialize the auto-properties
         /// below, so they must be set in code.
         /// </summary>
         [SerializeField]
         private bool m_isRandomizable;
         public bool isRandomizable
         {
             get
             {
                 return m_isRandomizable;
             }
 
             set
             {
                 m_isRandomizable = value;
             }
         }
         public global::RandomType randomType { get; set; }
         public bool isRandomComplement { get; set; }
         public RandomComplementMethod randomComplementMethod { get; set; }
         
         [SerializeField]
         private Text randomBubbleText;
         
         /// <summary>
         /// When forced, resets the randomizer's active random bubble and then always draws a plain
         /// random color, ignoring the complement settings. When not forced, defers to the overload
         /// without parameters.
         /// </summary>
         [ContextMenu("Randomize Me")]
         public virtual void Randomize(bool forced)
         {
             if (!isRandomizable)
             {
                 return;
             }
             
             if (forced)
             {
                 colorRandomizer.ResetActiveRandomBubble();
                 bubbleColorMask = colorRandomizer.GetRandomColor();
                 
                 HandleOnScreenEnter();
 
                 if (this.randomBubbleText != null)
                 {
                     this.randomBubbleText.text = string.Empty;
                 }
             }
             else
             {
                 Randomize();
             }
         }
 
         [ContextMenu("Randomize Me")]
         public virtual void Randomize()
         {
             if (!isRandomizable)
             {
                 return;
             }
 
             // Three outcomes: a plain draw when complement is off, GetRandomComplementOnce for
             // the Once method, and GetRandomComplementEach for any other method value.
             if (!isRandomComplement)
             {
                 bubbleColorMask = colorRandomizer.GetRandomColor();
             }
             else
             {
                 if (randomComplementMethod == RandomComplementMethod.Once)
                 {
                     bubbleColorMask = colorRandomizer.GetRandomComplementOnce();
                 }
                 else
                 {
                     bubbleColorMask = colorRandomizer.GetRandomComplementEach();
                 }
             }
             
             HandleOnScreenEnter();
 
             if (this.randomBubbleText != null)
             {
                 this.randomBubbleText.text = string.Empty;
             }
         }
 
         public virtual void Normalize()
         {
             if (!isRandomizable)
             {
                 return;
             }
 
             // Setting zero goes through the virtual setter, which also blanks randomBubbleText
             // before the label is written below.
             this.bubbleColorMask = 0;
             // Reads the randomizer's randomType, not this bubble's own randomType property.
             string debugText = colorRandomizer.randomType.ToString().ToUpper();
             if (isRandomComplement)
             {
                 // In complement mode the first character is replaced with O for Once or E for any
                 // other method. For example, an upper-cased name ABC becomes OBC.
                 debugText = (randomComplementMethod == RandomComplementMethod.Once ? 'O' : 'E') + debugText.Substring(1, debugText.Length - 1);
             }
 
             if (this.randomBubbleText == null)
             {
                 // Logs and returns, leaving the mask at zero and no label shown.
                 Debug.LogError("Cannot find randomBubbleText on " + debugText);
                 return;
             }
 
             this.randomBubbleText.text = debugText;
         }
 
 
         public override void Activate()
         {
             List<BubbleDistance> bubbles = GetConnectedBubblesWithSameColor(this);
 
             // The count includes this bubble, so three means this one plus two linked ones. With
             // distances 0, 1 and 2 the pops are scheduled at 0, 0.1 and 0.2.
             if (bubbles.Count >= 3)
             {
                 m_wasPoppedBy = PopCondition.BubbleThrown;
                 float delay = 0.0f;
                 float delayPerBubble = 0.1f;
                 foreach (var bubbleDistance in bubbles)
                 {
                     bubbleDistance.bubble.wasPoppedBy = PopCondition.BubbleThrown;
                     bubbleDistance.bubble.SchedulePop(delay + delayPerBubble * bubbleDistance.distance, false);
                 }
             }
 
             // Runs whether or not a match was found.
             base.Activate();
         }
 
         protected virtual List<BubbleDistance> GetConnectedBubblesWithSameColor(IBubble firstBubble)
         {
             List<BubbleDistance> validBubbles = new List<BubbleDistance>();
             HashSet<IBubble> checkedBubbles = new HashSet<IBubble>();
             List<BubbleDistance> queue = new List<BubbleDistance>();
             // Mirrors queue by bubble for membership tests. Both lists are added to and removed
             // from at the same index so they stay in step.
             List<IBubble> queueBubbles = new List<IBubble>();
 
             // A colorless or unpoppable start gives an empty list, so Activate pops nothing.
             if (!firstBubble.bubbleColorMask.HasColor())
             {
                 return validBubbles;
             }
 
             if (!firstBubble.isPoppable)
             {
                 return validBubbles;
             }
 
             queue.Add(new BubbleDistance(firstBubble, 0));
             queueBubbles.Add(firstBubble);
 
             // One buffer is refilled for each expanded cell instead of allocating per cell.
             VectorHex[] neighbors = new VectorHex[6];
 
             while(queue.Count > 0)
             {
 
                 // Taking from the front makes the search breadth-first, so each distance is the
                 // shortest step count from the start.
                 BubbleDistance bubble = queue[0];
 
                 validBubbles.Add(bubble);

                 checkedBubbles.Add(bubble.bubble);
 
                 queue.RemoveAt(0);
                 queueBubbles.RemoveAt(0);
 
                 // The cast assumes every bubble here is an IGridCell. Any other bubble throws
                 // InvalidCastException.
                 VectorHex position = ((IGridCell)bubble.bubble).Position;
                 position.GetNeighborsNonAlloc(neighbors);
 
                 foreach (VectorHex neighBorPosition in neighbors)
                 {
                     if (!board.IsValidGridPosition(neighBorPosition))
                     {
                         continue;
                     }
 
                     // Only layer 0 of the board is searched.
                     IBubble neighbor = board.GetCell(neighBorPosition.col, neighBorPosition.row, 0);
 
                     if (neighbor == null)
                     {
                         continue;
                     }
 
                     if (!neighbor.isPoppable)
                     {
                         continue;
                     }

                     if (checkedBubbles.Contains(neighbor) ||
                         queueBubbles.Contains(neighbor))
                     {
                         continue;
                     }

                     // Bubbles already scheduled are left out so they are not counted toward
                     // another match.
                     if (neighbor.isScheduledToPop)
                     {
                         continue;
                     }

                     // Compared against the bubble being expanded, not against the first bubble.
                     if (!neighbor.bubbleColorMask.IsColor(bubble.bubble.bubbleColorMask))
                     {
                         continue;
                     }
 
                     queue.Add(new BubbleDistance(neighbor, bubble.distance + 1));
                     queueBubbles.Add(neighbor);
                 }
             }
 
             return validBubbles;
         }
 
         /// <summary>
         /// If the base map already holds any of these keys, Dictionary.Add throws.
         /// </summary>
         protected override Dictionary<string, string> KeyAndPropertyNameMapping()
         {
             var dict = base.KeyAndPropertyNameMapping();
 
             dict.Add("colorMask", PropertyHelper<BaseBubble>.GetProperty(x => x.bubbleColorMask).Name);
             dict.Add("isRandomizable", PropertyHelper<ColoredBubble>.GetProperty(x => x.isRandomizable).Name);
             dict.Add("randomType", PropertyHelper<ColoredBubble>.GetProperty(x => x.randomType).Name);
             dict.Add("isRandomComplement", PropertyHelper<ColoredBubble>.GetProperty(x => x.isRandomComplement).Name);
             dict.Add("randomComplementMethod", PropertyHelper<ColoredBubble>.GetProperty(x => x.randomComplementMethod).Name);
 
             return dict;
         }
         
         public override void OnSpawn()
         {
             // Cleared so the bubble does not keep a randomizer from before this spawn. One must
             // be assigned again before randomizing.
             this.colorRandomizer = null;
 
             base.OnSpawn();
         }
     }
 }
