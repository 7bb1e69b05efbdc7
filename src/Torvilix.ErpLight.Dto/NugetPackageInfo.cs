/*
 * Three-string positional record of package name, version and license type, compared by value.
 */
namespace Torvilix.ErpLight.Dto
{
    public record NugetPackageInfo(string PackageName, string Version, string LicenseType);
}
