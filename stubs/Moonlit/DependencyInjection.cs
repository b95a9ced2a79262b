// Stand-in for Moonlit.DependencyInjection, which no registry serves: markers that tell the host
// which lifetime to register a class with, by its own type.
namespace Moonlit.DependencyInjection;

public interface ITransientDependency
{
}

public interface IScopedDependency
{
}
