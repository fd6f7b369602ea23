using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("AxTraxPro")]
[assembly: Guid("e3ca2b13-fd79-417d-97de-c3539ac16c34")]
[assembly: AssemblyProduct("AxTraxPro")]
[assembly: AssemblyCopyright("Copyright © Brarenix Security Products, Inc. All Rights Reserved")]
[assembly: AssemblyVersion("28.0.5.2")]
[assembly: AssemblyFileVersion("28.0.5.2")]
[assembly: AssemblyInformationalVersion("28.0.5.2-86f1137183f7240bcfa4b8ee3f2bf2eabbfab97b")]

namespace VersionInfo
{
    /// <summary>
    /// Version strings here must match the assembly attributes above, which hold the same values;
    /// changing one set without the other leaves file properties and code-reported versions out of
    /// step. Description is empty, so anything showing it displays nothing.
    /// </summary>
    internal class ProductInfo
    {
        
        #region Fields
        /// <summary>
        /// Assembly's code name
        /// </summary>
        public const string ProductName = "AxTraxPro";
        /// <summary>
        /// Company name
        /// </summary>
        public const string CompanyName = "Brarenix Security Products, Inc.";
        /// <summary>
        /// Copyright notice
        /// </summary>
        public const string Copyright = "Copyright © Brarenix Security Products, Inc. All Rights Reserved";
        /// <summary>
        /// File version
        /// </summary>
        public const string FileVersion = "28.0.5.2";
        /// <summary>
        /// Complete-version assembly version
        /// </summary>
        public const string AssemblyVersion = "28.0.5.2";
        /// <summary>
        /// Description
        /// </summary> 
        public const string Description = "";
        /// <summary>
        /// Product version
        /// </summary>
        public const string ProductVersion = "28.0.5.2";
        #endregion
    }
}
