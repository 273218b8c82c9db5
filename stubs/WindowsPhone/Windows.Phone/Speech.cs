// Stand-in for the phone's speech API (Windows.Phone.Speech.*): voice command sets are read from
// their definition file and kept; nothing is listened to. The phone's part in a spoken command (Recognize)
// speaks its feedback and builds the query the app is launched with.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.Phone.Speech.Synthesis;

namespace Windows.Phone.Speech.VoiceCommands
{
    public static class VoiceCommandService
    {
        private static readonly Dictionary<string, XElement> commandSets = new Dictionary<string, XElement>();

        /// <summary>The installed command sets by name, as read from the definition file.</summary>
        public static IReadOnlyDictionary<string, XElement> InstalledCommandSets
        {
            get { lock (commandSets) { return new Dictionary<string, XElement>(commandSets); } }
        }

        /// <summary>
        /// The user spoke the command of an installed set (with the words of its phrase list, if any): the phone
        /// speaks the command's feedback and answers the page it launches the app at, with the query it builds.
        /// </summary>
        public static Uri Recognize(string commandName, string searchTerms = null)
        {
            XElement command = InstalledCommandSets.Values.SelectMany(set => set.Elements())
                .First(c => c.Name.LocalName == "Command" && (string)c.Attribute("Name") == commandName);
            new SpeechSynthesizer().SpeakTextAsync(command.Elements().First(e => e.Name.LocalName == "Feedback").Value).Wait();
            string target = (string)command.Elements().First(e => e.Name.LocalName == "Navigate").Attribute("Target");
            return new Uri(target + "?voiceCommandName=" + commandName + "&commandMode=voice"
                + (searchTerms == null ? string.Empty : "&searchTerms=" + WebUtility.UrlEncode(searchTerms)), UriKind.Relative);
        }

        public static Task InstallCommandSetsFromFileAsync(Uri file)
        {
            return Task.Run(() =>
            {
                string path = file.IsAbsoluteUri ? file.LocalPath : Path.Combine(AppContext.BaseDirectory, file.OriginalString.TrimStart('/'));
                XDocument document = XDocument.Load(path);
                lock (commandSets)
                {
                    foreach (XElement set in document.Root.Elements())
                    {
                        if (set.Name.LocalName == "CommandSet")
                        {
                            commandSets[(string)set.Attribute("Name") ?? string.Empty] = set;
                        }
                    }
                }
            });
        }
    }
}
