using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Zip;
using BRIDAVAN_Entity;

namespace Tools
{
    /// <summary>
    /// Archive readers: the stream itself decodes Unix compress (.Z, LZW); Gunzip_File gunzips and
    /// Unzip_File extracts a zip. Paths given back are folder + name.
    /// </summary>
    public class ExtractData : ICSharpCode.SharpZipLib.Lzw.LzwInputStream
    {
        public ExtractData(Stream baseInputStream) : base(baseInputStream)
        {
        }

        /// <summary>
        /// Gunzips item.FullName into folder, under its name without the last extension.
        /// </summary>
        public static string Gunzip_File(Item_Info item, string folder)
        {
            string target = folder + Path.GetFileNameWithoutExtension(item.Name);
            using (Stream source = new GZipInputStream(File.OpenRead(item.FullName)))
            using (Stream output = File.Create(target))
            {
                source.CopyTo(output);
            }
            return target;
        }

        /// <summary>
        /// Extracts every file entry of the zip item.FullName into folder.
        /// </summary>
        public static List<string> Unzip_File(Item_Info item, string folder)
        {
            List<string> result = new List<string>();
            using (ZipFile zip = new ZipFile(item.FullName))
            {
                foreach (ZipEntry entry in zip)
                {
                    if (!entry.IsFile)
                        continue;
                    string target = folder + Path.GetFileName(entry.Name);
                    using (Stream source = zip.GetInputStream(entry))
                    using (Stream output = File.Create(target))
                    {
                        source.CopyTo(output);
                    }
                    result.Add(target);
                }
            }
            return result;
        }
    }
}
