/*
 * MudBlazor theme that overrides just the primary, secondary and app bar colours in the light and
 * dark palettes; all other palette entries keep the library defaults.
 */
using MudBlazor;

namespace Torvilix.Common.Blazor;

public class SsgrTheme : MudTheme
{
    public SsgrTheme()
    {
        PaletteLight = new PaletteLight
        {
            Primary = "#00629b",
            Secondary = "#f39200",
            AppbarBackground = "#00629b",
        };
        PaletteDark = new PaletteDark
        {
            Primary = "#4da3d9",
            Secondary = "#f39200",
            AppbarBackground = "#1f2a36",
        };
    }
}
