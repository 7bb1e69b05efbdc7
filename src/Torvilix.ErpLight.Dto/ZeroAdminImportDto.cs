/*
 * Immutable import record: an import id, a deadline and an overwrite flag.
 */
namespace Torvilix.ErpLight.Dto;

public record ZeroAdminImportDto(
  long ImportId,
  DateTimeOffset Deadline,
  bool Overwrite);
