/*
 * Turns one blob record from a response data tree into a string path and an integer ID.
 */
using System.Collections.Generic;

namespace MelriLor.PCubed.Services
{
    public class BlobDescription
    {
        public string Path { get; private set; }
        public int ID { get; private set; }

        /// <summary>
        /// Returns null when the tree is null or when "path" (string) or "id" (int) is missing or
        /// of another type. This is why list parsing in BlobService skips null results.
        /// </summary>
        public static BlobDescription CreateFromDataTree(IDictionary<string, object> dataTree)
        {
            string path;
            int id;

            if (dataTree != null &&
                Helpers.TryGetTypedValue<string>(dataTree, "path", out path) && 
                Helpers.TryGetTypedValue<int>(dataTree, "id", out id))
            {
                var blobDescription = new BlobDescription();
                blobDescription.Path = path;
                blobDescription.ID = id;
                return blobDescription;
            }

            return null;
        }

        public override string ToString()
        {
            return string.Format("[BlobDescription: Path={0}, ID={1}]", Path, ID);
        }
    }
}
