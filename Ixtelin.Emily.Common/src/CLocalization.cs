using System.Globalization;

namespace Ixtelin.Emily.Common
{
    /// <summary>
    /// The user's UI culture, taken when the instance is first asked for, so that worker threads
    /// can be given the culture of the thread that started them.
    /// </summary>
    public class CLocalization
    {
        private static readonly object _lock = new object();
        private static CLocalization _instance;
        private readonly CultureInfo _culture;

        private CLocalization()
        {
            _culture = CultureInfo.CurrentUICulture;
        }

        public static CLocalization getInstance()
        {
            lock (_lock)
            {
                if (_instance == null)
                {
                    _instance = new CLocalization();
                }
                return _instance;
            }
        }

        public CultureInfo getCulture()
        {
            return _culture;
        }
    }
}
