/*
 * Holds serializable pairings of color masks with assets, and a colored bubble that swaps its art
 * whenever its color mask changes. The inspector-filled array of color, prefab and placement
 * entries becomes a dictionary on first lookup. The color setter finds the entry for the new mask
 * and passes its prefab and placement to SetArt. Normalize runs the base version and then, for
 * randomizable bubbles, shows the shared random-bubble art instead of any color-specific art.
 */
using UnityEngine;
 using UnityEngine.UI;
 using System.Collections.Generic;
 
 namespace QuameVio.BubbleShooter
 {
     [System.Serializable]
     public class ColorGameObjectPlacement
     {
         [BitMask(typeof(BubbleColorMask))]
         public BubbleColorMask color;
         public GameObject gameObject;
         public Transform placement;
 
         public ColorGameObjectPlacement()
         {
             color = 0;
             gameObject = null;
             placement = null;
         }
 
         public ColorGameObjectPlacement(BubbleColorMask color, GameObject gameObject, Transform placement)
         {
             this.color = color;
             this.gameObject = gameObject;
             this.placement = placement;
         }
     }
 
     [System.Serializable]
     public class ColorUnityColorPair
     {
         [BitMask(typeof(BubbleColorMask))]
         public BubbleColorMask m_colorMask;
         public UnityEngine.Color m_unityColor;
 
         public ColorUnityColorPair()
         {
             m_colorMask = 0;
             m_unityColor = UnityEngine.Color.black;
         }
 
         public ColorUnityColorPair(BubbleColorMask colorMask, Color color)
         {
             this.m_colorMask = colorMask;
             this.m_unityColor = color;
         }
     }
 
     [System.Serializable]
     public class ColorGameObjectPair
     {
         [BitMask(typeof(BubbleColorMask))]
         public BubbleColorMask color;
         public GameObject gameObject;
 
         public ColorGameObjectPair()
         {
             color = 0;
             gameObject = null;
         }
 
         public ColorGameObjectPair(BubbleColorMask color, GameObject gameObject)
         {
             this.color = color;
             this.gameObject = gameObject;
         }
     }
     
     public class ColoredBubble : ColoredBubbleBase
     {
         [SerializeField]
         private ColorGameObjectPlacement[] artPrefabPairs;
         
         /// <summary>
         /// Built only once, from artPrefabPairs, on first access. Changes to the array after that
         /// are not seen.
         /// </summary>
         private Dictionary<BubbleColorMask, ColorGameObjectPlacement> m_artPrefabs;
         private Dictionary<BubbleColorMask, ColorGameObjectPlacement> artPrefabs
         {
             get
             {
                 if (m_artPrefabs == null)
                 {
                     m_artPrefabs = new Dictionary<BubbleColorMask, ColorGameObjectPlacement>();
 
                     // Dictionary.Add throws on a duplicate key, so two entries with the same mask
                     // make the first lookup fail. A null array throws here as well.
                     foreach (ColorGameObjectPlacement pair in artPrefabPairs)
                     {
                         m_artPrefabs.Add(pair.color, pair);
                     }
                 }
 
                 return m_artPrefabs;
             }
         }
         
         [SerializeField]
         private GameObject randomBubbleArtPrefab;
         
         public override BubbleColorMask bubbleColorMask
         {
             get
             {
                 return base.bubbleColorMask;
             }
 
             set
             {
                 // Captured before the base setter runs so that the check below compares the old
                 // mask with the new one.
                 BubbleColorMask previousBubbleColorMask = base.bubbleColorMask;
 
                 base.bubbleColorMask = value;
 
                 // Art is rebuilt only when there is none yet or the mask really changed. Setting
                 // the current mask again while art exists does nothing further.
                 if (bubbleArt == null ||
                     previousBubbleColorMask != this.bubbleColorMask)
                 {
                     // The lookup needs an exact key match, so a mask that combines several colors
                     // needs its own entry.
                     if (artPrefabs.ContainsKey(bubbleColorMask))
                     {
                         SetArt(artPrefabs[bubbleColorMask].gameObject, artPrefabs[bubbleColorMask].placement);
                     }
                     else
                     {
                         LogIt.Warn(
                             this,
                             "Not setting art because we don't understand bubbleColorMask " + bubbleColorMask
                         );
 
                         // An unknown mask clears the art rather than leaving the previous color's
                         // art on screen.
                         SetArt(null, null);
                     }
                 }
             }
         }
 
         /// <summary>
         /// The base call sets the mask to zero through this class's setter. That setter swaps in
         /// the zero entry's art, or warns and clears the art if zero has no entry. The SetArt call
         /// below then replaces it with the random-bubble art.
         /// </summary>
         public override void Normalize()
         {
             base.Normalize();
 
             if (!isRandomizable)
             {
                 return;
             }
             // Uses the existing artPlacement because no color entry applies here.
             SetArt(randomBubbleArtPrefab, artPlacement);
         }
 
     }
 }
