using System.Data.Linq.Mapping;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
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
        [InlineData("it-IT", "An/Aus im Wechsel")]
        public void GetDescriptionFollowsTheThreadCulture(string culture, string expected)
        {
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

        [Fact]
        public void SetStatusAddsStepsAndReportsEachCall()
        {
            int calls = 0;
            var progress = new Progress(p => calls++);
            progress.SetStatus("ReadingTransmitterData", 1, 130, 2);
            progress.SetStatus("AllDataRead", null, 3);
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
            Assert.Matches("^[0-9A-F]{16}$", folder.DeviceKey);

            var kept = new Folders { DeviceKey = "                " };
            kept.CreateDevideKeyIfEmpty();
            Assert.Equal("                ", kept.DeviceKey);
        }

        [Fact]
        public void CalendarEntriesAndFoldersTaggingsAreMappedOnBothSides()
        {
            using (var context = new Tvs(new SqlConnection()))
            {
                MetaType entries = context.Mapping.GetTable(typeof(CalendarEntries)).RowType;
                MetaType taggings = context.Mapping.GetTable(typeof(FoldersTaggings)).RowType;
                Assert.Equal(new[] { "Folders", "People" }, entries.Associations.Select(a => a.ThisMember.Name).OrderBy(n => n));
                Assert.Equal(new[] { "Folders", "Tags" }, taggings.Associations.Select(a => a.ThisMember.Name).OrderBy(n => n));
                Assert.Equal(2, taggings.IdentityMembers.Count);

                MetaType folders = context.Mapping.GetTable(typeof(Folders)).RowType;
                MetaAssociation folderEntries = folders.Associations.Single(a => a.ThisMember.Name == "CalendarEntries");
                Assert.Equal("FolderID", folderEntries.OtherKey.Single().Name);
                Assert.Same(entries, folderEntries.OtherType);
                MetaType tags = context.Mapping.GetTable(typeof(Tags)).RowType;
                Assert.Equal("TagID", tags.Associations.Single(a => a.ThisMember.Name == "FoldersTaggings").OtherKey.Single().Name);
                MetaType people = context.Mapping.GetTable(typeof(People)).RowType;
                Assert.Equal("TechnicianID", people.Associations.Single(a => a.ThisMember.Name == "CalendarEntries").OtherKey.Single().Name);

            }
        }
    }
}
