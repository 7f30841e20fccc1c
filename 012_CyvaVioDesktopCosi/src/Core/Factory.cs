using CyvaVio.DesktopCosi.CosiCom;
using CyvaVio.DesktopCosi.Helpers;
using CyvaVio.DesktopCosi.Services;

namespace CyvaVio.DesktopCosi.Core
{
    /// <summary>
    /// Builds request processors with their OnePass service and UI provider.
    /// </summary>
    internal class Factory
    {
        public static readonly Factory Instance = new Factory();

        public IRequestProcessor CreateV1Processor(IUserInterface parentForm, OnePassEnvironment onePassEnvironment, ILocalStoreProvider localStoreProvider, string statusCheckUrl)
        {
            var onePassService = new OnePassService(onePassEnvironment, new WebRequestHelper());
            var uiProvider = new WinFormsUIProvider(parentForm, onePassEnvironment);
            return new RequestProcessorV1(localStoreProvider, onePassEnvironment, onePassService, uiProvider, statusCheckUrl);
        }
    }
}
