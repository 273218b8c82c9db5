using System;

namespace Ixmezo.Speech.Enumerations
{
    /// <summary>
    /// Custom enumeration that contains all ixmezo commands for strong type checking and pre-validation 
    /// </summary>
    public class IxmezoCommandName
    {
        #region ValidCommandNames (to be maintained)

        /// <summary>
        /// Valid commands
        /// </summary>
        private const string FindStationCommandName = "IxmezoFindStation";
        /// <summary>
        /// Each name here also needs a static property and an entry in the check in the string
        /// conversion; without the entry, that text is rejected with ArgumentException even though
        /// a property exists.
        /// </summary>
        private const string SearchCommandName = "IxmezoSearch";
        private const string LikeTrackCommandName = "IxmezoLikeTrack";
        private const string DislikeTrackCommandName = "IxmezoDislikeTrack";
        private const string PlayTrackCommandName = "IxmezoPlayTrack";
        private const string PauseTrackCommandName = "IxmezoPauseTrack";
        private const string SkipTrackCommandName = "IxmezoSkipTrack";
        private const string ShuffleCommandName = "IxmezoShuffle";
        private const string CreateStationCommandName = "IxmezoCreateStation";

        #endregion

        /// <summary>
        /// Only the constants or text that passed the check reach this field, so it is never null
        /// and Equals and GetHashCode use it without a test.
        /// </summary>
        private string value;

        #region List of enumeration types

        static IxmezoCommandName()
        {

            // These call the private constructor directly, so they skip the check in the string
            // conversion.
            FindStation = new IxmezoCommandName(FindStationCommandName);
            Search = new IxmezoCommandName(SearchCommandName);
            LikeTrack = new IxmezoCommandName(LikeTrackCommandName);
            DislikeTrack = new IxmezoCommandName(DislikeTrackCommandName);
            PlayTrack = new IxmezoCommandName(PlayTrackCommandName);
            PauseTrack = new IxmezoCommandName(PauseTrackCommandName);
            SkipTrack = new IxmezoCommandName(SkipTrackCommandName);
            Shuffle = new IxmezoCommandName(ShuffleCommandName);
            CreateStation = new IxmezoCommandName(CreateStationCommandName);
        }

        public static IxmezoCommandName FindStation { get; private set; }
        public static IxmezoCommandName Search { get; private set; }
        public static IxmezoCommandName LikeTrack { get; private set; }
        public static IxmezoCommandName DislikeTrack { get; private set; }
        public static IxmezoCommandName PlayTrack { get; private set; }
        public static IxmezoCommandName PauseTrack { get; private set; }
        public static IxmezoCommandName SkipTrack { get; private set; }
        public static IxmezoCommandName Shuffle { get; private set; }
        public static IxmezoCommandName CreateStation { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="IxmezoCommandName" /> class.
        /// </summary>
        /// <param name="value">The value.</param>
        private IxmezoCommandName(string value)
        {
            this.value = value;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Performs an implicit conversion from <see cref="System.String" /> to <see cref="IxmezoCommandName" />.
        /// </summary>
        /// <param name="input">The input as a string.</param>
        /// <returns>
        /// The resulting conversion
        /// </returns>
        /// <exception cref="System.ArgumentException">Input was not recognised as a valid ixmezo voice command type;input</exception>
        public static implicit operator IxmezoCommandName(string input)
        {

            // Validate input list
            if (input != FindStationCommandName &&
                input != SearchCommandName &&
                input != LikeTrackCommandName &&
                input != DislikeTrackCommandName &&
                input != PlayTrackCommandName &&
                input != PauseTrackCommandName &&
                input != SkipTrackCommandName &&
                input != CreateStationCommandName &&
                input != ShuffleCommandName
                )
            {
                // Null, and any other text, end here, including a known name in a different case
                // such as "ixmezosearch".
                throw new ArgumentException("Input was not recognised as a valid ixmezo voice command type", "input");
            }

            // Return new type
            return new IxmezoCommandName(input);
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="IxmezoCommandName" /> to <see cref="System.String" />.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>
        /// The resulting conversion
        /// </returns>
        public static implicit operator string(IxmezoCommandName input)
        {
            // A null instance throws NullReferenceException here instead of giving a null string.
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
        public static bool operator ==(IxmezoCommandName type1, IxmezoCommandName type2)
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
        public static bool operator !=(IxmezoCommandName type1, IxmezoCommandName type2)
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
            if (obj != null && obj.GetType() == typeof(IxmezoCommandName))
            {
                // Converting a string builds a new instance, never one of the static ones, so
                // equality compares the text: ReferenceEquals(Search,
                // (IxmezoCommandName)"IxmezoSearch") is false while == is true.
                return value.Equals(((IxmezoCommandName)obj).value);
            }
            // A string or any other type, even with matching text, falls back to reference
            // equality and is unequal.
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
            // Hashes the text, so instances that are equal by Equals hash alike as dictionary
            // keys.
            return value.GetHashCode();
        }
        #endregion
    }


}
