// Stand-in for the phone's Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer: the one background player
// of the process. What the app asks of it (Play, Pause, SkipNext...) becomes a user action handed to the
// registered audio agent; what the agent asks of it, it does. Its own state changes go to the agent and
// to PlayStateChanged on the UI dispatcher. The agent is called on a thread of its own with no
// SynchronizationContext, one call at a time, a new agent object for each call. No sound is made: a
// track's length is read from its source (a WAV file) and the track ends when that time has passed.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Windows;

namespace Microsoft.Phone.BackgroundAudio
{
    /// <summary>
    /// Track loads, timer ends and agent callbacks all wait in one queue that the agent thread
    /// drains in order, while app requests from other threads only add user actions to it. Each
    /// load carries the load count it started under and each end timer the generation, so a newer
    /// Track or Close, or any Halt, turns stale ones into no-ops. State changes made under the gate
    /// reach the agent only through that queue, and the UI event only through the dispatcher.
    /// </summary>
    public sealed class BackgroundAudioPlayer
    {
        private static readonly BackgroundAudioPlayer instance = new BackgroundAudioPlayer();

        private static readonly HttpClient http = new HttpClient();

        /// <summary>True for code run by an agent call (and what it awaits): its calls are done, not passed on.</summary>
        private static readonly AsyncLocal<bool> inAgent = new AsyncLocal<bool>();

        private readonly BlockingCollection<Action> calls = new BlockingCollection<Action>();

        private readonly object gate = new object();

        private AudioTrack track;

        private PlayState state = PlayState.Unknown;

        private TimeSpan position;

        private DateTime playingSince;

        private bool playWhenReady;

        private int generation;

        private int loads;

        private Timer endTimer;

        private BackgroundAudioPlayer()
        {
            // The UI dispatcher is made first, so its thread is none of the agent's.
            var ui = Deployment.Current.Dispatcher;
            new Thread(this.RunAgentCalls) { IsBackground = true, Name = "Audio agent" }.Start();
        }

        public static BackgroundAudioPlayer Instance
        {
            get { return instance; }
        }

        /// <summary>The app's audio agent (in WMAppManifest.xml), which the phone host registers.</summary>
        public static Type AgentType { get; set; }

        /// <summary>How long an agent call may take before it is cancelled.</summary>
        public static TimeSpan AgentCallLimit { get; set; } = TimeSpan.FromSeconds(30);

        public event EventHandler PlayStateChanged;

        public PlayState PlayerState
        {
            get { return this.state; }
        }

        public AudioTrack Track
        {
            get
            {
                return this.track;
            }

            set
            {
                lock (this.gate)
                {
                    bool hadTrack = this.track != null;
                    this.Halt();
                    this.track = value;
                    this.position = TimeSpan.Zero;
                    this.playWhenReady = false;
                    int loading = ++this.loads;
                    if (value != null)
                    {
                        this.state = PlayState.BufferingStarted;
                        this.calls.Add(() => this.Load(value, loading));
                    }
                    else if (hadTrack)
                    {
                        this.ChangeState(PlayState.Stopped);
                    }
                }
            }
        }

        public TimeSpan Position
        {
            get
            {
                lock (this.gate)
                {
                    if (this.state != PlayState.Playing)
                    {
                        return this.position;
                    }

                    TimeSpan now = this.position + (DateTime.UtcNow - this.playingSince);
                    return now < this.track.Duration ? now : this.track.Duration;
                }
            }

            set
            {
                if (!inAgent.Value)
                {
                    this.PassOn(UserAction.Seek, value);
                    return;
                }

                lock (this.gate)
                {
                    bool playing = this.state == PlayState.Playing;
                    this.Halt();
                    this.position = value;
                    if (playing)
                    {
                        this.Start();
                    }
                }
            }
        }

        public bool CanPause
        {
            get
            {
                AudioTrack current = this.track;
                return current != null && (current.PlayerControls & EnabledPlayerControls.Pause) != 0;
            }
        }

        public void Play()
        {
            if (!inAgent.Value)
            {
                this.PassOn(UserAction.Play, null);
                return;
            }

            lock (this.gate)
            {
                if (this.track == null || this.state == PlayState.Playing)
                {
                    return;
                }

                if (this.state == PlayState.BufferingStarted)
                {
                    this.playWhenReady = true;
                    return;
                }

                if (this.state == PlayState.TrackEnded || this.state == PlayState.Stopped)
                {
                    this.position = TimeSpan.Zero;
                }

                this.Start();
            }
        }

        public void Pause()
        {
            if (!inAgent.Value)
            {
                this.PassOn(UserAction.Pause, null);
                return;
            }

            lock (this.gate)
            {
                this.playWhenReady = false;
                if (this.track != null && this.state != PlayState.Paused)
                {
                    this.Halt();
                    this.ChangeState(PlayState.Paused);
                }
            }
        }

        public void Stop()
        {
            if (!inAgent.Value)
            {
                this.PassOn(UserAction.Stop, null);
                return;
            }

            lock (this.gate)
            {
                this.Halt();
                this.playWhenReady = false;
                this.position = TimeSpan.Zero;
                if (this.state != PlayState.Stopped)
                {
                    this.ChangeState(PlayState.Stopped);
                }
            }
        }

        public void SkipNext()
        {
            this.PassOn(UserAction.SkipNext, null);
        }

        /// <summary>Ends background audio: the agent is told Shutdown and the track is let go.</summary>
        public void Close()
        {
            lock (this.gate)
            {
                this.Halt();
                this.loads++;
                this.ChangeState(PlayState.Shutdown);
                this.track = null;
                this.position = TimeSpan.Zero;
            }
        }

        /// <summary>Reads the length of a WAV file from its header: data bytes over bytes per second.</summary>
        private static TimeSpan ReadLength(Uri source)
        {
            byte[] wav = http.GetByteArrayAsync(source).GetAwaiter().GetResult();
            int bytesPerSecond = 0;
            for (int at = 12; at + 8 <= wav.Length; at += 8 + BitConverter.ToInt32(wav, at + 4))
            {
                string chunk = Encoding.ASCII.GetString(wav, at, 4);
                if (chunk == "fmt ")
                {
                    bytesPerSecond = BitConverter.ToInt32(wav, at + 16);
                }
                else if (chunk == "data" && bytesPerSecond > 0)
                {
                    return TimeSpan.FromSeconds((double)BitConverter.ToInt32(wav, at + 4) / bytesPerSecond);
                }
            }

            throw new InvalidDataException("Not a WAV file: " + source);
        }

        /// <summary>A user action from the app (or the phone's buttons) goes to the agent.</summary>
        private void PassOn(UserAction action, object param)
        {
            this.calls.Add(() => this.CallAgent(agent => agent.CallUserAction(this, this.track, action, param)));
        }

        private void Load(AudioTrack loading, int load)
        {
            TimeSpan length;
            try
            {
                length = ReadLength(loading.Source);
            }
            catch (Exception e)
            {
                lock (this.gate)
                {
                    if (load == this.loads)
                    {
                        this.state = PlayState.Error;
                        this.calls.Add(() => this.CallAgent(agent => agent.CallError(this, loading, e, false)));
                    }
                }

                return;
            }

            lock (this.gate)
            {
                if (load != this.loads)
                {
                    return;
                }

                loading.Duration = length;
                if (this.state == PlayState.BufferingStarted)
                {
                    this.ChangeState(PlayState.TrackReady);
                    this.calls.Add(() => this.StartWhenAsked(load));
                }
            }
        }

        private void StartWhenAsked(int load)
        {
            lock (this.gate)
            {
                if (load == this.loads && this.state == PlayState.TrackReady && this.playWhenReady)
                {
                    this.Start();
                }
            }
        }

        private void Start()
        {
            this.playWhenReady = false;
            this.playingSince = DateTime.UtcNow;
            int playing = this.generation;
            TimeSpan left = this.track.Duration - this.position;
            this.endTimer = new Timer(_ => this.calls.Add(() => this.End(playing)), null, left > TimeSpan.Zero ? left : TimeSpan.Zero, Timeout.InfiniteTimeSpan);
            this.ChangeState(PlayState.Playing);
        }

        private void End(int playing)
        {
            lock (this.gate)
            {
                if (playing == this.generation && this.state == PlayState.Playing)
                {
                    this.Halt();
                    this.position = this.track.Duration;
                    this.ChangeState(PlayState.TrackEnded);
                }
            }
        }

        /// <summary>Stops the clock where it stands; whatever was loading or timing is forgotten.</summary>
        private void Halt()
        {
            if (this.state == PlayState.Playing)
            {
                this.position = this.Position;
            }

            this.generation++;
            if (this.endTimer != null)
            {
                this.endTimer.Dispose();
                this.endTimer = null;
            }
        }

        private void ChangeState(PlayState newState)
        {
            this.state = newState;
            AudioTrack current = this.track;
            this.calls.Add(() => this.CallAgent(agent => agent.CallPlayStateChanged(this, current, newState)));
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                EventHandler handler = this.PlayStateChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            });
        }

        private void CallAgent(Action<AudioPlayerAgent> callback)
        {
            try
            {
                var agent = (AudioPlayerAgent)Activator.CreateInstance(AgentType);
                agent.Call(callback, AgentCallLimit);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Audio agent call failed: " + e);
            }
        }

        private void RunAgentCalls()
        {
            inAgent.Value = true;
            foreach (Action call in this.calls.GetConsumingEnumerable())
            {
                call();
            }
        }
    }
}
