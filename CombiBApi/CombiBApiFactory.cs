using Core.ApiInterfaces;

namespace CombiBApi
{
    public static class CombiBApiFactory
    {
        /// <summary>
        /// Creates the API of the program: the connections, the settings and the functions on them.
        /// </summary>
        public static ICombiBApi GetCombiBApi()
        {
            return new CombiB30Api();
        }
    }
}
