/*
 * Pairs a command name and a command mode, both checked for null at construction and fixed
 * afterwards, with settable search terms that the service fills only for search-type commands.
 */
using Ixmezo.Speech.Enumerations;

namespace Ixmezo.Speech
{
    public class IxmezoVoiceCommand
    {
        #region Private Fields

        private readonly IxmezoCommandName commandName;
        private readonly CommandMode commandMode;
        /// <summary>
        /// Stays null unless assigned; the service sets it from the searchTerms key.
        /// </summary>
        private string terms;

        #endregion

        #region Ctor

        public IxmezoVoiceCommand(IxmezoCommandName commandName, CommandMode commandMode)
        {
            // Both checks run before any field is set, so a constructed instance never holds a
            // null name or mode.
            if (commandName == null)
            {
                throw new System.ArgumentNullException("commandName");
            }
            if (commandMode == null)
            {
                throw new System.ArgumentNullException("commandMode");
            }

            this.commandName = commandName;
            this.commandMode = commandMode;
        }

        #endregion

        #region Public Properties

        public IxmezoCommandName CommandName { get { return this.commandName; } }

        public CommandMode CommandMode { get { return this.commandMode; } }

        public string Terms { get { return this.terms; } set { this.terms = value; } }

        #endregion
    }
}
