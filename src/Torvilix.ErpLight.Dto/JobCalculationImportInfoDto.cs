/*
 * Positional record repeating JobCalculationImportDto's fields except JsonData and
 * OptimizerDmsLinks, compared by value.
 */
using System;

namespace Torvilix.ErpLight.Dto
{
    public record JobCalculationImportInfoDto(
        long Id
         , string Name
         , string CorrelationId
         , string Type
         , DateTimeOffset InsertTime
         , bool Archived);
}
