// Stand-in for Moonlit.Boot, which no registry serves: the contract between a boot host and a module.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Moonlit.Boot;

public interface IBootSetupContext
{
    IServiceCollection Services { get; }
    IConfiguration Configuration { get; }
}

public interface IApplicationSetup
{
    void Setup(IBootSetupContext builder);
}
