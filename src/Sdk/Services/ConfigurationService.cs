using System.IO;
using System.Xml.Serialization;

namespace Plugin.Sdk.Services
{
    /// <summary>
    /// Keeps one configuration of type T in one XML file.
    /// </summary>
    public class ConfigurationService<T> where T : class, new()
    {
        private readonly string _path;
        private readonly XmlSerializer _serializer = new(typeof(T));
        private T _current;

        public ConfigurationService(string path)
        {
            _path = path;
        }

        /// <summary>
        /// The configuration in memory, read from the file on first use.
        /// </summary>
        public T Get() => _current ?? Load();

        /// <summary>
        /// Reads the file afresh; a new T when there is no file yet.
        /// </summary>
        public T Load()
        {
            if (!File.Exists(_path))
                return _current = new T();

            using var stream = File.OpenRead(_path);
            return _current = (T)_serializer.Deserialize(stream);
        }

        public void Save(T configuration)
        {
            using (var stream = File.Create(_path))
                _serializer.Serialize(stream, configuration);
            _current = configuration;
        }
    }
}
