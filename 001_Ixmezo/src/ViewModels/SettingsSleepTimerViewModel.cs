/*
 * Drives the sleep-timer page. A picker offering 5 to 50 minutes sets SetTime, and three commands
 * create, pause or resume, and clear a SleepTimer through SleepTimer's static methods. While the
 * timer runs, a 100 ms DispatcherTimer refreshes TimeRemaining and CompletionPercentage; the
 * DispatcherTimer is stopped on pause or clear. MenuState is derived from IsTimerSet and IsPaused
 * and is re-notified when either one changes. The constructor restores any existing timer and
 * listens for background-audio play-state changes, so the view clears itself once the stored timer
 * is gone.
 */
namespace Ixmezo.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Text;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using CommandBinding;
    using Controls;
    using Microsoft.Phone.BackgroundAudio;
    using Microsoft.Phone.Controls.Primitives;
    using Ixmezo.Resources;
    using RalroZa;
    using RalroZa.Helpers;
    using RalroZa.SleepFunction;

    public class SettingsSleepTimerViewModel
        : ViewModelBase
    {
        /// <summary>
        /// SetTimerAction compares SetTime with this text; the picker built in Initialize supplies
        /// only multiples of five, so a match happens only when SetTime is assigned this exact
        /// string.
        /// </summary>
        private const string ThirtySecondsMarker = "30 Secs";

        private string lastGoodMinutes;

        private bool isTimerSet;

        private bool isPaused;

        private string setTime;

        private SleepTimer currentTimer;

        private DispatcherTimer countdownTimer;

        private string timeRemaining;

        private double completionPercentage;

        private bool isPageReady;

        public SettingsSleepTimerViewModel(
            IUiOperations uiOperations,
            ISessionManager sessionManager,
            IIxmezoModel model)
            : base(uiOperations, sessionManager, model)
        {
            this.Initialize();
            this.HookIntoBackgroundAudioPlayer();

            this.IsPageReady = true;
        }

        /// <summary>
        /// Checked in order: with no timer set, NoTimer is returned even if IsPaused is true.
        /// </summary>
        public AppBarState MenuState
        {
            get
            {
                if (!this.IsTimerSet)
                {
                    return AppBarState.NoTimer;
                }

                if (this.IsPaused)
                {
                    return AppBarState.TimerPaused;
                }

                return AppBarState.TimerGoing;
            }
        }

        public ICommand PauseResumeCommand
        {
            get;
            private set;
        }

        public ICommand SetTimerCommand
        {
            get;
            private set;
        }

        public ICommand ClearTimerCommand
        {
            get;
            private set;
        }

        public bool IsTimerSet
        {
            get
            {
                return this.isTimerSet;
            }

            set
            {
                this.SetProperty(ref this.isTimerSet, !value, "IsTimerSet");
                if (this.SetProperty(ref this.isTimerSet, value, "IsTimerSet"))
                {
                    this.NotifyPropertyChanged(() => this.MenuState);
                }
            }
        }

        public string SetTime
        {
            get
            {
                return this.setTime;
            }

            set
            {
                this.SetProperty(ref this.setTime, value, "SetTime");
            }
        }

        public string TimeRemaining
        {
            get
            {
                return this.timeRemaining;
            }

            set
            {
                this.SetProperty(ref this.timeRemaining, value, "TimeRemaining");
            }
        }

        public bool IsPaused
        {
            get
            {
                return this.isPaused;
            }

            set
            {
                if (this.SetProperty(ref this.isPaused, value, "IsPaused"))
                {
                    this.NotifyPropertyChanged(() => this.MenuState);
                }
            }
        }

        public double CompletionPercentage
        {
            get
            {
                return this.completionPercentage;
            }

            set
            {
                this.SetProperty(ref this.completionPercentage, value, "CompletionPercentage");
            }
        }

        public bool IsPageReady
        {
            get
            {
                return this.isPageReady;
            }

            set
            {
                this.SetProperty(ref this.isPageReady, value, "IsPageReady");
            }
        }

        public ILoopingSelectorDataSource SleepTimes
        {
            get;
            set;
        }

        /// <summary>
        /// Does nothing when no countdown is running; clearing the field lets StartCountdownTimer
        /// create a new one.
        /// </summary>
        public void StopCountdownTimer()
        {
            if (this.countdownTimer != null)
            {
                this.countdownTimer.Stop();
                this.countdownTimer = null;
            }
        }

        public void Reactivate()
        {
            this.StartCountdownTimer();
        }

        private void StartCountdownTimer()
        {
            // Each call creates a new DispatcherTimer with a 100 ms interval and the tick handler
            // attached.
            this.countdownTimer = new DispatcherTimer();
            this.countdownTimer.Interval = TimeSpan.FromMilliseconds(100);
            this.countdownTimer.Tick += this.OnCountdownTimerTick;
            this.countdownTimer.Start();

            // Refreshes once straight away so the display does not wait for the first tick.
            if (this.currentTimer != null)
            {
                this.UpdateTimeRemaining();
            }
        }

        private void SettingsSleepTimerViewModelPlayStateChanged(object sender, EventArgs e)
        {
            // Runs on every play-state change; the default argument clears only the view state
            // when no stored timer exists.
            if (SleepTimer.GetExistingTimer() == null)
            {
                this.ClearTimerAction();
            }
        }

        private void HookIntoBackgroundAudioPlayer()
        {
            var player = new BackgroundAudioPlayer();

            player.PlayStateChanged += this.SettingsSleepTimerViewModelPlayStateChanged;
        }

        /// <summary>
        /// Returns -1 for text that does not parse: "15" gives 15, and "abc" gives -1.
        /// </summary>
        private int ExtractEnteredMinutes(string enteredTime)
        {
            int enteredTimeAsInt = 0;
            if (!int.TryParse(enteredTime, out enteredTimeAsInt))
            {
                return -1;
            }

            return enteredTimeAsInt;
        }

        private void OnCountdownTimerTick(object sender, EventArgs e)
        {
            if (this.currentTimer != null || this.countdownTimer == null)
            {
                this.UpdateTimeRemaining();
            }
        }

        private bool HasTimerThresholdBeenExceeded()
        {
            // Uses a strict comparison, so a threshold equal to the current time does not count as
            // exceeded.
            return this.currentTimer.SleepThreshold < DateTime.Now;
        }

        private void UpdateTimeRemaining()
        {
            // With no timer, the text is empty and the completion value is full (1).
            if (!this.isTimerSet || this.currentTimer == null)
            {
                this.TimeRemaining = string.Empty;
                this.CompletionPercentage = 1;

                return;
            }

            // Before the threshold a countdown is shown. After it, the timer is cleared if audio
            // is paused, stopped or unknown; otherwise the expired text is shown with 0.
            if (this.currentTimer.SleepThreshold > DateTime.Now)
            {
                this.UpdateTimerVisuals();
            }
            else
            {
                var player = new BackgroundAudioPlayer();
                if (player.PlayerState == PlayState.Paused || player.PlayerState == PlayState.Stopped ||
                    player.PlayerState == PlayState.Unknown)
                {
                    this.ClearTimerAction();

                    return;
                }

                this.TimeRemaining = AppResources.SleepTimerPageExpired;
                this.CompletionPercentage = 0.0;
            }
        }

        /// <summary>
        /// Total is the span from creation to threshold. Remaining counts from now, or from
        /// PauseTime while paused, which freezes the display. Example: a 5-minute timer with 90 s
        /// left shows "01:30" and a completion of 90/300 = 0.3; 1 h 5 m 3 s shows "1:05:03". The
        /// percentage is recomputed only when the text changes, roughly once per second.
        /// </summary>
        private void UpdateTimerVisuals()
        {
            var previousTimeRemaining = this.TimeRemaining;
            var total = this.currentTimer.SleepThreshold - this.currentTimer.OriginalDateTime;
            var remaining = this.currentTimer.SleepThreshold
                            - DateTime.Now;

            if (this.IsPaused)
            {
                remaining = this.currentTimer.SleepThreshold
                            - this.currentTimer.PauseTime;
            }

            var timeRemaining = new StringBuilder();
            if (remaining.Hours > 0)
            {
                timeRemaining.Append(remaining.Hours.ToString());
                timeRemaining.Append(":");
            }

            timeRemaining.AppendFormat("{0}", remaining.Minutes.ToString("00"));
            timeRemaining.Append(":");
            timeRemaining.AppendFormat("{0}", remaining.Seconds.ToString("00"));

            this.TimeRemaining = timeRemaining.ToString();

            if (this.TimeRemaining != previousTimeRemaining)
            {
                this.CompletionPercentage = remaining.TotalSeconds / total.TotalSeconds;
            }
        }

        private void SetTimerAction()
        {
            // Convert.ToInt32 turns a null SetTime into 0 minutes and throws FormatException for
            // non-numeric text.
            DateTime newTime =
                this.setTime == ThirtySecondsMarker ? DateTime.Now.AddSeconds(30) : DateTime.Now.AddMinutes(Convert.ToInt32(this.setTime));

            this.currentTimer = SleepTimer.CreateNewTimer(newTime);

            // Must precede UpdateTimeRemaining, which returns early while the field is false.
            this.IsTimerSet = true;
            this.IsPaused = false;

            this.UpdateTimeRemaining();
            this.StartCountdownTimer();
        }

        /// <summary>
        /// With the default true, only the view state is reset and ticking stops; the stored timer
        /// is cleared only through ClearTimerCommand, which passes false.
        /// </summary>
        private void ClearTimerAction(bool justViewModel = true)
        {
            this.IsTimerSet = false;

            this.StopCountdownTimer();

            if (!justViewModel)
            {
                SleepTimer.ClearSleepTimer();
            }
        }

        /// <summary>
        /// When pausing, ticking stops before SleepTimer.Pause replaces currentTimer; resuming
        /// reloads the timer first and then restarts ticking.
        /// </summary>
        private void PauseResumeAction()
        {
            if (this.IsPaused)
            {
                this.currentTimer = SleepTimer.Resume();

                this.IsPaused = false;
                this.StartCountdownTimer();
            }
            else
            {
                this.StopCountdownTimer();

                this.currentTimer = SleepTimer.Pause();

                this.IsPaused = true;
            }
        }

        private void Initialize()
        {
            // Produces "5", "10", up to "50".
            List<string> availableMinutes = Enumerable.Range(1, 10).Select(i => (i * 5).ToString()).ToList();

            var sleepTimes = new LoopingDataSource<string>();
            // Each picker selection writes its first added item into SetTime.
            sleepTimes.SelectionChanged += (sender, args) => this.SetTime = args.AddedItems[0] as string;
            sleepTimes.Source = availableMinutes;
            this.SleepTimes = sleepTimes;

            this.lastGoodMinutes = string.Empty;
            this.SetTimerCommand = new DelegateCommand(a => this.SetTimerAction());
            this.ClearTimerCommand = new DelegateCommand(a => this.ClearTimerAction(false));
            this.PauseResumeCommand = new DelegateCommand(a => this.PauseResumeAction());

            // Restores a timer that was persisted earlier, if one exists.
            this.currentTimer = SleepTimer.GetExistingTimer();
            this.IsTimerSet = this.currentTimer != null;

            if (this.IsTimerSet)
            {
                // Once the threshold has passed: with no fired date the state is shown as usual;
                // with a fired date the view drops the timer and returns without starting the
                // countdown.
                if (this.HasTimerThresholdBeenExceeded())
                {
                    if (SleepTimer.GetFiredDate() == null)
                    {
                        this.UpdateTimeRemaining();
                    }
                    else
                    {
                        this.IsTimerSet = false;

                        return;
                    }
                }

                // Takes the paused state from the stored timer; the countdown starts only for a
                // running timer.
                this.IsPaused = this.currentTimer.IsPaused;

                this.UpdateTimeRemaining();
                if (!this.IsPaused)
                {
                    this.StartCountdownTimer();
                }
            }
        }

        public enum AppBarState
        {
            NoTimer = 0,

            TimerPaused = 1,

            TimerGoing = 2
        }
    }
}
