/*
 * Counts down timerCountDown seconds with a ticking clock sound once the show animation has ended,
 * and calls LevelFail when time runs out. ContinueGame stops the count and asks the plugin binding
 * for a video. The binding's static events then either continue the game or open NoVideoPopup. In
 * that second case the countdown restarts from the beginning once the popup has finished hiding.
 */
using Bindings;
using Sound;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Panels
{
    public class RescuePanel : UiPanelAnim
    {
        [SerializeField] private Text timerText;
        [SerializeField] private float timerCountDown = 10f;
        [SerializeField] private Image timerImage;
        private float time;
        private bool isCounting;

        protected override void OnDestroy()
        {
            ShowEvent.RemoveListener(ShowListener);
            ShowEndEvent.RemoveListener(ShowEndListener);
            HideEvent.RemoveListener(HideListener);
            PluginManagerBinding.VideoWatchedEvent -= VideoWatched;
            PluginManagerBinding.VideoNotAvailableEvent -= VideoNotAvailable;
            base.OnDestroy();
        }

        private void Awake()
        {
            ShowEvent.AddListener(ShowListener);
            ShowEndEvent.AddListener(ShowEndListener);
            HideEvent.AddListener(HideListener);
            PluginManagerBinding.VideoWatchedEvent += VideoWatched;
            PluginManagerBinding.VideoNotAvailableEvent += VideoNotAvailable;
        }

        private void VideoWatched()
        {
            GameController.Instance.ContinueGame();
        }

        private void VideoNotAvailable()
        {
            // NoVideoClosed removes itself when it runs, so each unavailable video leads to one
            // restart.
            NoVideoPopup.Instance.HideEndEvent.AddListener(NoVideoClosed);
            NoVideoPopup.Instance.Show();
        }

        private void NoVideoClosed()
        {
            NoVideoPopup.Instance.HideEndEvent.RemoveListener(NoVideoClosed);
            time = 0.005f;
            RefreshTimer();
            isCounting = true;
            GuiSoundManager.Instance.PlaySound(GuiSoundTypeEnum.Clock,true,0.5f);
        }

        private void ShowListener()
        {
            isCounting = false;
            time = 0.005f;
            RefreshTimer();
        }

        private void ShowEndListener()
        {
            isCounting = true;
            GuiSoundManager.Instance.PlaySound(GuiSoundTypeEnum.Clock,true,0.5f);
        }
        private void HideListener()
        {
            isCounting = false;
            GuiSoundManager.Instance.StopSound(GuiSoundTypeEnum.Clock,0.5f);
        }

        private void RefreshTimer()
        {
            // With timerCountDown 10 and time 0.005, the text shows (int)9.995+1 = 10, and at time
            // 9.5 it shows 1. The fill goes from 1 down toward 0.
            timerText.text = ((int)(timerCountDown-time)+1).ToString("N0");
            timerImage.fillAmount = 1f - (time / timerCountDown);
        }
        
        private void Update()
        {
            if (isCounting)
            {
                // Unscaled delta time keeps the countdown running even when Time.timeScale is 0.
                time += Time.unscaledDeltaTime;
                if (time > timerCountDown)
                {
                    // Close clears isCounting, so LevelFail is called only once per countdown.
                    Close();
                }
                else
                {
                    RefreshTimer();
                }
            }
        }

        public void Close()
        {
            isCounting = false;
            GameController.Instance.LevelFail();
        }
        public void RestartGame()
        {
            isCounting = false;
            GameController.Instance.ResetGame();
        }
        public void ContinueGame()
        {
            isCounting = false;
            GuiSoundManager.Instance.StopSound(GuiSoundTypeEnum.Clock,0.5f);
            PluginManagerBinding.Instance.TryShowVideo();
        }
    }
}
