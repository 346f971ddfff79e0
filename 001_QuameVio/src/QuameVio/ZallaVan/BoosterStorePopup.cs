/*
 * Close popup that fills a store list from a database of booster types, creating one tile per type
 * that the booster database resolves. Tile clicks are forwarded through
 * ClickBoosterStoreElementEvent. Callers refresh tile counts and activation from an inventory and
 * a booster manager, and UnloadBoosters destroys every tile.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan
{
    public class BoosterStorePopup : ClosePopup
    {
        [SerializeField]
        protected  Transform              m_collectionParent; // Used for bubble store also.
        [SerializeField]
        BoosterStoreElement               m_boosterStoreElementPrefab;
        [SerializeField]
        BoosterStoreDatabase              m_boosterStoreDatabase;
        [SerializeField]
        BoosterDatabase                   m_boosterDatabase;

        List<BoosterStoreElement>         m_boosterStoreElements;

        public event Action<BoosterInfo>  ClickBoosterStoreElementEvent;


        /// <summary>
        /// The list is created here, so loading or unloading before Awake would find it null.
        /// </summary>
        void Awake()
        {
            m_boosterStoreElements = new List<BoosterStoreElement>();
        }

        /// <summary>
        /// Appends tiles without clearing, so calling it twice without UnloadBoosters leaves
        /// duplicates; types with no info are skipped.
        /// </summary>
        public void LoadBoosters()
        {
            // do not overlaod the list of boosters that we are set to show
            for (int i = 0; i < m_boosterStoreDatabase.boosterTypes.Length; i++)
            {
                BoosterType boosterType = m_boosterStoreDatabase.boosterTypes[i];
                BoosterInfo boosterInfo = m_boosterDatabase.GetBoosterInfo(boosterType);

                if (boosterInfo != null)
                {
                    CreateBoosterStoreElement(boosterInfo);
                }
            }
        }

        public void UnloadBoosters()
        {
            int count = m_boosterStoreElements.Count;

            // Iterates backwards because DestroyBoosterStoreElement removes each tile from this
            // list.
            for (int i = count - 1; i >= 0 ; i--)
            {
                DestroyBoosterStoreElement(m_boosterStoreElements[i]);
            }

            // Clears any entries left behind, e.g. tiles already destroyed, which fail the null
            // check in DestroyBoosterStoreElement and so are not removed there.
            m_boosterStoreElements.Clear();
        }

        /// <summary>
        /// Parents the tile with worldPositionStays false so it keeps its prefab layout values
        /// under the list parent, then subscribes to it before storing it.
        /// </summary>
        protected virtual void CreateBoosterStoreElement(BoosterInfo boosterInfo)
        {
            BoosterStoreElement boosterStoreElement = Instantiate(m_boosterStoreElementPrefab);
            boosterStoreElement.gameObject.transform.SetParent(m_collectionParent, false);
            boosterStoreElement.Init(boosterInfo);
            boosterStoreElement.ClickBoosterStoreButtonEvent += OnClickBoosterStoreElementEvent;
            m_boosterStoreElements.Add(boosterStoreElement);
        }

        /// <summary>
        /// Unsubscribes before destroying, so the tile no longer calls back into this popup.
        /// </summary>
        protected virtual void DestroyBoosterStoreElement(BoosterStoreElement boosterStoreElement)
        {
            if (boosterStoreElement)
            {
                m_boosterStoreElements.Remove(boosterStoreElement);
                boosterStoreElement.ClickBoosterStoreButtonEvent -= OnClickBoosterStoreElementEvent;
                Destroy(boosterStoreElement.gameObject);
            }
        }
        
        /// <summary>
        /// For each tile, the owned count is the inventory quantity of the matching type, or 0 if
        /// the type is not in the inventory's item list, e.g. a type missing from GetItems shows
        /// the plus image; activation comes from the booster manager.
        /// </summary>
        public void UpdateBoosterStoreElementsButtonStates(Inventory<BoosterType> boosterInventory, BoosterManager boosterManager)
        {
            BoosterType[] boosterTypes = boosterInventory.GetItems();
            for (int i = 0; i < m_boosterStoreElements.Count; i++)
            {
                BoosterStoreElement boosterStoreElement = m_boosterStoreElements[i];

                int           inventoryCount      = 0;

                for (int j = 0; j < boosterTypes.Length; j++)
                {
                    if (boosterStoreElement.boosterInfo.boosterPrefab.boosterType == boosterTypes[j])
                    {
                        inventoryCount = boosterInventory.GetQuantity(boosterTypes[j]);
                        break;
                    }
                }

                bool          isBoosterActivated  = boosterManager.IsBoosterActivated(boosterStoreElement.boosterInfo.boosterPrefab.boosterType);

                boosterStoreElement.UpdateButtonState(inventoryCount, isBoosterActivated);
            }
        }

        void OnClickBoosterStoreElementEvent(BoosterInfo boosterInfo)
        {
            if (ClickBoosterStoreElementEvent != null)
            {
                ClickBoosterStoreElementEvent(boosterInfo);
            }
        }
    }
}
