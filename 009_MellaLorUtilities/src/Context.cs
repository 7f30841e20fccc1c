using log4net;
using MellaLor.Utilities.ElvoLix.Resources;

namespace MellaLor.Utilities
{
    /// <summary>
    /// Process-wide access to the logger (Context.Current.Logger) and to the translations
    /// (Context.ResourceManager). The host sets Logger once its log4net configuration is loaded;
    /// until then a logger named after this library is used.
    /// </summary>
    public class Context
    {
        private static readonly Context _current = new Context();

        private ILog _logger;

        private Context()
        {
        }

        public static Context Current
        {
            get { return _current; }
        }

        public ILog Logger
        {
            get { return _logger ?? (_logger = LogManager.GetLogger("MellaLor.Utilities")); }
            set { _logger = value; }
        }

        public static ResourceMessagesManager ResourceManager
        {
            get { return ResourceMessagesManager.Instance(); }
        }
    }
}
