/*
 * Writes an NHibernate configuration to a file with binary serialization and reads it back. Export
 * creates or overwrites the file, and Import casts whatever it deserializes to a configuration.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

using NHibernate.Cfg;

namespace IxleLia.Data
{
    public class ConfigurationFileSerializer
    {
        public void Export(Configuration configuration, string fileName)
        {
            using (var stream = File.Open(fileName, FileMode.Create, FileAccess.Write))
            {
                var bf = new BinaryFormatter();
                bf.Serialize(stream, configuration);
            }
        }

        public Configuration Import(string fileName)
        {
            using (var stream = File.Open(fileName, FileMode.Open, FileAccess.Read))
            {
                var bf = new BinaryFormatter();
                return (Configuration) bf.Deserialize(stream);
            }
        }
    }
}
