/*
 * A letter bubble that also carries a RandomIndex value, loaded from level data under its own key,
 * and destroys any extra artwork it holds when it is randomized or despawned.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using Boomlagoon.JSON;
using QuameVio.BubbleShooter;

#pragma warning disable 168

namespace QuameVio.ZallaVan {
  public class RandomLetterBubble : LetterBubble {
    [SerializeField]
    private GameObject[] m_editorArtwork;
    
    private GameObject m_newArt = null;

		private int m_randomIndex;

    public override void OnSpawn() {
      base.OnSpawn();
    }
    
    public override void OnDespawn() {
      ClearEditorArt();
      base.OnDespawn();
    }

		public int RandomIndex {
			get {
				return m_randomIndex;
			}
			set {
				m_randomIndex = value;
			}
		}

		protected override Dictionary<string, string> KeyAndPropertyNameMapping() {
			var keyMap = base.KeyAndPropertyNameMapping();
			// The base map is extended rather than replaced, so every inherited key still loads;
			// Dictionary.Add throws if the base map already holds this key.
			keyMap.Add("zallavan_randomletterindex", PropertyHelper<RandomLetterBubble>.GetProperty(x => x.RandomIndex).Name);
			return keyMap;
		}

    public override void Randomize(){
      base.Randomize();
      ClearEditorArt();
    }
    
    public override void Normalize(){
      base.Normalize();
    }
    
    private void ClearEditorArt(){
      if(m_newArt != null)
      {
        GameObject.Destroy(m_newArt);
      }
      m_newArt = null;
    }
  }
} 
