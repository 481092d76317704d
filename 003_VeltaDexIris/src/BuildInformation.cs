/// <summary>
/// File built by Build.exe version 2.2.0.0 on 09/11/2012 17:05:04.25
/// base on template version 4.0.0.3.
/// </summary>
public class BuildInformation
{
	/// <summary>
	/// A timestamp string fixed at build time; since it is a const, it is copied into every
	/// assembly that references it, so those assemblies must be rebuilt to see a new value.
	/// </summary>
	public const string BUILD_DATETIME = "Tue 09/11/2012 17:05:04.20";
	public const string BUILD_MACHINE = "buildhost01.example";
	public const string OS_VERSION = "Microsoft Windows XP [Version 5.1.2600]";
	public const string CSC_VERSION = "Microsoft (R) Visual C# 2005 Compiler version 8.00.50727.3053";
	public const string LINK_VERSION = "Microsoft (R) Incremental Linker Version 8.00.50727.42";
	public const string AL_VERSION = "Microsoft (R) Assembly Linker version 8.00.50727.42";
	public const string FRAMEWORK_VERSION = "v2.0.50727";
}
