// Stand-in for the Plugin.Multilingual package: the current culture is the machine's UI culture.
using System.Globalization;

namespace Plugin.Multilingual
{
    public class CrossMultilingual
    {
        public static CrossMultilingual Current { get; } = new CrossMultilingual();
        public CultureInfo CurrentCultureInfo => CultureInfo.CurrentUICulture;
    }
}
