/*
 * Ends turns for the GameManager that initialized it. It refuses when the state is missing or the
 * run has finished. Otherwise, in a fixed order, it credits kingdom income, advances the turn
 * counter and hands control back so GameManager can resolve the endgame or notify listeners.
 * CurrentTurn reads 0 until a manager and state exist.
 */
using UnityEngine;

namespace KingReborn
{
    public class TurnManager : MonoBehaviour
    {
        private GameManager _gameManager;

        public void Initialize(GameManager gameManager)
        {
            _gameManager = gameManager;
        }

        public int CurrentTurn
        {
            get
            {
                if (_gameManager == null || _gameManager.CurrentRunState == null)
                    return 0;

                return _gameManager.CurrentRunState.CurrentTurn;
            }
        }

        [ContextMenu("Debug/End Turn")]
        public void EndTurn()
        {
            if (_gameManager == null || _gameManager.CurrentRunState == null)
            {
                Debug.LogWarning("[TurnManager] Cannot end turn: GameManager or state is missing.");
                return;
            }

            if (_gameManager.CurrentRunState.HasRunEnded)
            {
                Debug.LogWarning("[TurnManager] Cannot end turn: run is already finished.");
                return;
            }

            // Income is credited before the counter advances, and HandleTurnEnded runs last so
            // that it sees HasRunEnded as it stands after the advance.
            _gameManager.KingdomManager.ApplyTurnIncome();
            _gameManager.CurrentRunState.AdvanceTurn();
            _gameManager.HandleTurnEnded();
        }
    }
}
