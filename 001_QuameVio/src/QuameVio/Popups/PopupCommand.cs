using System;

namespace QuameVio.Popups
{
    /// <summary>
    /// Actions supported by the PopupService
    /// </summary>
    public enum PopupAction
    {
        Unknown = 0,
        Close,
        /// <summary>
        /// The only action that may carry a null popup.
        /// </summary>
        CloseAllReset, // Closes all popups and resets the popup service.
        OpenAndCloseOthers, // Used when you are trying to open a popup and close all the other popups. Mostly used for back-stack menu system popups.
        OpenAndPutOnTopOfStack // ignores popup stack and puts the opened popup on the top of the stack, closing the previous popup if the current one is open. Mostly used for non-menu popups.
    }

    /// <summary>
    /// Commands sent to the PopupService
    /// </summary>
    public struct PopupCommand : IEquatable<PopupCommand>
    {
        public IPopup Popup;
        public PopupAction Action;

        public PopupCommand(IPopup popup, PopupAction action)
        {
            Popup = popup;
            Action = action;
        }

        public bool Equals(PopupCommand other)
        {
            return other.Popup == Popup && other.Action == Action;
        }

        public override bool Equals(object obj)
        {
            if (obj is PopupCommand)
            {
                PopupCommand command = (PopupCommand)obj;
                return Equals(command);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Equal commands share a popup, so hashing only the popup keeps equal values hashing
        /// equal.
        /// </summary>
        public override int GetHashCode()
        {
            return Popup == null ? Action.GetHashCode() : Popup.GetHashCode();
        }

        public override string ToString()
        {
            var popupString = (Popup == null) ? "null" : Popup.ToString();
            return $"PopupCommand [Popup {popupString}, Action {Action}]";
        }
    }
}
