using System.IO;
using System.Windows.Forms;
using Brarenix.Bio.Data;

namespace Brarenix.Bio.Utils
{
    public static class FileBioHelper
    {
        /// <summary>
        /// Copies the file into the terminal's folder, CommonAppData\Bio\&lt;model&gt;\&lt;mac&gt;, as
        /// the snapshots are kept, under the given name, and returns the new path.
        /// </summary>
        public static string CopyFileBio(string sourcePath, string fileName, TerminalInfo terminal)
        {
            var folder = Path.Combine(Application.CommonAppDataPath, "Bio", terminal.Model.ToString(), terminal.NetInfo.MacAddress.Replace(":", "-"));
            Directory.CreateDirectory(folder);
            var target = Path.Combine(folder, fileName);
            File.Copy(sourcePath, target, true);
            return target;
        }
    }
}
