/*
 * Renders a wizard step that warns about previously imported assemblies overlapping the current
 * import, based on an ExistingAssembliesInfoDto parameter. If the parameter is null, only a red
 * error text is shown. Otherwise a MudStack is built whose content shows a heading when at least
 * one of the five overlap lists has entries. Then, for each non-empty list, it shows a titled
 * warning icon and a read-only, sortable MudDataGrid. All grids share one set of seven string
 * columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Torvilix.ErpLight.Client.Components.Base;
using Torvilix.ErpLight.Dto;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Torvilix.ErpLight.Client.Components.Steppers;

public sealed class CheckStep : ErpLightComponent
{
    private const string WarningIcon = Icons.Material.Filled.Warning;

    [Parameter, EditorRequired]
    public ExistingAssembliesInfoDto? ExistingAssemblies { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Copying the parameter into a local lets the null check below carry into the ChildContent
        // lambda, which captures this non-null value instead of re-reading the property.
        var existingAssemblies = ExistingAssemblies;
        if (existingAssemblies is null)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Color", Color.Error);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(content =>
                content.AddContent(0, "Fehler beim Laden der gleichwertigen Baugruppen")));
            builder.CloseComponent();
            return;
        }

        // Sequence numbers 3 and 4 continue after the error branch's 0 to 2, so the two branches
        // never reuse a sequence for different components.
        builder.OpenComponent<MudStack>(3);
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(content => BuildOverlaps(content, existingAssemblies)));
        builder.CloseComponent();
    }

    private static void BuildOverlaps(RenderTreeBuilder builder, ExistingAssembliesInfoDto existingAssemblies)
    {
        // The shared heading is rendered only if at least one list has entries; with all five
        // empty, the stack renders nothing at all.
        if (existingAssemblies.SameSalesOrder.Any()
            || existingAssemblies.SameCustomer.Any()
            || existingAssemblies.SamePart.Any()
            || existingAssemblies.SamePartAndRevision.Any()
            || existingAssemblies.SameProject.Any())
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", Typo.h6);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(content =>
                content.AddContent(0, "Bereits importierte Baugruppen enthalten folgende Überschneidungen:")));
            builder.CloseComponent();
        }

        // Each section gets a distinct outer sequence (3 to 7), and the customer overlap alone
        // uses an info-colored icon, while the others use the error color.
        AddSection(builder, 3, existingAssemblies.SameCustomer, Color.Info, "Identischer Kunde");
        AddSection(builder, 4, existingAssemblies.SameSalesOrder, Color.Error, "Identischer Verkaufsauftrag");
        AddSection(builder, 5, existingAssemblies.SamePart, Color.Error, "Identischer Artikel");
        AddSection(builder, 6, existingAssemblies.SamePartAndRevision, Color.Error, "Identischer Artikel und Revision");
        AddSection(builder, 7, existingAssemblies.SameProject, Color.Error, "Identisches Projekt");
    }

    private static void AddSection(RenderTreeBuilder builder, int sequence, IEnumerable<AssemblyDto> assemblies, Color iconColor, string title)
    {
        // Empty lists produce no region, so the section title and grid appear only for actual
        // overlaps.
        if (!assemblies.Any())
        {
            return;
        }

        // The region gives the section its own sequence-number scope, so the fixed numbers 0 to 11
        // inside can be reused by every AddSection call without clashing.
        builder.OpenRegion(sequence);

        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h6);
        builder.AddComponentParameter(2, "Class", "d-flex align-center ");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudIcon>(0);
            content.AddComponentParameter(1, "Icon", WarningIcon);
            content.AddComponentParameter(2, "Color", iconColor);
            content.CloseComponent();
            content.AddContent(3, " " + title);
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudDataGrid<AssemblyDto>>(4);
        builder.AddComponentParameter(5, "MultiSelection", false);
        // The sequence is materialized into a list once here, so the grid receives a concrete
        // collection rather than the lazy enumerable.
        builder.AddComponentParameter(6, "Items", assemblies.ToList());
        builder.AddComponentParameter(7, "SortMode", SortMode.Multiple);
        builder.AddComponentParameter(8, "Filterable", false);
        builder.AddComponentParameter(9, "Hideable", false);
        builder.AddComponentParameter(10, "Hover", true);
        // The static BuildColumns method is converted directly to a RenderFragment, giving every
        // grid the same column set.
        builder.AddComponentParameter(11, "Columns", (RenderFragment)BuildColumns);
        builder.CloseComponent();

        builder.CloseRegion();
    }

    private static void BuildColumns(RenderTreeBuilder builder)
    {
        AddColumn(builder, 0, assembly => assembly.ProjectName, "Projekt");
        AddColumn(builder, 1, assembly => assembly.ExtSalesOrderId, "Verkaufsauftrag");
        AddColumn(builder, 2, assembly => assembly.ExtPartId, "Artikelnummer");
        // Times are converted to local time and formatted as text, and this column alone starts
        // sorted descending.
        AddColumn(builder, 3, assembly => assembly.ImportTime.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss"), "Importzeit", SortDirection.Descending);
        AddColumn(builder, 4, assembly => assembly.Deadline.ToLocalTime().ToString("dd.MM.yyyy"), "Enddatum");
        AddColumn(builder, 5, assembly => assembly.DrawingNumber, "Zeichnungsnummer");
        AddColumn(builder, 6, assembly => assembly.RevisionNumber, "Revision");
    }

    private static void AddColumn(RenderTreeBuilder builder, int sequence, Expression<Func<AssemblyDto, string>> property, string title, SortDirection? initialDirection = null)
    {
        // As with sections, the region scopes sequences 0 to 5, so all seven columns can share
        // them.
        builder.OpenRegion(sequence);
        builder.OpenComponent<PropertyColumn<AssemblyDto, string>>(0);
        builder.AddComponentParameter(1, "Property", property);
        builder.AddComponentParameter(2, "Title", title);
        builder.AddComponentParameter(3, "Sortable", true);
        builder.AddComponentParameter(4, "Filterable", false);
        // InitialDirection is added only when a direction is supplied, leaving every other column
        // without an initial sort.
        if (initialDirection.HasValue)
        {
            builder.AddComponentParameter(5, "InitialDirection", initialDirection.Value);
        }
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
