/*
 * Holds six read-only collections of existing assemblies, grouped by match kind such as same
 * customer, project or part.
 */
namespace Torvilix.ErpLight.Dto;

public record ExistingAssembliesInfoDto(
    IReadOnlyCollection<AssemblyDto> TempImport,
    IReadOnlyCollection<AssemblyDto> SameSalesOrder,
    IReadOnlyCollection<AssemblyDto> SameCustomer,
    IReadOnlyCollection<AssemblyDto> SameProject,
    IReadOnlyCollection<AssemblyDto> SamePart,
    IReadOnlyCollection<AssemblyDto> SamePartAndRevision);
