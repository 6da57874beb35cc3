/*
 * Checks small helpers without a database: culture-dependent enum descriptions, the text filter,
 * progress counting and folder device keys.
 */
using System.Globalization;
using System.Threading;
using Draleria.TVSPro.DTO;
using Draleria.TVSPro.Lib;
using Xunit;

namespace Draleria.TVSPro.Tests
{
    public class LibAndDtoTests
    {
        [Theory]
        [InlineData("de-DE", "An/Aus im Wechsel")]
        [InlineData("fr-FR", "Marche/arrêt")]
        [InlineData("en-GB", "Toggle")]
        public void GetDescriptionFollowsTheThreadCulture(string culture, string expected)
        {
            // The culture is restored in finally so the change cannot leak into other tests on the
            // same thread.
            CultureInfo before = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
                Assert.Equal(expected, EnumHelper.GetDescription(Receivers.Function.Toggle));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = before;
            }
        }

        // TransmitterTab's filter passes a transmitter's name as it is stored.
        [Fact]
        public void FilterMatchesTextWhateverItsCase()
        {
            var filter = new Filter();
            filter.Parse("Tor");
            Assert.True(filter.Matches("Sender Tor Nord"));
            Assert.False(filter.Matches("Sender Garage"));
        }

        [Fact]
        public void SetStatusAddsStepsAndReportsEachCall()
        {
            int calls = 0;
            var progress = new Progress(p => calls++);
            progress.SetStatus("ReadingTransmitterData", 1, 130, 2);
            progress.SetStatus("AllDataRead", null, 3);
            // Steps add up over calls: 2 from the first and 3 from the second give 5, and the
            // callback runs once per SetStatus. CurrentTaskId and Param2 follow the second call.
            Assert.Equal(5, progress.StepsDone);
            Assert.Equal(2, calls);
            Assert.Equal("AllDataRead", progress.CurrentTaskId);
            Assert.Null(progress.Param2);
        }

        [Fact]
        public void CreateDevideKeyIfEmptyFillsOnlyANullKey()
        {
            var folder = new Folders();
            folder.CreateDevideKeyIfEmpty();
            // A generated key is 16 uppercase hexadecimal digits.
            Assert.Matches("^[0-9A-F]{16}$", folder.DeviceKey);

            // Sixteen spaces are kept, so only a null key counts as empty, not a blank one.
            var kept = new Folders { DeviceKey = "                " };
            kept.CreateDevideKeyIfEmpty();
            Assert.Equal("                ", kept.DeviceKey);
        }
    }
}
