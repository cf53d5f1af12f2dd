using System;
using System.Globalization;
using Android.App;
using Android.Content;

namespace Services
{
    /// <summary>
    /// App settings kept in shared preferences. Preferences hold no double or date, so those are
    /// stored as invariant text that reads back exactly.
    /// </summary>
    public class Storage : IStorage
    {
        private const string PreferencesId = "storage";

        private readonly ISharedPreferences _prefs =
            Application.Context.GetSharedPreferences(PreferencesId, FileCreationMode.Private);

        public void SaveDouble(string key, double value)
        {
            SaveString(key, value.ToString("R", CultureInfo.InvariantCulture));
        }

        public double LoadDouble(string key, double defaultValue)
        {
            return double.TryParse(LoadString(key, null), NumberStyles.Float, CultureInfo.InvariantCulture, out var value)
                ? value
                : defaultValue;
        }

        /// <summary>
        /// Null removes the key, so a later load gives the default again.
        /// </summary>
        public void SaveString(string key, string value)
        {
            var editor = _prefs.Edit();
            if (value == null)
            {
                editor.Remove(key);
            }
            else
            {
                editor.PutString(key, value);
            }
            editor.Commit();
        }

        public string LoadString(string key, string defaultValue)
        {
            return _prefs.GetString(key, defaultValue);
        }

        public void SaveDateTime(string key, DateTimeOffset value)
        {
            SaveString(key, value.ToString("O", CultureInfo.InvariantCulture));
        }

        public DateTimeOffset LoadDateTime(string key, DateTimeOffset defaultValue)
        {
            return DateTimeOffset.TryParse(LoadString(key, null), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var value)
                ? value
                : defaultValue;
        }
    }
}
