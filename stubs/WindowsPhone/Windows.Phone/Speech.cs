// Stand-in for the phone's speech API (Windows.Phone.Speech.*): voice command sets are read from
// their definition file and kept; nothing is listened to.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;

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
