/*
 * Holds the editable fields of a stock location for the client. FromDto copies them from a
 * StockLocationDto, and ToDto builds a new DTO from them, throwing unless all five string fields
 * are non-empty. TypeDisplayString turns the stored Type code into a German label for display.
 */
using Torvilix.ErpLight.Client.EditModels.Base;
using Torvilix.ErpLight.Dto;

namespace Torvilix.ErpLight.Client.EditModels;

public class StockLocationEditModel : EditModelBase<StockLocationDto>
{
    /// <summary>
    /// Private and init-only, so only FromDto sets it; a directly built model keeps -1, which ToDto
    /// sends unchanged.
    /// </summary>
    private long Id { get; init; } = -1;
    public string Name { get; set; } = string.Empty;
    public string Location { get; set; } = string.Empty;
    public string Zone { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public string ExternalId { get; set; } = string.Empty;
    /// <summary>
    /// Maps "bin", "shelf" and "other" to labels; any other Type value shows "[Ungültig]".
    /// </summary>
    public string TypeDisplayString
    {
        get
        {
            return Type switch
            {
                "bin" => "Kiste",
                "shelf" => "Regal",
                "other" => "Andere",
                _ => "[Ungültig]"
            };
        }
    }

    public static StockLocationEditModel FromDto(StockLocationDto stockLocation)
    {
        return new StockLocationEditModel()
        {
            Id = stockLocation.Id,
            Name = stockLocation.Name,
            Location = stockLocation.Location,
            Zone = stockLocation.Zone,
            Type = stockLocation.Type,
            ExternalId = stockLocation.ExternalId
        };
    }

    public override StockLocationDto ToDto()
    {
        // A freshly constructed model fails here because every string field starts empty; Id is
        // not checked.
        if (string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(Location) || string.IsNullOrEmpty(Zone) || string.IsNullOrEmpty(Type) || string.IsNullOrEmpty(ExternalId))
        {
            throw new Exception("invalid data");
        }

        return new StockLocationDto(
            Id,
            Name,
            Location,
            Zone,
            Type,
            ExternalId
        );
    }
}
