using System;
using System.Text;
using System.IO;
using System.Xml.Serialization;

namespace LogsPolice
{
    public class XmlUtil
    {
        /// <summary>
        /// 文件反序列化
        /// </summary>
        /// <param name="type">生成实体类的类型:typeof(Config)</param>
        /// <param name="file_path">待反序列化的xml文件路径</param>
        /// <returns></returns>
        public static object Deserialize(Type type, string file_path)
        {
            try
            {
                // The file is opened in Open mode, so a missing path throws. The stream is closed
                // on failure too.
                using (FileStream fs = new FileStream(file_path, FileMode.Open))
                {
                    StreamReader sr = new StreamReader(fs, Encoding.UTF8);
                    XmlSerializer _XmlSerializer = new XmlSerializer(type);
                    object obj = _XmlSerializer.Deserialize(sr);
                    return obj;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 流反序列化
        /// </summary>
        /// <param name="type">生成实体类的类型:typeof(Config)</param>
        /// <param name="stream">待反序列化的流</param>
        /// <returns></returns>
        public static object Deserialize(Type type, Stream stream)
        {
            XmlSerializer _XmlSerializer = new XmlSerializer(type);
            return _XmlSerializer.Deserialize(stream);
        }
        /// <summary>
        /// 序列化对象
        /// </summary>
        /// <param name="type">生成实体类的类型:typeof(Config)</param>
        /// <param name="obj">待序列化的对象实体</param>
        /// <param name="file_path">存储文件路径</param>
        public static void SerializeXML(Type type, object obj, string file_path)
        {
            // The object is fully serialised into memory first, so an InvalidOperationException is
            // thrown before the target file is created or truncated.
            StringWriter sw = new StringWriter(new StringBuilder());
            XmlSerializer xmlSerializer = new XmlSerializer(type);
            try
            {
                xmlSerializer.Serialize(sw, obj);
            }
            catch (InvalidOperationException)
            {
                throw;
            }
            FileStream fs = new FileStream(file_path, FileMode.Create);
            // "Unicode" is UTF-16 little-endian. XmlSerializer writing to a StringWriter declares
            // utf-16, which matches the bytes written here.
            StreamWriter sw1 = new StreamWriter(fs, Encoding.GetEncoding("Unicode"));
            sw1.Write(sw.ToString());
            sw1.Close();
            fs.Close();
        }
    }
}
