/*
 * View model for the prize window's visibility, which changes only through TogglePrizeWindow and
 * flips at most once per frame.
 */
using UnityEngine;
using QuameVio.Popups;
using QuameVio.Windowing;
using QuameVio.Minimap;
using QuameVio.Gamepanel;
using QuameVio;
using QuameVio.ZallaVan;



namespace QuameVio.Minimap
{
    public class PrizeWindowViewModel : MonoViewModel, IPrizeWindowViewModel
    {
        private bool m_isPrizeWindowVisibleBackingField;
        private int m_lastFrameToggled;

        public bool IsPrizeWindowVisible
        {
            get
            {
                return m_isPrizeWindowVisibleBackingField;
            }

            private set
            {
                SetProperty(ref m_isPrizeWindowVisibleBackingField, value, "IsPrizeWindowVisible");
            }
        }

        public void TogglePrizeWindow()
        {
            // A second toggle in the same frame is ignored. A toggle at frame 120 records 120,
            // another call in that frame returns early, and frame 121 can toggle again.
            if(Time.frameCount <= m_lastFrameToggled)
            {
                return;
            }

            IsPrizeWindowVisible = !IsPrizeWindowVisible;
            m_lastFrameToggled = Time.frameCount;
        }

    }
}
