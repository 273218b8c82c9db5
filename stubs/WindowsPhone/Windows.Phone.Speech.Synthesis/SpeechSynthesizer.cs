// Stand-in for the phone's Windows.Phone.Speech.Synthesis.SpeechSynthesizer: what the phone says is written to the
// console and kept in Spoken.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Windows.Phone.Speech.Synthesis
{
    public sealed class SpeechSynthesizer
    {
        /// <summary>What was spoken, oldest first.</summary>
        public static readonly List<string> Spoken = new List<string>();

        public Task SpeakTextAsync(string text)
        {
            lock (Spoken)
            {
                Spoken.Add(text);
            }

            Console.WriteLine("[speech] " + text);
            return Task.CompletedTask;
        }
    }
}
