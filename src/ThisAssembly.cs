[System.CodeDom.Compiler.GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.6.139.59561")]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
	/// <summary>
	/// The version of the assembly as it appears in the assembly manifest.
	/// </summary>
	internal const string AssemblyVersion = "2.16.0.0";

	/// <summary>
	/// The version of the file, such as might appear in the Win32 version resource, if different than the assembly version.
	/// </summary>
	internal const string AssemblyFileVersion = "2.16.1.1";

	/// <summary>
	/// The informational version, which is the full identifier of the version, including any semantic version suffixes and build metadata.
	/// </summary>
	internal const string AssemblyInformationalVersion = "2.16.1.1+53f9e92aa0";

	/// <summary>
	/// The title of the assembly.
	/// </summary>
	internal const string AssemblyTitle = "CMS.Unit.RuntimeValue";

	/// <summary>
	/// The name of the assembly.
	/// </summary>
	internal const string AssemblyName = "CMS.Unit.RuntimeValue";

	/// <summary>
	/// The root namespace of the assembly.
	/// </summary>
	internal const string RootNamespace = "CMS.Unit.RuntimeValue";

	/// <summary>
	/// The value of the MSBuild Configuration property.
	/// </summary>
	internal const string AssemblyConfiguration = "Release";

	/// <summary>
	/// The date of the commit in ISO format ("o").
	/// </summary>
	internal static readonly System.DateTime GitCommitDate = new System.DateTime(638584512980000000, System.DateTimeKind.Utc);

	/// <summary>
	/// The full SHA of the current Git HEAD commit.
	/// </summary>
	internal const string GitCommitId = "53f9e92aa0d7ef3e0de5c8ef7836f2865cc098e7";


	/// <summary>
	/// True for builds produced by official build server(s).
	/// </summary>
	internal const bool IsPublicRelease = true;

	/// <summary>
	/// True for non-release builds.
	/// </summary>
	internal const bool IsPrerelease = false;
}
