/*
 * Holds the editable fields of a skill group for the client. FromDto fills them from a
 * SkillGroupDto, and ToDto builds a new DTO from them, throwing if Name is empty. SetGroupable
 * only lets IsGroupable become true while at least one grouping criteria template ID exists.
 */
using Torvilix.ErpLight.Client.EditModels.Base;
using Torvilix.ErpLight.Dto;
using MudBlazor;

namespace Torvilix.ErpLight.Client.EditModels;

public class SkillGroupEditModel : EditModelBase<SkillGroupDto>
{
    /// <summary>
    /// Private and init-only, so only FromDto sets it; a model built directly keeps -1, which ToDto
    /// passes into the DTO unchanged.
    /// </summary>
    private long Id { get; init; } = -1;
    public string Name { get; set; } = string.Empty;
    public string? ExtTypeName { get; set; }
    public bool Default { get; set; } = false;
    public bool DisabledByDefault { get; set; } = false;
    public IEnumerable<string> GroupingCriteriaTemplateIds { get; set; } = [];
    public bool IsGroupable { get; set; } = false;

    /// <summary>
    /// Example: isGroupable true with no template IDs adds a warning snackbar and leaves
    /// IsGroupable false; passing false never warns.
    /// </summary>
    public void SetGroupable(bool isGroupable, ISnackbar snackbar)
    {
        if (isGroupable && !GroupingCriteriaTemplateIds.Any())
        {
            snackbar.Add("Aggregation ohne Gruppierung nicht möglich", Severity.Warning);
        }
        IsGroupable = isGroupable && GroupingCriteriaTemplateIds.Any();
    }

    public static SkillGroupEditModel FromDto(SkillGroupDto skillGroup)
    {
        return new SkillGroupEditModel()
        {
            Id = skillGroup.Id,
            Name = skillGroup.Name,
            ExtTypeName = skillGroup.ExtTypeName,
            Default = skillGroup.Default,
            DisabledByDefault = skillGroup.DisabledByDefault,
            GroupingCriteriaTemplateIds = skillGroup.GroupingCriteriaTemplateIds,
            IsGroupable = skillGroup.IsGroupable
        };
    }

    public override SkillGroupDto ToDto()
    {
        // Only Name is checked; other fields may be null or empty.
        if (string.IsNullOrEmpty(Name))
        {
            throw new Exception("invalid data");
        }

        return new SkillGroupDto(
            Id,
            Name,
            ExtTypeName,
            Default,
            DisabledByDefault,
            GroupingCriteriaTemplateIds.ToList(),
            IsGroupable
        );
    }
}
