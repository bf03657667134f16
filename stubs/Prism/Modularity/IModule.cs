// Stand-in for Prism 4's Microsoft.Practices.Prism.Modularity (Prism is not served by any registry).
namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>
    /// A part of the program that registers its services and views when it is initialised.
    /// </summary>
    public interface IModule
    {
        void Initialize();
    }
}
