/*
 * Keeps one provider delegate and calls it on every read of Current, so SetLocatorProvider must
 * run first; until then the delegate is null and reading Current throws.
 */
namespace DALTETEC.GARSALIX.Infrastructure.Composition
{
    public static class ServiceLocator
    {
        private static ServiceLocatorProvider currentProvider;
        public static IServiceLocator Current
        {
            get
            {
                return currentProvider();
            }
        }

        public static void SetLocatorProvider(ServiceLocatorProvider newProvider)
        {
            currentProvider = newProvider;
        }
    }
}
