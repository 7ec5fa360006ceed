using System.Globalization;
using System.Resources;

namespace IxvaVan
{
    /// <summary>
    /// Loads the viewer's text from its string table (Properties/Strings.resx).
    /// </summary>
    public class ResourceLoader
    {
        private static readonly ResourceLoader instance = new ResourceLoader();
        private readonly ResourceManager resourceManager = new ResourceManager("IxvaVan.Properties.Strings", typeof(ResourceLoader).Assembly);

        public static ResourceLoader Instance
        {
            get { return instance; }
        }

        public string LoadString(string key)
        {
            return resourceManager.GetString(key, CultureInfo.CurrentUICulture) ?? key;
        }

        public string GetLanguageSelected()
        {
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }
    }
}
