using System;

/// <summary>
/// Build metadata for this binary. Every member is a compile-time const except GitCommitDate, which
/// must be static readonly because a DateTime cannot be a const. It is built from a tick count in
/// UTC, so convert it before showing local time.
/// </summary>
internal static class ThisAssembly
{
    /// <summary>
    /// The assembly configuration used to build this binary.
    /// </summary>
    internal const string AssemblyConfiguration = "Release";
    /// <summary>
    /// The assembly file version.
    /// </summary>
    internal const string AssemblyFileVersion = "1.0.63.64165";
    /// <summary>
    /// The assembly informational version.
    /// </summary>
    internal const string AssemblyInformationalVersion = "1.0.63+faa57dd90e";
    /// <summary>
    /// The assembly name.
    /// </summary>
    internal const string AssemblyName = "Sellevan.Selvilin.2NLock";
    /// <summary>
    /// The assembly version.
    /// </summary>
    internal const string AssemblyVersion = "1.0.0.0";
    /// <summary>
    /// The commit date of the Git HEAD commit used to build this binary.
    /// </summary>
    internal static readonly DateTime GitCommitDate = new DateTime(639238708790000000, DateTimeKind.Utc);
    /// <summary>
    /// The commit SHA-1 of the Git HEAD commit used to build this binary.
    /// </summary>
    internal const string GitCommitId = "faa57dd90e68a26875d5d33d87625356c065f47e";
    /// <summary>
    /// Value indicating whether this is a pre-release build.
    /// </summary>
    internal const bool IsPrerelease = false;
    /// <summary>
    /// Value indicating whether this build is on a public release branch.
    /// Can be used to conditionally enable experimental or in-testing features.
    /// </summary>
    internal const bool IsPublicRelease = true;
    /// <summary>
    /// The assembly root namespace.
    /// </summary>
    internal const string RootNamespace = "Sellevan.Selvilin.2NLock";
}
