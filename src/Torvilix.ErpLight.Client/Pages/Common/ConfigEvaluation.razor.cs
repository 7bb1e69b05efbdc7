/*
 * Backs an editor-only page that loads the configuration check results once, when it is
 * initialized, and keeps them in a list for the markup to show. The shared busy provider is set
 * while the request runs.
 */
using Torvilix.Connectivity.Common;
using Torvilix.ErpLight.Client.Components.Base;
using Torvilix.ErpLight.Dto;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Torvilix.ErpLight.Client.Pages.Common
{ /// <summary>
  /// Page that lists the results of the configuration check
  /// </summary>
  /// <seealso cref="ErpLightComponent" />
  [Authorize(Roles = "editor")]
    public partial class ConfigEvaluation : ErpLightComponent
    {
    private const string Title = "Konfiguration Prüfen";
    /// <summary>
    /// Starts as an empty list so the markup can render before the request returns.
    /// </summary>
    private List<ConfigEvaluationResultDto> ConfigTestResults { get; set; } = new List<ConfigEvaluationResultDto>();

    /// <inheritdoc />
    protected override async Task OnInitializedAsync()
    {
        // Busy is cleared only after the awaited results are assigned, so the indicator spans the
        // whole fetch.
        BusyProvider.IsBusy();
        ConfigTestResults = await ApiService.GetConfigTestResults().ToList();
        BusyProvider.IsNotBusy();
        await base.OnInitializedAsync();
    }
} // Class

} // Namespace
