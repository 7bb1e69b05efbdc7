/*
 * Base for client form models that convert their edited state into a DTO.
 */
namespace Torvilix.ErpLight.Client.EditModels.Base;

public abstract class EditModelBase<TDomainModel>
{
    protected EditModelBase()
    {
    }

    public abstract TDomainModel ToDto();
}
