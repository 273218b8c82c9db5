/*
 * Contract for registering voice command definitions and turning launch query-string values into a
 * voice command.
 */
using System.Collections.Generic;

namespace Ixmezo.Speech
{
    public interface IIxmezoVoiceCommandService
    {
        bool Using81OrAbove { get; }

        void InstallVoiceCommands();

        IxmezoVoiceCommand ProcessCommandQueryString(IDictionary<string, string> queryStringDictionary);
    }
}
