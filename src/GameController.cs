/*
 * Drives game flow. It keeps a history of game states and sends lifecycle events that other
 * components subscribe to. SetGameState moves a state to the top of the history, clearing it on
 * MENU, and raises OnGameStateChangedEvent; SetGameStateFromBack drops the top state. StartGame,
 * ContinueGame, GameEnd, ResetGame and ShowMenu set IsGameStarted, fire the matching action and
 * switch state. PreGameEnd is guarded so it fires once per round, and the test methods jump to a
 * level through LevelController and start the game.
 */
using System;
using System.Collections.Generic;

using Game.LevelController;

using Sound;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


    public class GameController : MonoBehaviour {

        #region MorePowerups
        public static bool MorePowerupsDebugMode;
        public void MorePowerups(bool state)
        {
            MorePowerupsDebugMode = state;
        }
        #endregion
        
        private static GameController instance;

        /// <summary>
        /// Found with FindObjectOfType on first access and null if the scene has none, which is why
        /// listeners check it before unsubscribing in OnDestroy.
        /// </summary>
        public static GameController Instance {
            get {
                if (instance == null) {
                    instance = FindObjectOfType<GameController>();
                }

                return instance;
            }
        }

        public delegate void GameStateChangedDelegate(GameState fromState, GameState toState, params object[] args);

        public event GameStateChangedDelegate OnGameStateChangedEvent;

        /// <summary>
        /// These are plain delegate fields, not events, so besides += and -= any code can invoke or
        /// replace them.
        /// </summary>
        public UnityAction<int> OnGameStartEvent;
        public UnityAction<int> OnGameContinueEvent;
        public UnityAction OnGameResetEvent;
        public UnityAction OnPreGameEndEvent;
        public UnityAction OnGameEndEvent;
        public UnityAction<bool> OnLevelEndEvent;

        private bool preGameEndEventFired;

        public InputField input;

        /// <summary>
        /// Ordered oldest to newest, and the last entry is the current state. An empty history
        /// reads as MENU.
        /// </summary>
        private List<GameState> statesHistory = new List<GameState>();

        public GameState CurrentGameState {
            get {
                if (statesHistory.Count > 0) {
                    return statesHistory[statesHistory.Count - 1];
                }

                return GameState.MENU;
            }
        }

        public GameState? LastGameState {
            get {
                if (statesHistory.Count > 1) {
                    return statesHistory[statesHistory.Count - 2];
                }

                return null;
            }
        }

        public void SetLastGameState() {
            if (LastGameState.HasValue) {
                SetGameStateFromBack();
            }
            else {
                SetGameState(GameState.MENU);
            }
        }

        /// <summary>
        /// Removes the current state by value. SetGameState keeps each state at most once, so this
        /// drops only the top entry. Listeners get an empty args array.
        /// </summary>
        public void SetGameStateFromBack() {
            var fromState = CurrentGameState;
            var toState = LastGameState;

            if (toState.HasValue) {
                statesHistory.Remove(fromState);
                OnGameStateChangedEvent?.Invoke(fromState, toState.Value);
            }
        }

        public void SetGameState(GameState state, params object[] args) {
            // Asking for the current state is a no-op and raises no event.
            if (state == CurrentGameState) {
                return;
            }

            var fromState = CurrentGameState;

            if (state == GameState.MENU) {
                statesHistory.Clear();
            }
            else {
                // Removing before adding keeps each state at most once. For example, MENU,
                // GAMEPLAY, RESCUE followed by SetGameState(GAMEPLAY) gives MENU, RESCUE,
                // GAMEPLAY.
                statesHistory.Remove(state);
            }

            statesHistory.Add(state);

            OnGameStateChangedEvent?.Invoke(fromState, state, args);
        }

        public bool IsGameStarted { get; private set; }

        private void Awake() {
            Application.targetFrameRate = 60;
            gameObject.AddComponent<TimeController>();
        }

        private void Start() {
            if (input) {
                input.keyboardType = TouchScreenKeyboardType.NumberPad;
            }

            // An empty history already reads as MENU, so this call returns early: it adds nothing
            // and raises no event.
            SetGameState(GameState.MENU);
        }

        public void StartGame() {
            IsGameStarted = true;

            // Re-arms the guard so this round's PreGameEnd can fire.
            preGameEndEventFired = false;

            SetGameState(GameState.GAMEPLAY);
            OnGameStartEvent?.Invoke(LevelController.Instance.CurrentLevel);
        }

        public void PreGameEnd() {
            // GameEnd calls this too, so the guard makes OnPreGameEndEvent fire once even if
            // PreGameEnd was already called directly.
            if (preGameEndEventFired) {
                return;
            }

            preGameEndEventFired = true;

            OnPreGameEndEvent?.Invoke();
        }


        public void GameEnd(bool levelDone) {
            PreGameEnd();

            IsGameStarted = false;

            OnGameEndEvent?.Invoke();

            if (levelDone) {
                OnLevelEndEvent?.Invoke(true);

                // The level-done sound plays only when this level unlocked no powerup.
                if (LevelController.Instance.IsNowUnlockedPowerUp == Powerups.PowerupEnumType.None) {
                    GuiSoundManager.Instance.PlaySound(GuiSoundTypeEnum.LevelDone);
                }
                
                SetGameState(GameState.MENU);
            }
            else {
                GuiSoundManager.Instance.PlaySound(GuiSoundTypeEnum.LevelFail);
                // On failure the state becomes RESCUE rather than MENU. From there ContinueGame
                // resumes play and LevelFail goes back to MENU.
                SetGameState(GameState.RESCUE);
            }
        }

        public void LevelFail() {
            OnLevelEndEvent?.Invoke(false);
            SetGameState(GameState.MENU);
        }

        public void ResetGame() {
            IsGameStarted = false;
            OnGameResetEvent?.Invoke();

            // Listeners see the reset event before the start event.
            StartGame();
        }

        public void ContinueGame() {
            IsGameStarted = true;
            preGameEndEventFired = false;

            SetGameState(GameState.GAMEPLAY);
            // Continue passes the count of destroyed obstacles, while start passes the level
            // number.
            OnGameContinueEvent?.Invoke(LevelController.Instance.DestroyedObstaclesCount);
        }

        public void ShowMenu() {
            IsGameStarted = false;
            OnGameResetEvent?.Invoke();

            SetGameState(GameState.MENU);
        }

        public void TestLevel() {
            string val = input.text;

            input.text = string.Empty;

            try {
                int result = int.Parse(val);

                // The typed number counts from 1: "3" tests level index 2, and "0" or negatives
                // are ignored. Text that is not a number makes int.Parse throw, and the exception
                // is logged.
                result--;

                if (result >= 0) {
                    LevelController.Instance.TestLevel(result);

                    StartGame();
                }
            }
            catch (Exception e) {
                Debug.LogError(e.Message);
            }
        }

        public void TestNextLevel() {
            LevelController.Instance.TestLevel(LevelController.Instance.CurrentLevel + 1);

            StartGame();
        }

        public void TestPrevLevel() {
            // Clamps at zero, so from level 0 this replays level 0.
            int prevLvl = Mathf.Clamp(LevelController.Instance.CurrentLevel - 1, 0, LevelController.Instance.CurrentLevel);
            LevelController.Instance.TestLevel(prevLvl);

            StartGame();
        }
    }
