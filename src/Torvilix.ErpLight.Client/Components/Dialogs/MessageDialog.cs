/*
 * Dialog that shows a Message string after passing it through a simple text-based JSON indenter,
 * with a Cancel action that closes it.
 */
using System.Text;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Torvilix.ErpLight.Client.Components.Dialogs;

public partial class MessageDialog : ComponentBase
{
    [CascadingParameter]
    private MudDialogInstance MudDialog { get; set; } = null!;

    [Parameter]
    public string Message { get; set; } = null!;

    /// <summary>
    /// Recomputed from Message on each access.
    /// </summary>
    private string FormattedJson => SimpleJsonFormatting(Message);

    private void Cancel() => MudDialog.Cancel();
    
    /// <summary>
    /// Works character by character without tracking quotes, so braces and commas inside string
    /// values are handled the same way. Square brackets get no special treatment.
    /// </summary>
    private static string SimpleJsonFormatting(string json)
    {
        if (string.IsNullOrEmpty(json)) 
        {
            // Null or empty input returns a fixed placeholder instead of formatted output.
            return "No data available.";
        }

        // Turns escaped quotes into plain ones, so JSON embedded as an escaped string displays
        // readably.
        json = json.Replace("\\\"", "\"");

        var stringBuilder = new StringBuilder();

        var indentation = 0;

        foreach (var character in json)
        {
            // Handle various characters contained in JSON
            switch (character)
            {
                // Trace for {"a":1,"b":{"c":2}}: the first '{' breaks the line and indents to 4
                // spaces, "b": then opens a second level at 8 spaces, and each '}' steps back to 4
                // and then 0.
                case '{':
                    stringBuilder.Append(character);
                    stringBuilder.AppendLine();
                    indentation++;
                    stringBuilder.Append(new string(' ', indentation * 4));
                    break;
                case '}':
                    stringBuilder.AppendLine();
                    // Clamping at zero keeps extra closing braces from producing a negative count,
                    // which new string(' ', n) would reject.
                    indentation = Math.Max(0, indentation - 1);
                    stringBuilder.Append(new string(' ', indentation * 4));
                    stringBuilder.Append(character);
                    break;
                case ',':
                    stringBuilder.Append(character);
                    stringBuilder.AppendLine();
                    // A comma keeps the current indentation, so sibling members line up.
                    stringBuilder.Append(new string(' ', indentation * 4));
                    break;
                default:
                    stringBuilder.Append(character);
                    break;
            }
        }

        return stringBuilder.ToString();
    }
}
