using System.Globalization;
using System.Resources;

namespace Brarenix.Musketeer.Shared.SharedResources.Resources
{
    public static class ResourceManagerExtensions
    {
        /// <summary>
        /// The English (neutral) text of a resource, whatever the current UI culture.
        /// </summary>
        public static string GetEngByName(this ResourceManager resourceManager, string name)
        {
            return resourceManager.GetString(name, CultureInfo.InvariantCulture);
        }
    }
}
