/*
 * Holds the tracker's persisted state: the current session and a listener id, serialized as JSON
 * through its data-contract members. The listener id lives in the property and in an
 * isolated-storage file. GetListenerId prefers the in-memory value and otherwise reads the file on
 * a background task. SetListenerId updates both copies. Storage failures are swallowed rather than
 * thrown.
 */
using Microsoft.AppStudio.Phone;
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Ixmezo.Analytics
{
    [DataContract]
    internal class StateData
    {
        const string FileName = "TrackingListenerId.txt";

        [DataMember]
        public Session CurrentSession { get; set; }

        /// <summary>
        /// The JSON key is "ListenerId", not the property name, so stored strings must use that
        /// key.
        /// </summary>
        [DataMember(Name = "ListenerId")]
        public string PersistedListenerId { get; set; }

        public async Task<string> GetListenerId()
        {
            if (!String.IsNullOrEmpty(this.PersistedListenerId))
            {
                return this.PersistedListenerId;
            }

            try
            {
                this.PersistedListenerId = await Task.Factory.StartNew(
                    () =>
                    {
                        return IsolatedStorageService.Instance.Read<string>(FileName);
                    });

                return this.PersistedListenerId;
            }
            catch (Exception)
            {
                // A failed read reports no id, which makes StateFactory fall back to NullState.
                return null;
            }
        }

        public async Task SetListenerId(string listenerId)
        {
            try
            {
                // Set before the write, so the in-memory id survives even if the file write fails.
                this.PersistedListenerId = listenerId;
                await Task.Factory.StartNew(
                    () =>
                    {
                        IsolatedStorageService.Instance.Write(listenerId, FileName);
                    });
            }
            catch
            {
                // do nothing
            }
        }
    }
}
