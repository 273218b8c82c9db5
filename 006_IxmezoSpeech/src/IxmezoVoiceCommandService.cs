/*
 * Registers a voice command definition file with the Windows Phone speech platform and converts
 * launch query-string values into an IxmezoVoiceCommand. The constructor stores the file Uri,
 * which InstallVoiceCommands later hands to the platform. ProcessCommandQueryString does not
 * depend on installation and reads only the dictionary it is given. A separate OS-version check
 * reports whether the device runs 8.1 or later.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Ixmezo.Speech.Enumerations;
using Windows.Phone.Speech.Recognition;
using Windows.Phone.Speech.VoiceCommands;

namespace Ixmezo.Speech
{
    public class IxmezoVoiceCommandService : IIxmezoVoiceCommandService
    {
        #region Private Fields

        private readonly Uri voiceCommandsFilePath;

        #endregion

        #region Ctor

        public IxmezoVoiceCommandService(Uri voiceCommandsDefinitionFilePath)
        {
            if (voiceCommandsDefinitionFilePath == null)
                throw new ArgumentNullException("voiceCommandsDefinitionFilePath is not set");

            this.voiceCommandsFilePath = voiceCommandsDefinitionFilePath;
        }

        #endregion

        #region Public Properties

        public bool Using81OrAbove
        {
            get
            {
                // 8.1 reports itself as 8.10, so 8.10 and any later major version count.
                return System.Environment.OSVersion.Version.Major > 8 ||
                       (System.Environment.OSVersion.Version.Major == 8 && !(System.Environment.OSVersion.Version.Minor < 10));
            }
        }

        #endregion

        #region Public Methods
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void InstallVoiceCommands()
        {
            //Install the VCD. This only needs to be done once, but doing it every time
            //is a good way to ensure the VCD is up to date.
            System.Threading.Tasks.Task.Run(
                async () =>
                {
                    // The task is not awaited by the caller, so the method returns before
                    // installation finishes, and any exception is swallowed inside the task.
                    try
                    {
                        await VoiceCommandService.InstallCommandSetsFromFileAsync(this.voiceCommandsFilePath);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                });
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        public IxmezoVoiceCommand ProcessCommandQueryString(IDictionary<string, string> queryStringDictionary)
        {
            // Both keys must be present, because the dictionary indexer throws
            // KeyNotFoundException for a missing key. The string-to-type conversions rely on
            // explicit operators defined on these types.
            var commandMode = (CommandMode) queryStringDictionary["commandMode"];
            var commandName = (IxmezoCommandName) queryStringDictionary["voiceCommandName"];
            var result = new IxmezoVoiceCommand(commandName, commandMode);

            // Only these three command names read searchTerms, and for them a missing key throws.
            // All other commands leave Terms null.
            if (commandName == IxmezoCommandName.CreateStation || commandName == IxmezoCommandName.FindStation ||
                commandName == IxmezoCommandName.Search)
            {
                result.Terms = queryStringDictionary["searchTerms"];
            }

            return result;
        }

        #endregion
    }
}
