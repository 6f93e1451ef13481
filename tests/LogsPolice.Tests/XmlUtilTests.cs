/*
 * Writes a Config to a temporary file through XmlUtil and reads it back both by path and from an
 * open stream, checking that the Chinese text and the number survive. Also checks that reading a
 * path that doesn't exist throws FileNotFoundException.
 */
using System;
using System.IO;
using LogsPolice;
using Xunit;

namespace LogsPolice.Tests
{
    public class XmlUtilTests
    {
        public class Config
        {
            public string Name;
            public int Size;
        }

        [Fact]
        public void SerializedObjectReadsBackFromFileAndStream()
        {
            string path = Path.GetTempFileName();
            XmlUtil.SerializeXML(typeof(Config), new Config { Name = "小队", Size = 8 }, path);

            Config fromFile = (Config)XmlUtil.Deserialize(typeof(Config), path);
            Config fromStream;
            using (FileStream stream = File.OpenRead(path))
                fromStream = (Config)XmlUtil.Deserialize(typeof(Config), stream);
            // Deleted before the asserts, so a failing check still leaves no file behind.
            File.Delete(path);

            Assert.Equal("小队", fromFile.Name);
            Assert.Equal(8, fromFile.Size);
            Assert.Equal("小队", fromStream.Name);
            Assert.Equal(8, fromStream.Size);
        }

        [Fact]
        public void DeserializeOfAMissingFileThrows()
        {
            // A new Guid name means no file can already be at this path.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            Assert.Throws<FileNotFoundException>(() => XmlUtil.Deserialize(typeof(Config), path));
        }
    }
}
