/*
 * Keeps a small record of playback errors in an isolated-storage file. GetAudioPlayerState loads
 * the record and SaveAudioPlayerState writes it back. Each setter goes through SetField, which
 * marks the instance dirty only on a real change, so a save writes only after such a change and
 * then clears the flag.
 */
using System.IO.IsolatedStorage;

using System.Runtime.Serialization;
using Microsoft.AppStudio.Phone;


namespace Ixmezo.PlaybackAgent
{
    /// <summary>
    /// Only members marked DataMember are serialized.
    /// </summary>
    [DataContract]
    public class AudioPlayerState
    {

        private const string AudioPlayerStateFileName = "AudioPlayerState.xml";
        private bool previousStateErrored;

        private string errorTrackId;

        private bool isDirty;

        [DataMember]
        public string ErrorTrackId
        {
            get { return this.errorTrackId; }
            set { this.SetField(ref this.errorTrackId, value); }
        }

        [DataMember]
        public bool PreviousStateErrored
        {
            get { return this.previousStateErrored; }
            set { this.SetField(ref this.previousStateErrored, value); }
        }

        public static AudioPlayerState GetAudioPlayerState()
        {

            var result = IsolatedStorageService.Instance.Read<AudioPlayerState>(AudioPlayerStateFileName);
            if (result == null)
                result = new AudioPlayerState();

            // Clears the flag after loading or creating, so only later changes cause a write.
            result.isDirty = false;

            return result;
        }

        public void SaveAudioPlayerState()
        {
            if (isDirty)
            {
                IsolatedStorageService.Instance.Write(this, AudioPlayerStateFileName);
                isDirty = false;
            }
        }

        private void SetField<TField>(ref TField field, TField value)
        {
            // object.Equals also handles nulls, so setting PreviousStateErrored to true when it is
            // already true leaves isDirty unchanged.
            if (!Equals(field, value))
            {
                field = value;
                isDirty = true;
            }
        }
    }
}
