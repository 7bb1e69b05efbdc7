/*
 * Positional record holding one import's fields with value-based equality; JsonData and
 * OptimizerDmsLinks stay plain, unparsed strings.
 */
using System;

namespace Torvilix.ErpLight.Dto
{
    public record JobCalculationImportDto(
        long Id
         , string Name
         , string CorrelationId
         , string Type
         , DateTimeOffset InsertTime
         , string JsonData
         , bool Archived
         , string OptimizerDmsLinks
        );
}
