/*
 * Schedules local game reminders whenever the app is paused and clears them when it resumes or
 * when this component wakes. It also registers for push notifications after the first level the
 * player completes.
 */
namespace Bindings
{
    using UnityEngine;

    // Notify user after one day.
    public class LocalNotificationBinding : MonoBehaviour
    {
        private void OnDestroy()
        {
            Utils.ApplicationPauseHelper.ApplicationPausedEvent -= ApplicationPaused;
            if (GameController.Instance != null)
            {
                GameController.Instance.OnLevelEndEvent -= LevelEnd;
            }
        }

        private void Awake()
        {
            ClearNotifications();

            GameController.Instance.OnLevelEndEvent += LevelEnd;
            Utils.ApplicationPauseHelper.ApplicationPausedEvent += ApplicationPaused;
        }

        private void LevelEnd(bool isDone)
        {
            // Register push notification on first success win.
            if (isDone)
            {
                // Unsubscribing here means push registration happens once per instance; failed
                // levels keep the handler attached.
                GameController.Instance.OnLevelEndEvent -= LevelEnd;

                PluginManager.RegisterPush();
            }
        }

        private void ApplicationPaused(bool paused)
        {
            if (paused)
            {
                ScheduleNotifications();
            }
            else
            {
                ClearNotifications();
            }
        }

        private System.DateTime AddOneDay(System.DateTime dt)
        {
            if (EnableTestPanel.TestPanelIsEnabled)
            {
                // With the test panel on, the one day shrinks to one minute so that scheduling can
                // be checked quickly.
                return dt.AddMinutes(1);
            }
            else
            {
                return dt.AddDays(1);
            }
        }

        private void ScheduleNotifications()
        {
            // Clearing first stops repeated pauses from stacking duplicate reminders.
            PluginManager.ClearGameNotifications();

            System.DateTime now = System.DateTime.Now;
            System.DateTime date1 = new System.DateTime(now.Year, now.Month, now.Day, 9, 0, 0);
            System.DateTime date2 = new System.DateTime(now.Year, now.Month, now.Day, 18, 0, 0);
            if (EnableTestPanel.TestPanelIsEnabled)
            {
                date1 = now;
                date2 = now.AddMinutes(2);
            }
            // Both times are today's 9:00 and 18:00 moved one day on, so a pause at 14:30
            // schedules 9:00 and 18:00 tomorrow; in test mode they become one and three minutes
            // from now.
            date1 = AddOneDay(date1);
            date2 = AddOneDay(date2);
            PluginManager.ScheduleGameNotification("It\'s a good time for a game, right?", date1);
            PluginManager.ScheduleGameNotification("It\'s a good time for a game, right?", date2);
        }

        private void ClearNotifications()
        {
            PluginManager.ClearGameNotifications();
        }
    }
}
