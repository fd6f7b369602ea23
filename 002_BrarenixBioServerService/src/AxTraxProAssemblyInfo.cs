using System;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;

[assembly: ComVisible(false)]
[assembly: CLSCompliant(true)]
[assembly: SecurityPermission(SecurityAction.RequestMinimum, UnmanagedCode = true)]
[assembly: SatelliteContractVersion("2.8.1.0")]
[assembly: NeutralResourcesLanguage("en-US")]
[assembly: AssemblyCompany(AxTraxProAssemblyInfo.AssemblyCompany)]
[assembly: AssemblyProduct(AxTraxProAssemblyInfo.AssemblyProduct)]
[assembly: AssemblyCopyright(AxTraxProAssemblyInfo.AssemblyCopyright)]
[assembly: AssemblyVersion(AxTraxProAssemblyInfo.AssemblyVersion)]
[assembly: AssemblyFileVersion(AxTraxProAssemblyInfo.AssemblyFileVersion)]
[assembly: AssemblyInformationalVersion(AxTraxProAssemblyInfo.AssemblyInformationalVersion)]

internal class AxTraxProAssemblyInfo
{
	public const string AssemblyProduct = "AxTraxPro";

	public const string AssemblyCompany = "Brarenix Security Products, Inc.";

	public const string AssemblyCopyright = "Copyright © Brarenix Security Products, Inc. All Rights Reserved";

	public const string AssemblyVersion = "28.0.5.2";

	public const string AssemblyFileVersion = "28.0.5.2";

	public const string AssemblyAdditionalInformation = "";

	public const string AssemblyInformationalVersion = "28.0.5.2";
}
