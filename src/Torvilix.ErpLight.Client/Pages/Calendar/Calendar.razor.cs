/*
 * Builds the calendar page at /calendars for users in the editor role: a page title, then a card
 * with a heading and two tabs whose panels host the ShiftPlans and Absences components. The whole
 * tree is built in one BuildRenderTree pass, with a nested RenderFragment lambda for each
 * component that takes child content.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Torvilix.ErpLight.Client.Pages.Calendar
{
    [Route("/calendars")]
    [Authorize(Roles = "editor")]
    public class Calendar : ComponentBase
    {
        /// <summary>
        /// Each Open call must be matched by a Close on the same builder before its fragment ends.
        /// The integer sequence numbers are fixed literals so that Blazor's diffing can match
        /// frames between renders, and they stay unique and increasing within this method.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // PageTitle sets the browser tab title from its child content rather than rendering
            // visible markup.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(2, "Kalender");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n\n");

            builder.OpenComponent<MudCard>(4);
            builder.AddComponentParameter(5, "Class", "main-card");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudText>(7);
                card.AddComponentParameter(8, "Typo", Typo.h5);
                card.AddComponentParameter(9, "Class", "mb-4");
                card.AddAttribute(10, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(11, "Kalender");
                }));
                card.CloseComponent();
                card.AddMarkupContent(12, "\n    ");

                card.OpenComponent<MudTabs>(13);
                card.AddComponentParameter(14, "Position", Position.Top);
                card.AddComponentParameter(15, "TabHeaderClass", "rounded-t");
                // Rounded is off on the tabs themselves, while the header gets rounded-t and each
                // panel div gets rounded-b, so the corner rounding comes from these classes.
                card.AddComponentParameter(16, "Rounded", false);
                card.AddAttribute(17, "ChildContent", (RenderFragment)(tabs =>
                {
                    tabs.OpenComponent<MudTabPanel>(18);
                    tabs.AddComponentParameter(19, "Text", "Schichtpläne");
                    tabs.AddAttribute(20, "ChildContent", (RenderFragment)(panel =>
                    {
                        panel.OpenElement(21, "div");
                        panel.AddAttribute(22, "class", "tab-panel rounded-b");
                        panel.OpenComponent<ShiftPlans>(23);
                        panel.CloseComponent();
                        panel.CloseElement();
                    }));
                    tabs.CloseComponent();
                    tabs.AddMarkupContent(24, "\n        ");

                    tabs.OpenComponent<MudTabPanel>(25);
                    tabs.AddComponentParameter(26, "Text", "Abwesenheiten");
                    tabs.AddAttribute(27, "ChildContent", (RenderFragment)(panel =>
                    {
                        panel.OpenElement(28, "div");
                        panel.AddAttribute(29, "class", "tab-panel rounded-b");
                        panel.OpenComponent<Absences>(30);
                        panel.CloseComponent();
                        panel.CloseElement();
                    }));
                    tabs.CloseComponent();
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
