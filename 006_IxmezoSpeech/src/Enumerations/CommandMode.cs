using System;

namespace Ixmezo.Speech.Enumerations
{
    /// <summary>
    /// Command Mode
    /// </summary>
    public class CommandMode
    {
       #region VoiceCommandNames (to be maintained)

        /// <summary>
        /// Command modes
        /// </summary>
        private const string CommandModeVoice = "voice";
        /// <summary>
        /// A new mode needs a constant, a static property and an entry in the check in the string
        /// conversion.
        /// </summary>
        private const string CommandModeText = "text";
        #endregion

        /// <summary>
        /// Only the two constants reach this field, so it is never null.
        /// </summary>
        private string value;

       #region List of enumeration types

        static CommandMode()
        {

            Voice = new CommandMode(CommandModeVoice);
            Text = new CommandMode(CommandModeText);
        }

        public static CommandMode Voice { get; private set; }
        public static CommandMode Text { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandMode" /> class.
        /// </summary>
        /// <param name="value">The value.</param>
        private CommandMode(string value)
        {
            this.value = value;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Performs an implicit conversion from <see cref="System.String" /> to <see cref="CommandMode" />.
        /// </summary>
        /// <param name="input">The input as a string.</param>
        /// <returns>
        /// The resulting conversion
        /// </returns>
        /// <exception cref="System.ArgumentException">Input was not recognised as a valid command mode type;input</exception>
        public static implicit operator CommandMode(string input)
        {

            // Validate input list
            if (input != CommandModeVoice && input != CommandModeText )
            {
                // The comparison is exact and case-sensitive, so "Voice", "TEXT" and null are all
                // rejected here.
                throw new ArgumentException("Input was not recognised as a valid command mode type", "input");
            }

            // Return new type
            return new CommandMode(input);
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="CommandMode" /> to <see cref="System.String" />.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>
        /// The resulting conversion
        /// </returns>
        public static implicit operator string(CommandMode input)
        {
            // A null instance throws NullReferenceException instead of giving a null string.
            return input.ToString();
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="type1">The type1.</param>
        /// <param name="type2">The type2.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator ==(CommandMode type1, CommandMode type2)
        {
            // Uses ReferenceEquals because == here would call this operator again; null equals
            // only null.
            if (ReferenceEquals(type1, null))
            {
                return ReferenceEquals(type2, null);
            }
            return type1.Equals(type2);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="type1">The type1.</param>
        /// <param name="type2">The type2.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator !=(CommandMode type1, CommandMode type2)
        {
            return !(type1 == type2);
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return value;
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj != null && obj.GetType() == typeof(CommandMode))
            {
                // Converting "voice" gives a new instance, so comparing the text is what makes it
                // equal to CommandMode.Voice.
                return value.Equals(((CommandMode)obj).value);
            }
            // A string or other object never equals a CommandMode here, even with matching text.
            return base.Equals(obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // Hashes the text to stay consistent with Equals.
            return value.GetHashCode();
        }
        #endregion
    }


}
