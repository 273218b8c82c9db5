using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Phone.Controls;
using Ixmezo.Resources;
using Ixmezo.Speech;
using Ixmezo.ViewModels;
using RalroZa;
using RalroZa.Helpers;

namespace Ixmezo
{
    public partial class App : Application
    {
        /// <summary>
        /// Builds the root frame, the model and the voice commands; the phone then navigates to the
        /// default page.
        /// </summary>
        public App()
        {
            InitializeComponent();

            RootFrame = new TransitionFrame();
            RootFrame.UriMapper = new AssociationUriMapper();
            this.RootVisual = RootFrame;

            Model = new RealIxmezoModel();
            IxmezoVoiceCommandService = new IxmezoVoiceCommandService(new Uri("/VoiceCommandDefinition.xml", UriKind.Relative));
            IxmezoVoiceCommandService.InstallVoiceCommands();
        }

        public static new App Current
        {
            get { return (App)Application.Current; }
        }

        /// <summary>
        /// The frame that hosts the pages; it is the root visual.
        /// </summary>
        public static PhoneApplicationFrame RootFrame { get; private set; }

        public static IIxmezoModel Model { get; private set; }

        public static IIxmezoVoiceCommandService IxmezoVoiceCommandService { get; private set; }

        /// <summary>
        /// View models shared by the pages; dropped on sign-out.
        /// </summary>
        public static MainViewModel MainVm { get; set; }

        public static AllStationsViewModel AllStationsVm { get; set; }

        public static bool MainPageVisited { get; set; }

        public static Dictionary<string, object> Cache = new Dictionary<string, object>();

        public static List<DisplayedAutocompleteResult> AutocompleteResults = new List<DisplayedAutocompleteResult>();

        /// <summary>
        /// The Kids Corner state last seen; the app starts outside Kids Corner.
        /// </summary>
        public static bool IsNotInKidsCorner = true;

        public bool ResetFlag { get; set; }

        public bool IsUnlocking { get; set; }

        /// <summary>
        /// Listens to the phone's player once, however often it is called.
        /// </summary>
        public static void RegisterBackgroundPlayerEvents()
        {
            var player = Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance;
            player.PlayStateChanged -= Player_PlayStateChanged;
            player.PlayStateChanged += Player_PlayStateChanged;
        }

        /// <summary>
        /// The agent paused play after the listening timeout: asks whether the user is still listening,
        /// then plays on.
        /// </summary>
        public static void ShowIdleMessage()
        {
            SessionHelper.ClearShowIdleMessage();
            SessionHelper.RecordUserInteraction();
            MessageBox.Show(AppResources.App_IdleMessage);
            Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.Play();
        }

        /// <summary>
        /// A closed app hears no more of the player.
        /// </summary>
        private static void Player_PlayStateChanged(object sender, EventArgs e)
        {
            if (!Application.Current.IsTerminated && SessionHelper.ShouldShowIdleMessage())
            {
                RootFrame.Dispatcher.BeginInvoke(() => ShowIdleMessage());
            }
        }
    }
}
