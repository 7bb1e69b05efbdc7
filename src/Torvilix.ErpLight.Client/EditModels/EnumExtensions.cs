/*
 * Maps each Priority member to a German display label. Any value outside the four named members,
 * such as a cast integer, throws ArgumentOutOfRangeException.
 */
namespace Torvilix.ErpLight.Client.EditModels
{
    public static class EnumExtensions
    {
        public static string ToDisplayName(this Priority priority) => priority switch
        {
            Priority.Ignore => "Ignorieren",
            Priority.Default => "Normal",
            Priority.High => "Hoch",
            Priority.Highest => "Sehr Hoch",
            _ => throw new ArgumentOutOfRangeException(nameof(priority), priority, null)
        };
    }
}
