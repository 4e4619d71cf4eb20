/*
 * Wraps SharpZipLib's FastZip to zip a folder into one file, returning false instead of throwing.
 */
using System;
using ICSharpCode.SharpZipLib.Zip;

namespace DataTypeSDK
{
    /// <summary>
    /// 把文件夹中的文件压缩成 ZIP 文件
    /// </summary>
    public class ZipClass
    {
        public bool Zip(string folder, string zipFile)
        {
            try
            {
                // recurse is false, so only files at the top level go in; the empty filter adds
                // them all.
                new FastZip().CreateZip(zipFile, folder, false, "");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
