/*
 * Checks database setup, the schema guard, both passwords and the stored settings through the
 * controller, each test on a fresh TempDatabase disposed at the end. Scalar reads the SQLite file
 * directly, beside the controller, to inspect or alter the schema table.
 */
using System.Data.SqlServerCe;
using Draleria.TVSPro.Lib;
using Mono.Data.Sqlite;
using Xunit;
using C = Draleria.TVSPro.Controller.Controller;

namespace Draleria.TVSPro.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// Opens its own connection for each call and returns the first column of the first row;
        /// for an UPDATE the result is simply ignored. SQLite integers come back as long, which is
        /// why the schema check compares with 19L.
        /// </summary>
        static object Scalar(string file, string sql)
        {
            using (var connection = new SqliteConnection("Data Source=" + file))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }

        [Fact]
        public void InitCreatesTheDatabaseAtSchema19AndRefusesAWrongPassword()
        {
            using (var db = new TempDatabase())
            {
                Assert.Equal(19L, Scalar(db.File, "SELECT MAX(Version) FROM SchemaInfo"));
                Assert.True(C.Init(db.File, TempDatabase.Password));
                Assert.False(C.Init(db.File, "falsch"));
            }
        }

        [Fact]
        public void ADatabaseOfANewerSchemaIsRefused()
        {
            using (var db = new TempDatabase())
            {
                // Setting every SchemaInfo row to 20 makes MAX(Version) exceed the 19 this build
                // creates, and Init must then refuse the file with AppIsTooOldException.
                Scalar(db.File, "UPDATE SchemaInfo SET Version = 20");
                Assert.Throws<AppIsTooOldException>(() => C.Init(db.File, TempDatabase.Password));
            }
        }

        [Fact]
        public void ChangePasswordMovesTheDatabaseToTheNewPassword()
        {
            using (var db = new TempDatabase())
            {
                Assert.True(C.IsPasswordCorrect(TempDatabase.Password));
                C.ChangePassword(TempDatabase.Password, "neu");
                Assert.False(C.Init(db.File, TempDatabase.Password));
                Assert.True(C.Init(db.File, "neu"));
                // Reading the default MinSerials of 25 after reopening with the new password shows
                // the settings are still readable under it.
                Assert.Equal(25, C.GetSettings().MinSerials);
            }
        }

        [Fact]
        public void WritePasswordIsCheckedAndChangedOnlyWithTheOldOne()
        {
            using (var db = new TempDatabase())
            {
                // The write password starts empty, so the empty string is the accepted old value
                // for the first change; a wrong old value must throw.
                C.ChangeWritePassword("", "schreiben");
                Assert.True(C.IsWritePasswordCorrect("schreiben"));
                Assert.False(C.IsWritePasswordCorrect(""));
                Assert.ThrowsAny<System.Exception>(() => C.ChangeWritePassword("falsch", "anders"));
                C.ChangeWritePassword("schreiben", "anders");
                Assert.True(C.IsWritePasswordCorrect("anders"));
            }
        }

        [Fact]
        public void SettingsDefaultTo25AndKeepAStoredValue()
        {
            using (var db = new TempDatabase())
            {
                var settings = C.GetSettings();
                Assert.Equal(25, settings.MinSerials);
                settings.MinSerials = 7;
                C.StoreSettings(settings);
                Assert.Equal(7, C.GetSettings().MinSerials);
            }
        }
    }
}
