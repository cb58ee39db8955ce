using System.Data;
using System.IO;
using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Serialization
{
    /// <summary>
    /// A data set as two strings: its XML schema, then its data as a DiffGram, which keeps the row
    /// states and original values.
    /// </summary>
    [ComVisible(false)]
    public static class AdoNetHelper
    {
        public static byte[] SerializeDataSet(DataSet dataSet)
        {
            using (SerializationWriter writer = new SerializationWriter(1024))
            {
                writer.Write(dataSet.GetXmlSchema());
                using (StringWriter diffGram = new StringWriter())
                {
                    dataSet.WriteXml(diffGram, XmlWriteMode.DiffGram);
                    writer.Write(diffGram.ToString());
                }
                return writer.ToArray();
            }
        }

        public static DataSet DeserializeDataSet(byte[] data)
        {
            DataSet dataSet = new DataSet();
            using (SerializationReader reader = new SerializationReader(data))
            {
                dataSet.ReadXmlSchema(new StringReader(reader.ReadString()));
                dataSet.ReadXml(new StringReader(reader.ReadString()), XmlReadMode.DiffGram);
            }
            return dataSet;
        }
    }
}
