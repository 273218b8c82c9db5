/*
 * Keeps one sleep timer as a serialized SleepTimer in an isolated-storage file; each static method
 * reads that file, changes the object and writes it back with Save, so no timer state lives in
 * memory between calls. Pause stores the current time and Resume moves the threshold forward by
 * the time spent paused. A second file records when the timer fired: MarkAsFired writes it,
 * ClearSleepTimer deletes the timer file and removes that marker a second later, and
 * SleepTimerHelper.ShouldFire reports true only within two seconds of the recorded time.
 */
using System;
using System.Runtime.Serialization;
using System.Threading;
using Microsoft.AppStudio.Phone;
using Microsoft.Phone.BackgroundAudio;

namespace RalroZa.SleepFunction
{
    [DataContract]
    public class SleepTimer
    {
        public const int MaximumSleepTimeMinutes = 60;

        private const string SleepTimerFileName = "sleepTimer.txt";
        private const string SleepTimerFiredFileName = "sleepTimerFired.txt";

        // Holds the one-shot timer of ClearSleepTimer, which an unreferenced timer could lose to
        // a garbage collection before it fires.
        private static Timer unmarkTimer;

        /// <summary>
        /// A PauseTime of DateTime.MinValue is the not-paused marker that IsPaused tests.
        /// </summary>
        public SleepTimer()
        {
            PauseTime = DateTime.MinValue;
        }

        [DataMember]
        public DateTime SleepThreshold { get; set; }

        [DataMember]
        public DateTime PauseTime { get; set; }

        [DataMember]
        public DateTime OriginalDateTime { get; set; }

        public bool IsPaused
        {
            get { 
                return PauseTime > DateTime.MinValue; 
            }
        }

        // A paused timer has not expired: its remaining time waits for Resume.
        public bool HasExpired {
            get { return !IsPaused && SleepThreshold < DateTime.Now; }
        }

        /// <summary>
        /// Only a stored timer that is running and unexpired gets paused; otherwise the stored
        /// timer, or null when no file exists, is returned unchanged.
        /// </summary>
        public static SleepTimer Pause()
        {
            var sleepTimer = GetExistingTimer();
            if(sleepTimer != null && !sleepTimer.IsPaused && !sleepTimer.HasExpired)
            {
                sleepTimer.PauseTime = DateTime.Now;
                sleepTimer.Save();
            }
            return sleepTimer;
        }

        public static void MarkAsFired()
        {
            IsolatedStorageService.Instance.Write(DateTime.Now, SleepTimerFiredFileName);
        }

        public static DateTime? GetFiredDate()
        {
            if(IsolatedStorageService.Instance.FileExists(SleepTimerFiredFileName))
            {
                return IsolatedStorageService.Instance.Read<DateTime>(SleepTimerFiredFileName);
            }
            return null;
        }

        public static void UnmarkAsFired()
        {
            IsolatedStorageService.Instance.DeleteFile(SleepTimerFiredFileName);
        }
        /// <summary>
        /// Worked example: a threshold of 10:30 paused at 10:20 leaves 10 minutes; resuming at
        /// 11:00 sets the threshold to 11:10 and resets PauseTime to MinValue.
        /// </summary>
        public static SleepTimer Resume()
        {
            var sleepTimer = GetExistingTimer();
            if (sleepTimer != null && !sleepTimer.HasExpired && sleepTimer.IsPaused)
            {
                var timeRemaining = sleepTimer.SleepThreshold.Subtract(sleepTimer.PauseTime);
                sleepTimer.SleepThreshold = DateTime.Now.Add(timeRemaining);
                sleepTimer.PauseTime = DateTime.MinValue;
                sleepTimer.Save();
            }
            return sleepTimer;
        }

        public static SleepTimer GetExistingTimer()
        {
            SleepTimer sleepTimer = null;
            if (IsolatedStorageService.Instance.FileExists(SleepTimerFileName))
            {
                sleepTimer = IsolatedStorageService.Instance.Read<SleepTimer>(SleepTimerFileName);
            }
            return sleepTimer;
        }

        /// <summary>
        /// The one-shot timer runs UnmarkAsFired once after one second; a period of -1 ms turns off
        /// repeating. It is scheduled even when no timer file existed.
        /// </summary>
        public static void ClearSleepTimer()
        {
            if (IsolatedStorageService.Instance.FileExists(SleepTimerFileName))
            {
                IsolatedStorageService.Instance.DeleteFile(SleepTimerFileName);
            }
            
            unmarkTimer = new Timer(new TimerCallback((state) =>
                {
                    UnmarkAsFired();
                }), null, TimeSpan.FromSeconds(1), TimeSpan.FromMilliseconds(-1));
        }

        public static void ClearExpiredTimer()
        {
            var sleepTimer = GetExistingTimer();
            if (sleepTimer != null && sleepTimer.HasExpired)
            {
                ClearSleepTimer();
            }
        }

        /// <summary>
        /// Consumes the expiry: the first call after the threshold returns true and deletes the
        /// timer, so later calls return false until a new timer is created.
        /// </summary>
        public static bool ShouldSleep()
        {
            var sleepTimer = GetExistingTimer();
            var retVal = sleepTimer != null && sleepTimer.HasExpired;

            if (retVal)
            {
                ClearSleepTimer();
            }
            return retVal;
        }

        public static SleepTimer CreateNewTimer(int minutes)
        {
            return CreateNewTimer(DateTime.Now.AddMinutes(minutes));
        }

        /// <summary>
        /// Clearing first discards any older or paused timer, which also schedules removal of the
        /// fired marker. OriginalDateTime records the creation time, not the threshold.
        /// </summary>
        public static SleepTimer CreateNewTimer(DateTime threshold)
        {
            ClearSleepTimer();
            var sleepTimer = new SleepTimer();
            sleepTimer.SleepThreshold = threshold;
            sleepTimer.OriginalDateTime = DateTime.Now;
            sleepTimer.Save();
            return sleepTimer;
        }

        public void Save()
        {
            IsolatedStorageService.Instance.Write(this, SleepTimerFileName);
        }
    }

    public static class SleepTimerHelper
    {
        /// <summary>
        /// Example: with a marker written at 10:00:00, a check at 10:00:01 returns true but one at
        /// 10:00:03 returns false; with no marker file it returns false.
        /// </summary>
        public static bool ShouldFire() {
            var firedTime = SleepTimer.GetFiredDate();
            if(firedTime != null) {
                return (DateTime.Now.Subtract(firedTime.Value) < TimeSpan.FromSeconds(2));
            }
            return false;
        }

        public static string SleepTimerToastTitle = "Ixmezo is now going to sleep";
        public static string SleepTimerToastMessage = "Simply tune into your favorite station to carry on.";
    }

} //.. end of namespace...
