using System;

namespace Services
{
    /// <summary>
    /// Key-value settings kept across starts; a key never saved reads as the given default.
    /// </summary>
    public interface IStorage
    {
        void SaveDouble(string key, double value);
        double LoadDouble(string key, double defaultValue);
        void SaveString(string key, string value);
        string LoadString(string key, string defaultValue);
        void SaveDateTime(string key, DateTimeOffset value);
        DateTimeOffset LoadDateTime(string key, DateTimeOffset defaultValue);
    }
}
