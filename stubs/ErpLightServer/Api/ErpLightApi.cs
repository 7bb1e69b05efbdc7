// Stand-in for the ERP Light backend's API.
namespace ErpLightServer.Api;

public static class ErpLightApi
{
    public static IServiceCollection AddErpLightApi(this IServiceCollection services, IConfiguration configuration) => services;

    public static WebApplication MapErpLightApi(this WebApplication app) => app;
}
