/*
 * Base component that shows and hides a UI panel by tweening its anchored position, and optionally
 * its scale and CanvasGroup alpha, between two serialized poses using DOTween. Start initializes
 * this panel and every active nested one, snapping each to its starting pose and subscribing it to
 * GameController state changes. Panels with showOnStates then show in those states and hide in all
 * others. Panels with an empty list start hidden and move only on explicit Show or Hide calls.
 * Each transition fires ShowEvent or HideEvent at its start and ShowEndEvent or HideEndEvent when
 * it finishes.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI
{
    public class UiPanelAnim:MonoBehaviour
    {
        [SerializeField] private AnimParams showParams=new AnimParams();
        [SerializeField] private AnimParams hideParams=new AnimParams();
        [SerializeField] private bool fadeAlpha=true;
        [SerializeField] private bool scaleAnim=false;
        [SerializeField] private bool enableDisableObject = true;
        /// <summary>
        /// IsShowed is set when a transition starts, so during a tween it reports the target state,
        /// and IsAnimating tells whether that tween is still running.
        /// </summary>
        public bool IsShowed { get; private set; }
        public bool IsAnimating { get; private set; }
        [SerializeField] private List<GameState> showOnStates;
        public UnityEvent ShowEvent;
        public UnityEvent ShowEndEvent;
        public UnityEvent HideEvent;
        public UnityEvent HideEndEvent;
        
        private bool isInited = false;
        private RectTransform rectTrans;
        private CanvasGroup canvasGroup;
        /// <summary>
        /// Tweens of the current transition, which CleanTweens kills before any new transition
        /// starts.
        /// </summary>
        private List<Tweener> tweeners=new List<Tweener>();
        private List<Button> buttons=new List<Button>();
        
        

        protected virtual void OnDestroy()
        {
            if (GameController.Instance)
                GameController.Instance.OnGameStateChangedEvent -= GameStateChanged;
        }

        protected virtual void Start()
        {
            // The result includes this component itself, and inactive children are skipped. Init's
            // isInited guard means each panel is set up once, whichever Start reaches it first.
            var components = GetComponentsInChildren<UiPanelAnim>();
            foreach (var component in components)
            {
                component.Init();
            }
            var childrenButtons = GetComponentsInChildren<Button>();
            foreach (var button in childrenButtons)
            {
                // Only buttons whose nearest panel is this one are kept, so a nested panel's
                // buttons are switched by that panel alone.
                if(button.GetComponentInParent<UiPanelAnim>() != this)
                    continue;
                buttons.Add(button);
            }
        }

        public void Init()
        {
            if(isInited)
                return;
            isInited = true;
            rectTrans = GetComponent<RectTransform>();
            // The subscription happens here rather than in Start, so a panel set up by its
            // parent's Start already listens before its own Start runs.
            GameController.Instance.OnGameStateChangedEvent += GameStateChanged;
            if (showOnStates.Count > 0)
            {
                GameState gameState = GameController.Instance.CurrentGameState;
                if (showOnStates.Contains(gameState))
                {
                    // IsShowed is preset to the opposite state because Show and Hide return early
                    // when already in the requested state. This forces the instant transition to
                    // apply the pose and alpha and fire the events.
                    IsShowed = false;
                    Show(true);
                }
                else
                {
                    IsShowed = true;
                    Hide(true);
                }
            }
            else
            {
                IsShowed = true;
                Hide(true);
            }
        }

        private void GameStateChanged(GameState fromState, GameState toState, object[] args)
        {
            // An empty list makes the panel ignore state changes.
            if (showOnStates.Count > 0)
            {
                if (showOnStates.Contains(toState))
                {
                    Show();
                }
                else
                {
                    Hide();
                }
            }
        }

        public void Show(bool now = false)
        {
            // Show during a running hide goes ahead and reverses it, because DoAnim first kills
            // the current tweens.
            if(IsShowed)
                return;
            DoAnim(true, now,ShowEnd);
        }
        public void Hide(bool now = false)
        {
            if(!IsShowed)
                return;
            DoAnim(false, now,HideEnd);
        }

        private void DoAnim(bool status, bool now,UnityAction endAction)
        {
            // Clearing the old tweens first stops an interrupted transition's end action from
            // firing later, after the new transition has begun.
            CleanTweens();
            IsShowed = status;
            AnimParams animParams = status ? showParams : hideParams;
            // Jumping instantly to the opposite pose makes the tween always start from the
            // other end. The recursive call runs before this call's own steps and flips
            // IsShowed, so IsShowed is set back before they run.
            if (!now && animParams.alwaysFromBeginning)
            {
                if (status)
                {
                    Hide(true);
                }else
                {
                    Show(true);
                }
                IsShowed = status;
            }
            IsAnimating = true;
            // Buttons switch as soon as a transition starts, not when its tween ends, so a hiding
            // panel's buttons stop responding immediately.
            SetButtons(status);
            if (status)
            {
                if (enableDisableObject)
                    gameObject.SetActive(true);
                if(ShowEvent!=null)
                    ShowEvent.Invoke();
            }
            else
            {
                if(HideEvent!=null)
                    HideEvent.Invoke();
            }

            if (now)
            {
                // With now, the end action runs here, before the Fade below, so the end event
                // fires inside the Show or Hide call itself.
                rectTrans.anchoredPosition = animParams.pos;
                if (scaleAnim)
                    rectTrans.localScale = animParams.scale;
                endAction.Invoke();
            }
            else
            {
                Tweener tweener = rectTrans.DOAnchorPos(animParams.pos,animParams.duration);
                tweener.SetEase(animParams.posEase).SetDelay(animParams.delay);
                // Only the position tween carries the end action, so the transition ends when the
                // move finishes, even though the scale and fade tweens run alongside it.
                tweener.OnComplete(endAction.Invoke);
                tweeners.Add(tweener);
                if (scaleAnim)
                {
                    tweener = rectTrans.DOScale(animParams.scale,animParams.duration);
                    tweener.SetEase(animParams.scaleEase).SetDelay(animParams.delay);
                    tweeners.Add(tweener);
                }
            }
            Fade(animParams, status, now);
        }
        
        private void Fade(AnimParams animParams, bool status, bool now)
        {
            if (!fadeAlpha)
                return;
            // The CanvasGroup is looked up lazily and added if missing, so a fading panel needs
            // none set up beforehand.
            if (!canvasGroup)
            {
                canvasGroup = GetComponent<CanvasGroup>();
                if (!canvasGroup)
                {
                    canvasGroup = gameObject.AddComponent<CanvasGroup>();
                }
            }
            if (now)
            {
                canvasGroup.alpha = status ? 1f : 0f;
            }
            else
            {
                // The fade ends slightly before the move tween, and that move's end action then
                // sets the final alpha through Fade with now.
                Tweener tweener = canvasGroup.DOFade(status ? 1f : 0f, animParams.duration - 0.005f);
                tweener.SetEase(animParams.posEase).SetDelay(animParams.delay);
                tweeners.Add(tweener);
            }
        }

        private void SetButtons(bool state)
        {
            foreach (var button in buttons)
            {
                button.interactable = state;
            }
        }

        private void ShowEnd()
        {
            // Snaps to the exact show pose and alpha, both after a tween and at the end of an
            // instant show.
            IsAnimating = false;
            if (ShowEndEvent!=null)
                ShowEndEvent.Invoke();
            CleanTweens();
            rectTrans.anchoredPosition = showParams.pos;
            if (scaleAnim)
                rectTrans.localScale = showParams.scale;
            Fade(showParams, true, true);
        }
        private void HideEnd()
        {
            IsAnimating = false;
            if (HideEndEvent!=null)
                HideEndEvent.Invoke();
            CleanTweens();
            rectTrans.anchoredPosition = hideParams.pos;
            if (scaleAnim)
                rectTrans.localScale = hideParams.scale;
            Fade(hideParams, false, true);
            // HideEnd is the only place that deactivates the object, so an interrupted hide leaves
            // it active.
            if (enableDisableObject)
                gameObject.SetActive(false);
        }

        private void CleanTweens()
        {
            if (tweeners.Count > 0)
            {
                for (int i = 0; i < tweeners.Count; i++)
                {
                    // The end action is detached before each tween is killed.
                    tweeners[i].OnComplete(null);
                    tweeners[i].Kill();
                    tweeners[i] = null;
                }
                tweeners.Clear();
            }
        }
    }
}
