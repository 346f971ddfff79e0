/*
 * Lists friends as SendHeartsPlayer rows, tracks how many are selected and sends the selected user
 * ids when the popup is confirmed. LoadPlayers rebuilds the rows only when the given players
 * differ from the cached ones, which _players keys by userId. Row clicks and the select-all toggle
 * both update _playersSelected and the select-all state. Every change ends in
 * SetSendHeartsButtonState, which enables the send button only when at least one player is
 * selected.
 */
using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan
{
    public class SendHeartsPopup : ConfirmCancelPopup
    {
        public event Action<string[]> SendHeartsButtonClickEvent;

        [SerializeField] private SendHeartsPlayer _sendHeartsPlayerPrefab = null;
        [SerializeField] private Transform _contentParent = null;
        [SerializeField] private ToggleButton _selectAllButton = null;
        [SerializeField] private Button _sendHeartsButton = null;

        /// <summary>
        /// Cached count of toggled rows; SetNumberOfPlayersSelected recounts it, while the
        /// select-all path sets it directly.
        /// </summary>
        private int _playersSelected = 0;

        private Dictionary<string, SendHeartsPlayer> _players = new Dictionary<string, SendHeartsPlayer>();

        protected override void OnEnable()
        {
            base.OnEnable();
            ConfirmEvent += OnConfirmEvent;
            _selectAllButton.ClickEvent += OnClickToggle;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            ConfirmEvent -= OnConfirmEvent;
            _selectAllButton.ClickEvent -= OnClickToggle;
        }

        /// <summary>
        /// When the ids match the cached rows, the existing rows and their toggles are kept, so a
        /// repeated call preserves the selection.
        /// </summary>
        public void LoadPlayers(SocialUserData[] players)
        {
            if(!CachedPlayersChanged(players))
            {
                return;
            }
            ResetPlayers();

            for(int i=0;i<players.Length;i++)
            {
                CreateSendHeartsPlayer(players[i]);
            }
            LogIt.Tom("players " + _players.Count + " " + _playersSelected);
            // The count comes from the fresh rows' toggles, so rows that start toggled on are
            // counted before the button state is set.
            SetNumberOfPlayersSelected();
            SetSendHeartsButtonState();
        }

        private void CreateSendHeartsPlayer(SocialUserData socialUserData)
        {
            SendHeartsPlayer sendHeartsPlayer = Instantiate(_sendHeartsPlayerPrefab);
            sendHeartsPlayer.Init(socialUserData);
            sendHeartsPlayer.ToggleClickedEvent += OnPlayerToggleClickedEvent;
            sendHeartsPlayer.transform.SetParent(_contentParent, false);

            // Dictionary.Add throws on a repeated userId, so the ids in one players array must be
            // distinct.
            _players.Add(sendHeartsPlayer.SocialUserData.userId, sendHeartsPlayer);
        }

        private bool CachedPlayersChanged(SocialUserData[] players) //if count is != or any user ids do not match
        {
            if(players.Length != _players.Count)
            {
                return true;
            }

            // An empty array with no cached rows still counts as a change, so it reaches
            // ResetPlayers and refreshes the count and the button.
            if(players.Length == 0)
            {
                return true;
            }

            for(int i=0;i<players.Length;i++)
            {
                string userId = players[i].userId;
                
                // Equal counts plus every id present means the same set; for example, ["a","b"]
                // against cached rows b and a returns false whatever the order.
                if(!_players.ContainsKey(userId))
                {
                    return true;
                }
            }
            return false;
        }

        public void LoadPlayerImage(string playerId, Texture2D profilePicture)
        {

            // Pictures for ids without a row, such as ones arriving after the list changed, are
            // dropped.
            if (_players.ContainsKey(playerId))
            {
                _players[playerId].SetProfilePicture(profilePicture);
            }
        }

        private void OnConfirmEvent()
        {
            if(SendHeartsButtonClickEvent != null)
            {
                SendHeartsButtonClickEvent(GetSelectedPlayers());
            }
        }

        private string[] GetSelectedPlayers()
        {
            List<string> selectedPlayers = new List<string>();
            // Ids come out in the dictionary's enumeration order, not necessarily the order
            // LoadPlayers received.
            foreach(SendHeartsPlayer sendHeartsPlayer in _players.Values)
            {
                if(sendHeartsPlayer.Toggled)
                {
                    selectedPlayers.Add(sendHeartsPlayer.SocialUserData.userId);
                }
            }
            return selectedPlayers.ToArray();
        }

        public void ResetPlayers()
        {
            foreach (SendHeartsPlayer sendHeartsPlayer in _players.Values)
            {
                sendHeartsPlayer.ToggleClickedEvent -= OnPlayerToggleClickedEvent;
                // Unsubscribing first stops rows awaiting destruction from calling back; Destroy
                // removes them at the end of the frame, while _players is cleared at once.
                Destroy(sendHeartsPlayer.gameObject);
            }
            _players.Clear();
            LogIt.Tom("players " + _players.Count + " " + _playersSelected);
            SetNumberOfPlayersSelected();
            SetSendHeartsButtonState();
        }

        private void OnClickToggle()
        {
            foreach (SendHeartsPlayer sendHeartsPlayer in _players.Values)
            {
                sendHeartsPlayer.SetToggle(_selectAllButton.isOn);
            }

            if(_selectAllButton.isOn)
            {
                // Set straight to the row count instead of recounting, since every row toggle was
                // just set to the select-all state.
                _playersSelected = _players.Count;
            }
            else
            {
                _playersSelected = 0;
            }

            SetSendHeartsButtonState();
        }

        private void OnPlayerToggleClickedEvent(bool toggle)
        {
            SetNumberOfPlayersSelected();
            // Select-all follows the rows: with 3 rows and 2 already on, checking the third gives
            // 3 == 3 and turns select-all on, and unchecking any row turns it off.
            if (_playersSelected == _players.Count)
            {
                _selectAllButton.isOn = true;
            }
            else
            {
                _selectAllButton.isOn = false;
            }

            SetSendHeartsButtonState();
        }

        private void SetSendHeartsButtonState()
        {
            if (_playersSelected == 0)
            {
                _sendHeartsButton.interactable = false;
            }
            else
            {
                _sendHeartsButton.interactable = true;
            }
        }

        private void SetNumberOfPlayersSelected()
        {
            _playersSelected = 0;
            foreach (SendHeartsPlayer sendHeartsPlayer in _players.Values)
            {
                if (sendHeartsPlayer.Toggled)
                {
                    _playersSelected++;
                }
            }
        }
    }
}
