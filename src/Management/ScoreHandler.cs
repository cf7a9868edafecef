/*
 * Holds the current score and lives, raises an event on every write, and keeps the high score in
 * PlayerPrefs under a configurable key.
 */
namespace Dravidor.HungrySnake.Management
{
    using UnityEngine;
    using UnityEngine.Events;

    public class ScoreHandler : MonoBehaviour
    {
        [System.Serializable]
        public class ScoreEvent : UnityEvent<int> { }

        [System.Serializable]
        public class LivesEvent : UnityEvent<int> { }

        [System.Serializable]
        public class PlayerDiedEvent : UnityEvent<int> { }

        [System.Serializable]
        public class ExtraLifeEvent : UnityEvent<int> { }

        [SerializeField]
        private string _highscorePrefsKey = "HIGHSCORE";

        private int _currentScore = 0;

        private int _currentLives = 3;

        public ScoreEvent onScoreChanged = new ScoreEvent();

        public LivesEvent onLivesChanged = new LivesEvent();

        public PlayerDiedEvent onDeath = new PlayerDiedEvent();

        public ExtraLifeEvent onExtraLife = new ExtraLifeEvent();
        
        public bool Invulnerable
        { 
            set;
            get;
        }

        public bool Cheat
        { 
            set;
            get;
        }

        public int CurrentScore
        {
            get { return _currentScore; }
            set
            {
                _currentScore = value;
                // Fires on every write, even when the value is unchanged.
                onScoreChanged.Invoke(value);
            }
        }

        public int CurrentLives
        {
            get { return _currentLives; }
            set
            {
                // Only decreases are blocked. With 3 lives and Invulnerable set, a write of 2 is
                // dropped with no events, while a write of 4 goes through.
                if (Invulnerable || Cheat)
                {
                    if (value < _currentLives)
                    {
                        return;
                    }
                }

                // onExtraLife and onDeath fire before the field changes, so their listeners read
                // the old CurrentLives but receive the new count. Going from 3 to 2 gives
                // onDeath(2), then the store, then onLivesChanged(2). Writing the same value fires
                // only onLivesChanged.
                if (value > _currentLives)
                { 
                    onExtraLife.Invoke(value);
                }
                else if (value < _currentLives)
                { 
                    onDeath.Invoke(value);
                }
                _currentLives = value;
                onLivesChanged.Invoke(value);
            }
        }

        public int GetHighScore()
        { 
            int score = PlayerPrefs.GetInt(_highscorePrefsKey, 0);
            return score;
        }

        public bool ApplyScore()
        { 
            int newScore = CurrentScore;
            int oldScore = GetHighScore();
            // The comparison is strictly greater, so a tie leaves the stored score unchanged and
            // returns false.
            if (newScore > oldScore)
            {
                SetHighScore(newScore);
                return true;
            }
            return false;
        }

        private void SetHighScore(int score)
        { 
            PlayerPrefs.SetInt(_highscorePrefsKey, score);
        }
    }
}
