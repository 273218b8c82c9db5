/*
 * Checks that the voice command service refuses query strings it cannot match, and that the
 * title-case string extension lowers every letter except each word's first while leaving empty and
 * null input as they are.
 */
using System;
using System.Collections.Generic;
using Ixmezo.Speech;
using Ixmezo.Speech.Extensions;
using Xunit;

namespace Ixmezo.Tests.Parts
{
    public class SpeechTests
    {
        private readonly IxmezoVoiceCommandService service = new IxmezoVoiceCommandService(new Uri("/VoiceCommandDefinition.xml", UriKind.Relative));

        [Fact]
        public void UnknownCommandNameOrModeIsRefused()
        {
            Assert.Throws<ArgumentException>(() => this.service.ProcessCommandQueryString(new Dictionary<string, string>
            {
                { "commandMode", "voice" }, { "voiceCommandName", "IxmezoDance" }
            }));
            // This mode differs from the first case's mode only in letter case, so the test
            // expects mode matching to be case-sensitive.
            Assert.Throws<ArgumentException>(() => this.service.ProcessCommandQueryString(new Dictionary<string, string>
            {
                { "commandMode", "Voice" }, { "voiceCommandName", "IxmezoSkipTrack" }
            }));
        }

        [Fact]
        public void ToTitleCaseCapitalisesEachWord()
        {
            Assert.Equal("Hello World", "hELLO wORLD".ToTitleCase());
            Assert.Equal(string.Empty, string.Empty.ToTitleCase());
            Assert.Null(((string)null).ToTitleCase());
        }
    }
}
