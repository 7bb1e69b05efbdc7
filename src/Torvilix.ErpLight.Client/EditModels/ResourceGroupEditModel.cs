/*
 * Holds a resource group's id and name for editing. ToDto throws when the name is null or empty;
 * whitespace-only names are accepted.
 */
using Torvilix.Connectivity.Common.Timing;
using Torvilix.ErpLight.Client.EditModels.Base;
using Torvilix.ErpLight.Dto;

namespace Torvilix.ErpLight.Client.EditModels;

public class ResourceGroupEditModel : EditModelBase<ResourceGroupDto>
{
    private long Id { get; init; } = -1;
    public string Name { get; set; } = string.Empty;

    public static ResourceGroupEditModel FromDto(ResourceGroupDto resourceGroup)
    {
        return new ResourceGroupEditModel
        {
            Id = resourceGroup.Id,
            Name = resourceGroup.Name,
        };
    }

    public override ResourceGroupDto ToDto()
    {
        if (string.IsNullOrEmpty(Name))
        {
            throw new Exception("invalid data");
        }

        return new ResourceGroupDto(Id, Name);
    }
}
