/*
 * Wraps one injected HttpClient as a typed client for a backend REST API, with each internal
 * method mapping one operation onto a relative path. Reads go through the generic Get/GetById
 * helpers, which return default on a non-success status. Most list getters turn that default into
 * an empty array, so their callers never get a null collection. Writes serialize the item to JSON
 * through CreateStringContent and report only whether the status was a success. Ids for update and
 * delete are appended as {path}/{id}. A few operations (exports, import, sales-order sync, admin
 * configuration) build their own requests because they need a specific status code, a raw body or
 * a file upload.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Torvilix.ErpLight.Client.EditModels;
using Torvilix.ErpLight.Dto;
using Microsoft.AspNetCore.Components.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Torvilix.ErpLight.Client.Services.Api;

public sealed class ApiService
{
    /// <summary>
    /// Shared by every request and response in this class that passes it explicitly.
    /// TypeNameHandling.None writes and honours no type metadata. DateParseHandling.DateTimeOffset
    /// makes date-like strings in untyped targets, such as the JObject from GetRawImportById, parse
    /// as DateTimeOffset and keep their offset.
    /// </summary>
    private static readonly JsonSerializerSettings _serializerSettings = new()
    {
        TypeNameHandling = TypeNameHandling.None,
        DateFormatHandling = DateFormatHandling.IsoDateFormat,
        DateParseHandling = DateParseHandling.DateTimeOffset,
    };

    /// <summary>
    /// Relative paths such as "assemblies" resolve against this client's BaseAddress. The service
    /// stores the injected client but never disposes it.
    /// </summary>
    private HttpClient _apiClient;

    public ApiService(HttpClient apiClient)
    {
        _apiClient = apiClient;
    }

    internal async Task<IEnumerable<AssemblyDto>> GetImportedAssemblies()
    {
        // A failed request and an empty server list look the same to callers, since both come back
        // as an empty array.
        var result = await Get<IEnumerable<AssemblyDto>>("assemblies");

        return result ?? Array.Empty<AssemblyDto>();
    }

    internal async Task<IEnumerable<AssemblyDto>> GetAssembliesIncludingUninitialized()
    {
        var assemblies = await Get<IEnumerable<AssemblyDto>>("assemblies/getAllIncludingUninitialized");

        return assemblies ?? Array.Empty<AssemblyDto>();
    }

    internal async Task<IEnumerable<JobCalculationImportInfoDto>> GetPendingImports()
    {
        var result = await Get<IEnumerable<JobCalculationImportInfoDto>>("assemblies/pending");

        return result ?? Array.Empty<JobCalculationImportInfoDto>();
    }

    internal async Task<JObject> GetRawImportById(long id)
    {
        // The response is kept as an untyped JObject. A failed request yields a new empty JObject
        // rather than null, so callers can index it without a null check.
        var result = await GetById<JObject>("assemblies/raw", id);

        return result ?? new JObject();
    }

    internal async Task<IEnumerable<JobCalculationImportInfoDto>> GetArchivedImports()
    {
        var result = await Get<IEnumerable<JobCalculationImportInfoDto>>("assemblies/archived");

        return result ?? Array.Empty<JobCalculationImportInfoDto>();
    }

    internal Task<AssemblyDto> GetAssemblyById(long id)
    {
        // Unlike the list getters there is no fallback here, so a non-success status reaches the
        // caller as default (null for a reference type) and must be checked.
        return GetById<AssemblyDto>("assemblies", id);
    }

    internal Task<JobCalculationImportInfoDto> GetPendingImportById(long id)
    {
        return GetById<JobCalculationImportInfoDto>("assemblies/pending", id);
    }

    internal Task<bool> TryUpdateAssembly(AssemblyUpdateDto updateDto)
    {
        // The id in the path comes from the nested Assembly, while the whole update DTO is sent as
        // the PUT body, e.g. PUT assemblies/42.
        return TryUpdate("assemblies", updateDto.Assembly.Id, updateDto);
    }

    internal Task<bool> TryDeleteAssembly(long id)
    {
        return TryDelete("assemblies", id);
    }

    internal async Task<IEnumerable<ShiftPlanDto>> GetShiftPlans()
    {
        var result = await Get<IEnumerable<ShiftPlanDto>>("shiftplans");

        return result ?? Array.Empty<ShiftPlanDto>();
    }

    internal async Task<IEnumerable<ResourceAbsenceDto>> GetResourceAbsences()
    {
        var result = await Get<IEnumerable<ResourceAbsenceDto>>("resourceabsences");

        return result ?? Array.Empty<ResourceAbsenceDto>();
    }

    internal async Task<IEnumerable<PublicHolidayDto>> GetPublicHolidays()
    {
        var result = await Get<IEnumerable<PublicHolidayDto>>("publicholidays");

        return result ?? Array.Empty<PublicHolidayDto>();
    }

    internal Task<bool> TryAddShiftPlan(ShiftPlanDto shiftPlan)
    {
        return TryAdd("shiftplans", shiftPlan);
    }

    internal Task<bool> TryAddResourceAbsence(ResourceAbsenceDto absence)
    {
        return TryAdd("resourceabsences", absence);
    }

    internal Task<bool> TryAddPublicHoliday(PublicHolidayDto publicHoliday)
    {
        return TryAdd("publicholidays", publicHoliday);
    }

    internal Task<bool> TryUpdateShiftPlan(ShiftPlanDto shiftPlan)
    {
        return TryUpdate("shiftplans", shiftPlan.Id, shiftPlan);
    }

    internal Task<bool> TryUpdateResourceAbsence(ResourceAbsenceDto absence)
    {
        return TryUpdate("resourceabsences", absence.Id, absence);
    }

    internal Task<bool> TryUpdatePublicHoliday(PublicHolidayDto publicHoliday)
    {
        return TryUpdate("publicholidays", publicHoliday.Id, publicHoliday);
    }

    internal Task<bool> TryDeleteShiftPlan(ShiftPlanDto shiftPlan)
    {
        return TryDelete("shiftplans", shiftPlan.Id);
    }

    internal Task<bool> TryDeleteResourceAbsence(ResourceAbsenceDto absence)
    {
        return TryDelete("resourceabsences", absence.Id);
    }

    internal Task<bool> TryDeletePublicHoliday(PublicHolidayDto publicHoliday)
    {
        return TryDelete("publicholidays", publicHoliday.Id);
    }

    internal async Task<IEnumerable<ConfigEvaluationResultDto>> GetConfigTestResults()
    {
        var result = await Get<IEnumerable<ConfigEvaluationResultDto>>("configevaluation/full");

        return result ?? Array.Empty<ConfigEvaluationResultDto>();
    }

    internal async Task<TenantConfigurationDto> GetTenantConfiguration()
    {
        // No fallback: a failed request returns default, so callers must handle a missing
        // configuration.
        return await Get<TenantConfigurationDto>("tenantconfiguration");
    }

    internal async Task<IEnumerable<NugetPackageInfo>> GetLicenses()
    {
        var result = await Get<IEnumerable<NugetPackageInfo>>("tenantconfiguration/licenses");

        return result ?? Array.Empty<NugetPackageInfo>();
    }

    internal async Task<string> GetVersion()
    {
        // Uses the untyped Get, so the body text is returned as-is without JSON parsing. A failed
        // request becomes an empty string instead of null.
        return await Get("tenantconfiguration/version") ?? string.Empty;
    }

    internal Task<bool> TrySaveTenantConfiguration(TenantConfigurationDto configuration)
    {
        // Uses the id-less TryUpdate overload, so the PUT goes straight to "tenantconfiguration"
        // with no /{id} suffix.
        return TryUpdate("tenantconfiguration", item: configuration);
    }

    internal Task<Stream> GetAdminConfigurationStream()
    {
        // GetStreamAsync throws on a non-success status instead of returning a flag. The caller
        // owns the returned stream and must dispose it.
        return _apiClient.GetStreamAsync("admin/configuration");
    }

    internal async Task<bool> TrySetAdminConfiguration(IBrowserFile file, long maxSize)
    {
        // The whole browser file is buffered into memory before posting. OpenReadStream throws
        // once the file turns out to be larger than maxSize, so oversized uploads end in an
        // exception rather than a false result.
        using var stream = new MemoryStream();

        await using var fileStream = file.OpenReadStream(maxSize);
        await fileStream.CopyToAsync(stream);
        // Rewinding is needed because CopyToAsync leaves the position at the end. StreamContent
        // reads from the current position, so without this reset it would post an empty body.
        stream.Position = 0;

        // The upload is labelled as JSON without any client-side check of its content, so the
        // server decides whether it is valid.
        using var content = new StreamContent(stream)
        {
            Headers = { ContentType = new MediaTypeHeaderValue("application/json") }
        };

        using var response = await _apiClient.PostAsync("admin/configuration", content);

        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Network errors propagate as exceptions, while HTTP error statuses return default. A success
    /// body that is not valid JSON for T throws from DeserializeObject.
    /// </summary>
    private async Task<T> Get<T>(string path)
    {
        var response = await _apiClient.GetAsync(path);

        if (!response.IsSuccessStatusCode)
        {
            return default;
        }

        var responseString = await response.Content.ReadAsStringAsync();
        return JsonConvert.DeserializeObject<T>(responseString, _serializerSettings);
    }

    /// <summary>
    /// Plain-text counterpart of Get&lt;T&gt; for endpoints whose body is not JSON. It returns null
    /// on a non-success status.
    /// </summary>
    private async Task<string> Get(string path)
    {
        var response = await _apiClient.GetAsync(path);

        if (!response.IsSuccessStatusCode)
        {
            return null;
        }

        return await response.Content.ReadAsStringAsync();
    }

    private Task<T> GetById<T>(string path, long id)
    {
        // Builds a child path, e.g. ("assemblies/raw", 42) becomes "assemblies/raw/42". It is also
        // used for per-assembly collections such as images, orders and tasks, where the id is an
        // assembly id.
        return Get<T>($"{path}/{id}");
    }

    private async Task<bool> TryAdd(string path, object item)
    {
        // POSTs the item as JSON, and any 2xx status counts as success.
        var content = CreateStringContent(item);

        var response = await _apiClient.PostAsync(path, content);

        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Expects the success body to be the new id as bare number text, e.g. "17" gives 17. A
    /// non-success status returns null, and a body that is not a plain integer makes long.Parse
    /// throw a FormatException.
    /// </summary>
    private async Task<long?> AddGetId(string path, object item)
    {
        var content = CreateStringContent(item);

        var response = await _apiClient.PostAsync(path, content);

        if (!response.IsSuccessStatusCode)
        {
            return default;
        }

        var responseString = await response.Content.ReadAsStringAsync();

        return long.Parse(responseString);
    }

    /// <summary>
    /// Overload for single resources that have no id in their path, such as the tenant
    /// configuration.
    /// </summary>
    private async Task<bool> TryUpdate(string path, object item)
    {
        var content = CreateStringContent(item);

        var response = await _apiClient.PutAsync(path, content);

        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// PUTs the full item to {path}/{id}. The id is passed separately, so it must match the item's
    /// own Id for the server to update the intended record.
    /// </summary>
    private async Task<bool> TryUpdate(string path, long id, object item)
    {
        var content = CreateStringContent(item);

        var response = await _apiClient.PutAsync($"{path}/{id}", content);

        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Sends no body, and any 2xx status counts as success.
    /// </summary>
    private async Task<bool> TryDelete(string path, long id)
    {
        var response = await _apiClient.DeleteAsync($"{path}/{id}");
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Every write goes through here, so every JSON body uses _serializerSettings and UTF-8
    /// encoding.
    /// </summary>
    private static StringContent CreateStringContent(object item)
    {
        var json = JsonConvert.SerializeObject(item, _serializerSettings);

        return new StringContent(json, Encoding.UTF8, new MediaTypeHeaderValue("application/json"));
    }

    internal async Task<IEnumerable<CustomerDto>> GetCustomers()
    {
        var result = await Get<IEnumerable<CustomerDto>>("customers");

        return result ?? Array.Empty<CustomerDto>();
    }

    internal async Task<bool> SyncSalesOrders()
    {
        // Serializing string.Empty produces the JSON text "" (two quote characters), so the POST
        // carries a valid JSON string body rather than nothing.
        var content = CreateStringContent(string.Empty);

        var response = await _apiClient.PostAsync("erpcommunication/syncsalesorders", content);

        // Only an exact 200 counts as success here. A 202 or 204 returns false, unlike the
        // IsSuccessStatusCode checks used elsewhere.
        return response.StatusCode == HttpStatusCode.OK;
    }

    internal async Task<SyncUpdateDto> GetSalesOrderSyncState()
    {
        // Same flow as Get<T>: a non-success status gives null, otherwise the body is deserialized
        // with the shared settings.
        var response = await _apiClient.GetAsync("erpcommunication/syncstate");

        if (!response.IsSuccessStatusCode)
        {
            return null;
        }

        var responseString = await response.Content.ReadAsStringAsync();
        return JsonConvert.DeserializeObject<SyncUpdateDto>(responseString, _serializerSettings);
    }

    internal async Task<IEnumerable<ExportStateDto>> GetExportStates()
    {
        var result = await Get<IEnumerable<ExportStateDto>>("exportstates");

        return result ?? Array.Empty<ExportStateDto>();
    }

    internal async Task<string> GetExportData(ExportStateDto export)
    {
        // The export state is POSTed as a query body so that its data comes back as raw text.
        var content = CreateStringContent(export);

        var response = await _apiClient.PostAsync("exportstates/data", content);

        if (!response.IsSuccessStatusCode)
        {
            // Failure here yields null, not the empty string that GetVersion uses, so callers need
            // a null check.
            return null;
        }

        return await response.Content.ReadAsStringAsync();
    }

    internal async Task<ExportResult> TryTriggeringErpExport(AssemblyDto assembly)
    {
        var content = CreateStringContent(assembly);

        var response = await _apiClient.PostAsync("assemblies/triggerErpExport", content);

        // 200 maps to Succeeded and 304 NotModified maps to None. Every other status, including
        // other 2xx codes such as 201 or 204, maps to Failed.
        return response.StatusCode switch
        {
            HttpStatusCode.OK => ExportResult.Succeeded,
            HttpStatusCode.NotModified => ExportResult.None,
            _ => ExportResult.Failed,
        };
    }

    internal async Task<ExportResult> TryTriggeringCamExport(AssemblyDto assembly)
    {
        var content = CreateStringContent(assembly);

        var response = await _apiClient.PostAsync("assemblies/triggerCamExport", content);

        // Same status mapping as the ERP export; only the endpoint differs.
        return response.StatusCode switch
        {
            HttpStatusCode.OK => ExportResult.Succeeded,
            HttpStatusCode.NotModified => ExportResult.None,
            _ => ExportResult.Failed,
        };
    }

    internal async Task<IEnumerable<GroupingCriteriaTemplateDto>> GetGroupingCriteriaTemplates()
    {
        var result = await Get<IEnumerable<GroupingCriteriaTemplateDto>>("groupingcriteriatemplates");

        return result ?? Array.Empty<GroupingCriteriaTemplateDto>();
    }

    internal Task<bool> TryAddGroupingCriteriaTemplate(GroupingCriteriaTemplateDto template)
    {
        return TryAdd("groupingcriteriatemplates", template);
    }

    internal Task<bool> TryUpdateGroupingCriteriaTemplate(GroupingCriteriaTemplateDto template)
    {
        return TryUpdate("groupingcriteriatemplates", template.Id, template);
    }

    internal Task<bool> TryDeleteGroupingCriteriaTemplate(GroupingCriteriaTemplateDto template)
    {
        return TryDelete("groupingcriteriatemplates", template.Id);
    }

    internal async Task<IEnumerable<HumanSkillDto>> GetHumanSkills()
    {
        var result = await Get<IEnumerable<HumanSkillDto>>("humanskills");

        return result ?? Array.Empty<HumanSkillDto>();
    }

    internal Task<bool> TryAddHumanSkill(HumanSkillDto humanSkill)
    {
        return TryAdd("humanskills", humanSkill);
    }

    internal Task<bool> TryUpdateHumanSkill(HumanSkillDto humanSkill)
    {
        return TryUpdate("humanskills", humanSkill.Id, humanSkill);
    }

    internal Task<bool> TryDeleteHumanSkill(HumanSkillDto humanSkill)
    {
        return TryDelete("humanskills", humanSkill.Id);
    }

    internal async Task<IEnumerable<OrderImageDto>> GetImagesByAssemblyId(long assemblyId)
    {
        // The id selects the images of one assembly via images/{assemblyId}, not a single image.
        var result = await GetById<IEnumerable<OrderImageDto>>("images", assemblyId);

        return result ?? Array.Empty<OrderImageDto>();
    }

    internal async Task<ExistingAssembliesInfoDto> GetExistingAssemblyInfo(ExistingAssembliesRequest request)
    {
        // A POST is used as a query carrying the request as its JSON body. A non-success status
        // returns null.
        var content = CreateStringContent(request);

        var response = await _apiClient.PostAsync("import/existing", content);

        if (!response.IsSuccessStatusCode)
        {
            return null;
        }

        var responseString = await response.Content.ReadAsStringAsync();
        return JsonConvert.DeserializeObject<ExistingAssembliesInfoDto>(responseString, _serializerSettings);
    }

    internal async Task<(long? assemblyId, List<ApiErrorMessage> messages)> ExecuteImport(long importId, SalesOrderDto salesOrder, OrderStatus orderStatus, DateTimeOffset deadline, bool overwrite)
    {
        // The order status is sent as its enum member name via ToString, not as its numeric value.
        var content = CreateStringContent(new ExecuteImportDto(importId, salesOrder, orderStatus.ToString(), deadline, overwrite));

        var response = await _apiClient.PostAsync("import", content);
        if (!response.IsSuccessStatusCode)
        {
            try
            {
                // On failure the body is parsed as an ApiError. A null parse result gives an empty
                // message list. Any exception while reading or parsing, such as a non-JSON error
                // page, is logged to standard error and replaced by one fixed error message.
                var errorString = await response.Content.ReadAsStringAsync();
                var apiErrors = JsonConvert.DeserializeObject<ApiError>(errorString);
                return (null, apiErrors?.ErrorMessages.ToList() ?? []);
            }
            catch (Exception e)
            {
                await Console.Error.WriteLineAsync(e.ToString());
                return (null, [new("Import fehlgeschlagen", "Error")]);
            }
        }

        var responseString = await response.Content.ReadAsStringAsync();

        // A success body of JSON null deserializes to a null id, so callers can get no id and no
        // messages at once.
        var createdAssemblyId = JsonConvert.DeserializeObject<long?>(responseString, _serializerSettings);

        return (createdAssemblyId, []);
    }

    internal Task<bool> ArchiveImport(JobCalculationImportInfoDto dto)
    {
        // Archiving is a POST of the import info to the archived collection. Deleting and
        // reimporting an archive address the same collection by the dto's Id.
        return TryAdd("assemblies/archived", dto);
    }

    internal Task<bool> DeleteArchive(JobCalculationImportInfoDto dto)
    {
        return TryDelete("assemblies/archived", dto.Id);
    }

    internal Task<bool> ReimportArchive(JobCalculationImportInfoDto dto)
    {
        // Reimport is expressed as a PUT of the dto to assemblies/archived/{id}.
        return TryUpdate("assemblies/archived", dto.Id, dto);
    }

    internal async Task<IEnumerable<MachineSkillDto>> GetMachineSkills()
    {
        var result = await Get<IEnumerable<MachineSkillDto>>("machineskills");

        return result ?? Array.Empty<MachineSkillDto>();
    }

    internal Task<bool> TryAddMachineSkill(MachineSkillDto machineSkill)
    {
        return TryAdd("machineskills", machineSkill);
    }

    internal Task<bool> TryUpdateMachineSkill(MachineSkillDto machineSkill)
    {
        return TryUpdate("machineskills", machineSkill.Id, machineSkill);
    }

    internal Task<bool> TryDeleteMachineSkill(MachineSkillDto machineSkill)
    {
        return TryDelete("machineskills", machineSkill.Id);
    }

    internal async Task<IEnumerable<OrderDto>> GetOrdersByAssemblyId(long assemblyId)
    {
        var result = await GetById<IEnumerable<OrderDto>>("orders", assemblyId);

        return result ?? Array.Empty<OrderDto>();
    }

    internal async Task<IEnumerable<PriceScaleDto>> GetPriceScalesByAssemblyId(long assemblyId)
    {
        var result = await GetById<IEnumerable<PriceScaleDto>>("pricescales", assemblyId);

        return result ?? Array.Empty<PriceScaleDto>();
    }

    internal async Task<IEnumerable<ResourceGroupDto>> GetResourceGroups()
    {
        var result = await Get<IEnumerable<ResourceGroupDto>>("resourcegroups");

        return result ?? Array.Empty<ResourceGroupDto>();
    }

    internal Task<bool> TryAddResourceGroup(ResourceGroupDto resourceGroup)
    {
        return TryAdd("resourcegroups", resourceGroup);
    }

    internal Task<bool> TryUpdateResourceGroup(ResourceGroupDto resourceGroup)
    {
        return TryUpdate("resourcegroups", resourceGroup.Id, resourceGroup);
    }

    internal Task<bool> TryDeleteResourceGroup(ResourceGroupDto resourceGroup)
    {
        return TryDelete("resourcegroups", resourceGroup.Id);
    }

    internal async Task<IEnumerable<SalesOrderDto>> GetSalesOrders()
    {
        var result = await Get<IEnumerable<SalesOrderDto>>("salesorders");

        return result ?? Array.Empty<SalesOrderDto>();
    }

    internal async Task<AddingResult<SalesOrderDto>> AddNewSalesOrder(SalesOrderDto dto)
    {
        // Three requests in sequence: list existing sales orders, create the new one, then fetch
        // it back. If the list request fails, the list is treated as empty and the duplicate check
        // passes.
        var salesOrders = await Get<IEnumerable<SalesOrderDto>>("salesorders");

        // Duplicates are matched on ExtSalesOrderId, e.g. an existing "A-1" and a new dto with
        // "A-1" fail here without any POST.
        if ((salesOrders ?? Array.Empty<SalesOrderDto>()).Any(s => s.ExtSalesOrderId == dto.ExtSalesOrderId))
        {
            return AddingResult<SalesOrderDto>.Failed("Id bereits vergeben");
        }

        // A null result covers a non-success status on the create call.
        var result = await AddGetId("salesorders", dto);

        if (result is null)
        {
            return AddingResult<SalesOrderDto>.Failed("Baugruppe konnte nicht erstellt werden");
        }

        // Fetching the created record returns the server's stored version to the caller rather
        // than the input dto. If that fetch fails, the call reports failure even though the record
        // was already created.
        var salesOrder = await GetById<SalesOrderDto>("salesorders", result.Value);

        if (salesOrder is not null)
        {
            return AddingResult<SalesOrderDto>.Succeeded(salesOrder);
        }

        return AddingResult<SalesOrderDto>.Failed("Baugruppe konnte nicht erstellt werden");
    }

    internal async Task<IEnumerable<SkillGroupDto>> GetSkillGroups()
    {
        var result = await Get<IEnumerable<SkillGroupDto>>("skillgroups");

        return result ?? Array.Empty<SkillGroupDto>();
    }

    internal Task<bool> TryAddSkillGroup(SkillGroupDto skillGroup)
    {
        return TryAdd("skillgroups", skillGroup);
    }

    internal Task<bool> TryUpdateSkillGroup(SkillGroupDto skillGroup)
    {
        return TryUpdate("skillgroups", skillGroup.Id, skillGroup);
    }

    internal Task<bool> TryDeleteSkillGroup(SkillGroupDto skillGroup)
    {
        return TryDelete("skillgroups", skillGroup.Id);
    }

    internal async Task<IEnumerable<SkillResourceMapDto>> GetWorkerSkillResourceMaps()
    {
        var result = await Get<IEnumerable<SkillResourceMapDto>>("workerskillresourcemaps");

        return result ?? Array.Empty<SkillResourceMapDto>();
    }

    internal async Task<IEnumerable<SkillResourceMapDto>> GetWorkplaceSkillResourceMaps()
    {
        var result = await Get<IEnumerable<SkillResourceMapDto>>("workplaceskillresourcemaps");

        return result ?? Array.Empty<SkillResourceMapDto>();
    }

    internal Task<bool> TryUpdateWorkerSkillResMap(SkillResourceMapDto workerSkillResMap)
    {
        // The worker and workplace maps share one DTO type but use separate endpoints, so the path
        // chosen decides which kind of map is updated.
        return TryUpdate("workerskillresourcemaps", workerSkillResMap.Id, workerSkillResMap);
    }

    internal Task<bool> TryUpdateWorkplaceSkillResMap(SkillResourceMapDto workstationSkillResMap)
    {
        return TryUpdate("workplaceskillresourcemaps", workstationSkillResMap.Id, workstationSkillResMap);
    }

    internal async Task<IEnumerable<StockLocationDto>> GetStockLocations()
    {
        var result = await Get<IEnumerable<StockLocationDto>>("stocklocations");

        return result ?? Array.Empty<StockLocationDto>();
    }

    internal Task<bool> TryAddStockLocation(StockLocationDto stockLocation)
    {
        return TryAdd("stocklocations", stockLocation);
    }

    internal Task<bool> TryUpdateStockLocation(StockLocationDto stockLocation)
    {
        return TryUpdate("stocklocations", stockLocation.Id, stockLocation);
    }

    internal Task<bool> TryDeleteStockLocation(StockLocationDto stockLocation)
    {
        return TryDelete("stocklocations", stockLocation.Id);
    }

    internal async Task<IEnumerable<TaskDto>> GetTasksByAssemblyId(long assemblyId)
    {
        // Returns the tasks of one assembly via tasks/{assemblyId}; a failed request gives an
        // empty array.
        var result = await GetById<IEnumerable<TaskDto>>("tasks", assemblyId);

        return result ?? Array.Empty<TaskDto>();
    }

    internal async Task<IEnumerable<WorkerDto>> GetWorkers()
    {
        var result = await Get<IEnumerable<WorkerDto>>("workers");

        return result ?? Array.Empty<WorkerDto>();
    }

    internal Task<bool> TryAddWorker(WorkerDto worker)
    {
        return TryAdd("workers", worker);
    }

    internal Task<bool> TryUpdateWorker(WorkerDto worker)
    {
        return TryUpdate("workers", worker.Id, worker);
    }

    internal Task<bool> TryDeleteWorker(WorkerDto worker)
    {
        return TryDelete("workers", worker.Id);
    }

    internal async Task<IEnumerable<WorkStationDto>> GetWorkStations()
    {
        var result = await Get<IEnumerable<WorkStationDto>>("workstations");

        return result ?? Array.Empty<WorkStationDto>();
    }

    internal Task<bool> TryAddWorkStation(WorkStationDto workStation)
    {
        return TryAdd("workstations", workStation);
    }

    internal Task<bool> TryUpdateWorkStation(WorkStationDto workStation)
    {
        return TryUpdate("workstations", workStation.Id, workStation);
    }

    internal Task<bool> TryDeleteWorkStation(WorkStationDto workStation)
    {
        return TryDelete("workstations", workStation.Id);
    }
}
