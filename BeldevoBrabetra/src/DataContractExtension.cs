/*
 * Serializes an object into an XDocument with a DataContractSerializer for type T, and reads an
 * element back into T. The writer is disposed before Root is read, so the written content is in
 * the document.
 */
using System.Xml;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace Beldevo.Brabetra
{
    public static class DataContractExtension
    {
        public static XElement WriteToXML<T>(this XDocument obj, T data)
        {
            using (XmlWriter xw = obj.CreateWriter())
            {
                DataContractSerializer ds = new DataContractSerializer(typeof(T));
                ds.WriteObject(xw, data);
            }
            return obj.Root;
        }

        public static T ReadToObj<T>(this XElement obj)
        {
            using (XmlReader xr = obj.CreateReader())
            {
                DataContractSerializer ds = new DataContractSerializer(typeof(T));
                T t = (T)ds.ReadObject(xr);
                return t;
            }
        }
    }
}
