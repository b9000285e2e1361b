/*
 * Tracks one expedition session: the locations generated for it, which one is selected and which
 * one has a battle pending, plus a session counter and a summary line. Both selections are indexes
 * into the session location list, with -1 meaning none. Each method that rebuilds or clears the
 * list resets both indexes, so they never point into an old list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace KingReborn
{
    [Serializable]
    public class RuntimeExpeditionState
    {
        [SerializeField] private List<RuntimeLocationState> _currentSessionLocations = new List<RuntimeLocationState>();
        [SerializeField] private int _selectedLocationIndex = -1;
        [SerializeField] private int _pendingBattleLocationIndex = -1;
        [SerializeField] private int _sessionNumber = 0;
        [SerializeField] private string _lastExpeditionSummary = "No expeditions yet.";

        public IReadOnlyList<RuntimeLocationState> CurrentSessionLocations => _currentSessionLocations;
        public int SelectedLocationIndex => _selectedLocationIndex;
        public int PendingBattleLocationIndex => _pendingBattleLocationIndex;
        public int SessionNumber => _sessionNumber;
        public string LastExpeditionSummary => _lastExpeditionSummary;

        public bool HasActiveSession => _currentSessionLocations.Count > 0;
        public bool HasPendingBattle => _pendingBattleLocationIndex >= 0;
        public RuntimeLocationState SelectedLocationState => GetLocationState(_selectedLocationIndex);
        public RuntimeLocationState PendingBattleLocationState => GetLocationState(_pendingBattleLocationIndex);

        public void InitializeEmpty()
        {
            _currentSessionLocations.Clear();
            _selectedLocationIndex = -1;
            _pendingBattleLocationIndex = -1;
            // Set back to 0 so the next BeginNewSession is numbered #1.
            _sessionNumber = 0;
            _lastExpeditionSummary = "No expeditions yet.";
        }

        public void BeginNewSession(LocationData[] generatedLocations)
        {
            _currentSessionLocations.Clear();
            _selectedLocationIndex = -1;
            _pendingBattleLocationIndex = -1;
            // The counter grows even when no locations are given.
            _sessionNumber += 1;

            if (generatedLocations == null)
            {
                _lastExpeditionSummary = "Expedition session generated with 0 locations.";
                return;
            }

            for (int i = 0; i < generatedLocations.Length; i++)
            {
                LocationData locationData = generatedLocations[i];
                // Null entries are skipped, so indexes follow the filtered list: input [A, null,
                // B] puts B at index 1.
                if (locationData == null)
                {
                    continue;
                }

                _currentSessionLocations.Add(new RuntimeLocationState
                {
                    LocationData = locationData,
                    IsRevealed = true
                });
            }

            _lastExpeditionSummary = $"Expedition session #{_sessionNumber} generated.";
        }

        public void ClearCurrentSession()
        {
            // Keeps the session number and summary, unlike InitializeEmpty.
            _currentSessionLocations.Clear();
            _selectedLocationIndex = -1;
            _pendingBattleLocationIndex = -1;
        }

        public RuntimeLocationState GetLocationState(int index)
        {
            if (index < 0 || index >= _currentSessionLocations.Count)
            {
                return null;
            }

            return _currentSessionLocations[index];
        }

        public bool SelectLocation(int index)
        {
            RuntimeLocationState state = GetLocationState(index);
            // An invalid index leaves the current selection unchanged.
            if (state == null)
            {
                return false;
            }

            _selectedLocationIndex = index;
            return true;
        }

        public void SetPendingBattle(int index)
        {
            // Stored as given; PendingBattleLocationState resolves it through GetLocationState,
            // which yields null for indexes outside the list.
            _pendingBattleLocationIndex = index;
        }

        public void ClearPendingBattle()
        {
            _pendingBattleLocationIndex = -1;
        }

        public void SetLastSummary(string summary)
        {
            _lastExpeditionSummary = string.IsNullOrWhiteSpace(summary) ? "No expedition summary." : summary;
        }
    }
}
