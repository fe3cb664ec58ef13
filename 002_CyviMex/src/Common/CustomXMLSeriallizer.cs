/*
 * Deserializes an XML string held in memory into an object of type T with XmlSerializer.
 */
using System.IO;
using System.Xml.Serialization;

namespace CyviMex.Common
{
    class CustomXMLSeriallizer
    {
        /// <summary>
        /// メモリ上のXMLを読み込む
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xmltext"></param>
        /// <returns></returns>
        public static T LoadXmlDataString<T>(string xmltext) where T : class
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));

            // The reader is closed only after a successful Deserialize; an exception from
            // malformed XML or a mismatched type reaches the caller.
            StringReader sr = new StringReader(xmltext);
            //XML文字列から、オブジェクトに読み込み（デシリアライズ）、結果を返す
            T xmlData = (T)serializer.Deserialize(sr);
            sr.Close();
            return xmlData;
        }

    }
}
