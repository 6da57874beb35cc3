/*
 * Stores application settings as string key/value rows in the Settings table, opening a fresh
 * connection and Tvs context for every read and write. Typed getters parse the stored text and
 * fall back to a default when a row is missing or unparsable, and the setter inserts a row when
 * the key is new. On top of this it keeps the write password hash and the MinSerials threshold
 * exposed through SettingsCollection.
 */
using System.Linq;
using System.Data.SqlServerCe;
using Draleria.TVSPro.DTO;

namespace Draleria.TVSPro.DataAccess
{
    public class SettingProvider
    {
        private const string WRITE_PASSWORD = "WritePassword";
        private const string VIRTUAL_SERIALS_WARN_THRESHOLD = "MinSerials";

        public static bool IsWritePasswordCorrect(string password)
        {
            const string writePasswordWithNoPassword = "d98c1dd4-008f-04b2-e980-0998ecf8427e";
            // Matches when the stored value equals the given hash. The fixed value is accepted
            // too, but only while the stored write password is missing or empty, because a missing
            // row reads as an empty string here.
            return IsSettingEqual(WRITE_PASSWORD, password) || password == writePasswordWithNoPassword && IsSettingEqual(WRITE_PASSWORD, string.Empty);
        }

        public static void SetWritePassword(string encryptedPassword)
        {
            SetSettingByKey(WRITE_PASSWORD, encryptedPassword);
        }

        public static bool IsWritePasswordSet()
        {
            // A row holding an empty string still counts as set; only a missing row or a null
            // value does not.
            return GetStringSettingByKey(WRITE_PASSWORD, null) != null;
        }

        private static string GetStringSettingByKey(string key, string defaultString)
        {
            return GetSettingByKey(key) ?? defaultString;
        }

        private static int GetIntSettingByKey(string key)
        {
            return GetIntSettingByKey(key, 0);
        }

        private static int GetIntSettingByKey(string key, int defaultValue)
        {
            int result = defaultValue;
            // TryParse writes 0 into result on failure, so the default has to be returned
            // explicitly, and a missing row gives null, which also fails. For example, with
            // default 25 a stored "abc" returns 25 and a stored "10" returns 10.
            if (!int.TryParse(GetSettingByKey(key), out result))
            {
                return defaultValue;
            }
            return result;
        }

        private static string GetSettingByKey(string key)
        {
            using (SqlCeConnection connection = DataProviderBase.GetConnection())
            {
                using (Tvs context = new Tvs(connection))
                {
                    // With duplicate keys only the first row found is used; null comes back both
                    // for no row and for a row whose value is null.
                    Settings setting = context.Settings.Where(s => s.SettingKey == key).FirstOrDefault();
                    return setting != null ? setting.Value : null;
                }
            }
        }

        private static bool IsSettingEqual(string key, string value)
        {
            return GetStringSettingByKey(key, string.Empty) == value;
        }

        private static bool IsSettingEqual(string key, int value)
        {
            return GetIntSettingByKey(key) == value;
        }

        private static void SetSettingByKey(string key, int value)
        {
            SetSettingByKey(key, value.ToString());
        }

        private static void SetSettingByKey(string key, string value)
        {
            using (SqlCeConnection connection = DataProviderBase.GetConnection())
            {
                using (Tvs context = new Tvs(connection))
                {
                    // Updates the first matching row or inserts a new one, so repeated calls with
                    // the same key change one row rather than adding rows.
                    Settings setting = context.Settings.Where(s => s.SettingKey == key).FirstOrDefault();
                    if (setting == null)
                    {
                        setting = new Settings { SettingKey = key };
                        context.Settings.InsertOnSubmit(setting);
                    }
                    setting.Value = value;
                    context.SubmitChanges();
                }
            }
        }

        public static SettingsCollection GetSettings()
        {
            return new SettingsCollection
            {
                MinSerials = GetIntSettingByKey(VIRTUAL_SERIALS_WARN_THRESHOLD, 25)
            };
        }

        public static void StoreSettings(SettingsCollection settings)
        {
            SetSettingByKey(VIRTUAL_SERIALS_WARN_THRESHOLD, settings.MinSerials);
        }
    }
}
