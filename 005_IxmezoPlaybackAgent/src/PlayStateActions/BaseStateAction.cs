/*
 * Base for play state actions: each supplies an async Execute for the agent, and subclasses get a
 * helper that builds media history entries.
 */
using System.IO;
using System.Threading.Tasks;
using Microsoft.AppStudio.Phone.Audio.BackgroundAgent.PlayStateActions;
using Microsoft.Devices;
using Microsoft.Phone.BackgroundAudio;

namespace Ixmezo.PlaybackAgent.PlayStateActions
{
    public abstract class BaseStateAction : BaseAction, IBackgroundAudioPlayStateAction
    {
        public abstract Task Execute(BackgroundAudioPlayer player, AudioTrack track);

        /// <summary>
        /// Static, so one value is shared by every play state action.
        /// </summary>
        public static bool LoadArtwork { get; set; }

        protected MediaHistoryItem GetHistoryItem(string title, string stationId, Stream imageStream)
        {
            var mediaHistoryItem = new MediaHistoryItem();
            // A null title becomes a single space.
            mediaHistoryItem.Title = title ?? " ";
            mediaHistoryItem.Source = string.Empty;

            if (imageStream != null)
            {
                mediaHistoryItem.ImageStream = imageStream;
            }
            else
            {
                // A missing image is replaced by an empty stream, so ImageStream is never null.
                mediaHistoryItem.ImageStream = new MemoryStream();
            }

            return mediaHistoryItem;
        }
    }
}
