/*
 * Moves grouping criteria templates between the DTO and a freely settable edit model. The DTO's
 * ObjectType is exposed as Object, and ToDto refuses to build a DTO while any text field is null.
 */
using Torvilix.Connectivity.Common.Timing;
using Torvilix.ErpLight.Client.EditModels.Base;
using Torvilix.ErpLight.Dto;

namespace Torvilix.ErpLight.Client.EditModels;

public class GroupingCriteriaTemplateEditModel : EditModelBase<GroupingCriteriaTemplateDto>
{
    /// <summary>
    /// A model created with new keeps -1, and ToDto sends that value as the Id. FromDto overwrites
    /// it with the stored id.
    /// </summary>
    private long TemplateId { get; init; } = -1;
    public string Weight { get; set; } = "soft";
    public string? Source { get; set; }
    public string? Object { get; set; }
    public string? Name { get; set; }
    public string? ProcessType { get; set; }

    public static GroupingCriteriaTemplateEditModel FromDto(global::Torvilix.ErpLight.Dto.GroupingCriteriaTemplateDto dto)
    {
        return new GroupingCriteriaTemplateEditModel
        {
            TemplateId = dto.Id,
            Name = dto.Name,
            Weight = dto.Weight,
            ProcessType = dto.ProcessType,
            Source = dto.Source,
            Object = dto.ObjectType
        };
    }

    public override GroupingCriteriaTemplateDto ToDto()
    {
        // Only null fails this check; empty strings pass. Weight is included because, although it
        // starts as "soft", FromDto or a caller can replace it with null.
        if (Name == null || Source == null || Object == null || Weight == null || ProcessType == null)
        {
            throw new Exception("invalid data");
        }

        return new GroupingCriteriaTemplateDto
        {
            Id = TemplateId,
            Name = Name,
            ProcessType = ProcessType,
            Weight = Weight,
            Source = Source,
            ObjectType = Object
        };
    }
}
