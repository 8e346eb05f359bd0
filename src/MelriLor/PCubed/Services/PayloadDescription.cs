/*
 * Parses a payload description from a data tree in which all seven fields are required, and writes
 * it back to a data tree with the same keys.
 */
using System;
using System.Collections.Generic;

namespace MelriLor.PCubed.Services
{
    public class PayloadDescription
    {	

        public PayloadDescription()
        {
        }

        public string GUID { get; private set; }

        public string Alias { get; private set; }

        public string URL { get; private set; }

        public string Hash { get; private set; }

        public int ID { get; private set; }

        public int Version { get; private set; }

        public UInt32 CRC { get; private set; }

        /// <summary>
        /// Logs the whole tree at debug level, then returns null unless every key is present with
        /// the expected type.
        /// </summary>
        public static PayloadDescription CreateFromDataTree(IDictionary<string,object> dataTree)
        {
            MelriLor.Core.Log.Debug(MelriLor.Core.JSON.Serialise(dataTree));

            string guid, url, hash, alias;
            int id;
            long crc;
            int version;
            if ( dataTree.TryGetTypedValue<string>("guid", out guid) &&
                 dataTree.TryGetTypedValue<int>("id", out id) &&
                 dataTree.TryGetTypedValue<string>("url", out url) &&
                 dataTree.TryGetTypedValue<string>("hash", out hash) &&
                 dataTree.TryGetTypedValue<string>("alias", out alias) &&
                 dataTree.TryGetTypedValue<long>("crc", out crc) && 
                 dataTree.TryGetTypedValue<int>("version", out version))
            {
                PayloadDescription pd = new PayloadDescription();
                pd.GUID = guid;
                pd.ID = id;
                pd.URL = url;
                pd.Hash = hash;
                pd.Alias = alias;
                // crc is read as a long and cast to UInt32. In an unchecked context the high bits
                // are dropped, so 4294967297 becomes 1.
                pd.CRC = (UInt32)crc;
                pd.Version = version;
                return pd;
            }

            return null;
        }

        /// <summary>
        /// Writes crc as UInt32 rather than the long that parsing reads.
        /// </summary>
        public Dictionary<string,object> ToDataTree()
        {
            Dictionary<string,object> retNode = new Dictionary<string, object>();
            retNode.Add("guid", GUID);
            retNode.Add("id", ID);
            retNode.Add("url", URL);
            retNode.Add("hash", Hash);
            retNode.Add("alias", Alias);
            retNode.Add("crc", CRC);
            retNode.Add("version", Version);
            return retNode;
        }

        public override string ToString ()
        {
            // Leaves CRC and Version out of the text.
            return string.Format ("[PayloadDescription: GUID={0}, Alias={1}, URL={2}, Hash={3}, ID={4}]", GUID, Alias, URL, Hash, ID);
        }
    }
}
