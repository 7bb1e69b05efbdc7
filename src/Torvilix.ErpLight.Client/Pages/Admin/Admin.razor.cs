/*
 * Admin page logic that loads the tenant's configuration flags, lets an admin change them one at a
 * time with an immediate save, and handles whole configuration JSON files. Each setter replaces
 * the immutable record with a copy and saves it, and a failed save reloads the server's state.
 * Configuration files are read fully into memory so their "Metadata" section can be pulled out and
 * kept in _files. Export streams the server copy to the browser, and activation sends a chosen
 * file to the server, with most operations bracketed by BusyProvider busy and not-busy calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Torvilix.ErpLight.Client.Components.Base;
using MudBlazor;
using Microsoft.JSInterop;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Torvilix.ErpLight.Dto;

namespace Torvilix.ErpLight.Client.Pages.Admin;

[Route("/admin")]
[Authorize(Roles = "admin")]
public partial class Admin : ErpLightComponent
{
	[Inject]
	public required IJSRuntime Js { get; set; }

	/// <summary>
	/// Pairs each file with its parsed metadata; the entry for the configuration already on the
	/// server uses an EmptyBrowserFile, as there is no browser file for it.
	/// </summary>
	private readonly IList<(IBrowserFile file, ConfigurationMetadataDto metadata)> _files = new List<(IBrowserFile file, ConfigurationMetadataDto metadata)>();
	/// <summary>
	/// Byte limit of 25,000,000 used both when reading a file and when uploading it.
	/// </summary>
	private const long MaxFileSize = 25_000_000;

	private bool _resetProcessing;

	private TenantConfigurationDto _tenantConfiguration = TenantConfigurationDto.Empty;

	private string ImportType => _tenantConfiguration.ImportType;
	private bool ErpExportEnabled => _tenantConfiguration.ErpExportEnabled;
	private bool CamExportEnabled => _tenantConfiguration.CamExportEnabled;
	private bool SalesOrderCreationEnabled => _tenantConfiguration.SalesOrderCreationEnabled;

	protected override async Task OnInitializedAsync()
	{
		var cfg = await ApiService.GetTenantConfiguration();
		if (cfg == null)
		{
			Snackbar.Add("Fehler beim Laden der Konfiguration.", Severity.Error);
		}
		_tenantConfiguration = cfg ?? TenantConfigurationDto.Empty;

		// The server's current configuration is fetched only while the list is empty, so running
		// initialization again adds no second entry for it.
		if (_files.Count == 0)
		{
			await InitializeCurrentConfig();
		}

		await base.OnInitializedAsync();
	}

	private async Task InitializeCurrentConfig()
	{
		_resetProcessing = true;
		BusyProvider.IsBusy();

		try
		{
			await using var resultConfig = await ApiService.GetAdminConfigurationStream();
			using MemoryStream stream = new();
			await resultConfig.CopyToAsync(stream);
			stream.Position = 0;
			using var reader = new StreamReader(stream);
			var fileContent = await reader.ReadToEndAsync();

			// Only the Metadata property is kept; if the JSON lacks it, nothing is added and no
			// error is shown.
			var metadata = JObject.Parse(fileContent)["Metadata"]?.ToObject<ConfigurationMetadataDto>();

			if (metadata != null)
			{
				_files.Add((new EmptyBrowserFile(), metadata));
			}
		}
		catch (Exception ex)
		{
			Snackbar.Add(ex.Message, Severity.Error);
		}
		finally
		{
			_resetProcessing = false;
			BusyProvider.IsNotBusy();
		}
	}

	private async Task SetImportType(string value)
	{
		// The record is replaced by a with-copy rather than edited in place, then saved straight
		// away.
		_tenantConfiguration = _tenantConfiguration with { ImportType = value };
		await SaveTenantConfiguration();
	}

	private async Task SetErpExportEnabled(bool value)
	{
		_tenantConfiguration = _tenantConfiguration with { ErpExportEnabled = value };
		await SaveTenantConfiguration();
	}

	private async Task SetCamExportEnabled(bool value)
	{
		_tenantConfiguration = _tenantConfiguration with { CamExportEnabled = value };
		await SaveTenantConfiguration();
	}

	private async Task SetSalesOrderCreationEnabled(bool value)
	{
		_tenantConfiguration = _tenantConfiguration with { SalesOrderCreationEnabled = value };
		await SaveTenantConfiguration();
	}

	private async Task SaveTenantConfiguration()
	{
		BusyProvider.IsBusy();
		var ok = await ApiService.TrySaveTenantConfiguration(_tenantConfiguration);
		Snackbar.Add(ok ? "Konfiguration gespeichert." : "Konfiguration konnte nicht gespeichert werden.", ok ? Severity.Success : Severity.Error);
		// On failure the local edit is dropped by reloading the server's values; if that reload
		// returns null, all flags fall back to Empty.
		if (!ok)
		{
			var cfg = await ApiService.GetTenantConfiguration();
			_tenantConfiguration = cfg ?? TenantConfigurationDto.Empty;
		}
		BusyProvider.IsNotBusy();
	}

	private async Task ExportCurrentConfiguration()
	{
		_resetProcessing = true;
		BusyProvider.IsBusy();

		try
		{
			// The stream is not read here: the browser function downloadFileFromStream gets the
			// file name and a DotNetStreamReference to pull the bytes from.
			var resultConfig = await ApiService.GetAdminConfigurationStream();

			// The name carries the local date as day_month_year.
			var fileName = $"configuration_{DateTimeOffset.Now:dd_MM_yyyy}.json";

			using var streamRef = new DotNetStreamReference(resultConfig);

			await Js.InvokeVoidAsync("downloadFileFromStream", fileName, streamRef);
			Snackbar.Add("Configuration downloaded", Severity.Success);
		}
		catch (Exception ex)
		{
			Snackbar.Add(ex.Message, Severity.Error);
		}
		finally
		{
			_resetProcessing = false;
			BusyProvider.IsNotBusy();
		}
	}

	private async Task ActivateConfiguration(IBrowserFile file)
	{
		BusyProvider.IsBusy();

		try
		{
			// The size is checked before the upload, so a file of exactly 25,000,000 bytes is
			// already refused.
			if (file.Size >= MaxFileSize)
			{
				Snackbar.Add("Datei ist zu gross.", Severity.Error);
				return;
			}

			var result = await ApiService.TrySetAdminConfiguration(file, MaxFileSize);

			if (!result)
			{
				Snackbar.Add("Configuration upload failed.", Severity.Error);
			}
			else
			{
				Snackbar.Add("Configuration uploaded", Severity.Success);
			}
		}
		catch (Exception ex)
		{
			Snackbar.Add(ex.Message, Severity.Error);
		}
		finally
		{
			BusyProvider.IsNotBusy();
		}
	}

	private async Task UploadFile(IBrowserFile? file)
	{
		BusyProvider.IsBusy();

		// A null file calls IsNotBusy itself because it returns before the try/finally.
		if (file is null)
		{
			Snackbar.Add("Ungültige Datei", Severity.Error);
			BusyProvider.IsNotBusy();
			return;
		}

		try
		{
			using MemoryStream stream = new();
			// OpenReadStream throws when the file exceeds MaxFileSize, and the catch shows that
			// message.
			await using var fileStream = file.OpenReadStream(MaxFileSize);
			await fileStream.CopyToAsync(stream);
			stream.Position = 0;
			using var reader = new StreamReader(stream);
			var fileContent = await reader.ReadToEndAsync();

			var metadata = JObject.Parse(fileContent)["Metadata"]?.ToObject<ConfigurationMetadataDto>();

			if (metadata == null)
			{
				Snackbar.Add("Parsing von Metadaten fehlgeschlagen", Severity.Error);
			}
			else
			{
				// The browser file is stored with its metadata so it can be used again later.
				_files.Add((file, metadata));
			}
		}
		catch (Exception ex)
		{
			Snackbar.Add(ex.Message, Severity.Error);
		}
		finally
		{
			BusyProvider.IsNotBusy();
		}
	}
}
