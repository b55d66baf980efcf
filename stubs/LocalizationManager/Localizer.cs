// Small replacement for the LocalizationManager library: loads the mod's embedded English texts
// ("key: value" lines of translations/English.yml) into the game's Localization.
using System.IO;
using System.Reflection;

namespace LocalizationManager
{
    public static class Localizer
    {
        public static void Load()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            using Stream stream = assembly.GetManifestResourceStream(assembly.GetName().Name + ".translations.English.yml");
            using StreamReader reader = new(stream);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                int colon = line.IndexOf(':');
                if (colon > 0) Localization.instance.AddWord(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
            }
        }
    }
}
