namespace CyvaVio.Desktop.Agent.ADC
{
  using System.Collections.Generic;
  using System.Linq;
  using MellaLor.JabberAgentService.ADC;
  using MellaLor.Utilities;
  using MellaLor.Utilities.ElvoLix.Signon;
  using MellaLor.Utilities.Registry;
  using MellaLor.Utilities.Services;
  using CyvaVio.Desktop.Agent.ADC.Cache;
  using MellaLor.Utilities.ElvoLix.Resources;
  using CyvaVio.Desktop.Agent.OnePass;

  /// <summary>
  /// Has responsibility for providing instances of concrete ADCResourceProvider.
  /// </summary>
  internal static class ADCResourceProviderFactory
  {
    #region Fields

    /// <summary>
    /// Created once in the static constructor and never read in the shown code.
    /// </summary>
    private static readonly AuthenticationUrls AuthenticationUrls;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes static members of the <see cref="ADCResourceProviderFactory"/> class.
    /// </summary>
    static ADCResourceProviderFactory()
    {
      AuthenticationUrls = new AuthenticationUrls();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Create a <see cref="IADCResourceProvider"/> targeting CosiSoaring.
    /// </summary>
    /// <param name="tokens">The tokens.</param>
    /// <param name="tokenProvider">The token provider.</param>
    /// <returns>
    /// A <see cref="IADCResourceProvider"/>that can carry out ADC tasks.
    /// </returns>
    public static Deferred<IEnumerable<IADCResourceProvider>> CreateCosiResourceProviders(DeferredResult<SignonToken> tokens, IAccessTokenProvider tokenProvider)
    {
      // Callbacks fire before this method returns, so the returned deferred is already complete.
      var result = new Deferred<IEnumerable<IADCResourceProvider>>();

      PaProducts.GetInstalledProducts();
      var list = new List<RegistrationInformation>();
      RegistrationInformation cosiRegInfo;
      RegistrationInformationProperties prop;
      List<RegistrationInformationProperties> propList;
      // Each signon becomes one registration. Its single property pairs the signon's PrismGuidKey
      // with its PrismGuid.
      foreach (Signon signon in tokens.Data.SignonList)
      {
        cosiRegInfo = new RegistrationInformation();
        cosiRegInfo.Key = signon.RegistrationKey;
        cosiRegInfo.Product = ADCProducts.Get(signon.GenericProduct);

        cosiRegInfo.ProductName = signon.GenericProduct;
        cosiRegInfo.SignonToken = signon.SignonToken;
        prop = new RegistrationInformationProperties();
        prop.Key = "PrismGuid";
        prop.Value = signon.PrismGuid;
        propList = new List<RegistrationInformationProperties>();
        propList.Add(prop);
        cosiRegInfo.Properties = propList.ToArray();
        list.Add(cosiRegInfo);
      }

      // Registrations are grouped by product name, so several signons for one product share one
      // provider. An empty signon list yields no providers.
      var registrationsByProduct = new Dictionary<string, List<RegistrationInformation>>();

      foreach (var clientInfo in list)
      {
        if (!registrationsByProduct.ContainsKey(clientInfo.ProductName))
        {
          registrationsByProduct.Add(clientInfo.ProductName, new List<RegistrationInformation>());
        }

        registrationsByProduct[clientInfo.ProductName].Add(clientInfo);
      }

      result.DoCallbacks(CreateResourceProviders(registrationsByProduct, tokenProvider));

      return result;
    }

    private static IEnumerable<IADCResourceProvider> CreateResourceProviders(Dictionary<string, List<RegistrationInformation>> providers, IAccessTokenProvider tokenProvider)
    {
      var outputResult = new List<IADCResourceProvider>();

      // creates it actual resource provider and asserts its connection is monitored
      foreach (var name in providers.Keys)
      {
        var clientList = providers[name];
        // A product with more than one registration gets an aggregator, and so does "ORION" even
        // with a single registration. Any other product wraps its only registration directly.
        // Every group has at least one entry, so clientList[0] exists.
        IADCResourceProvider provider = (clientList.Count > 1 || (clientList.Count == 1 && name == "ORION")
          ? CreateAggregatedProductConnection(name, clientList, tokenProvider)
          : CreateCachedADCProductConnection(name, clientList[0], tokenProvider));

        // Every provider is wrapped so that file monitoring and download history apply to it.
        outputResult.Add(new ADCResourceFileMonitor(provider));
      }

      return outputResult;
    }

    /// <summary>
    /// Create an instance of <see cref="ADCProductConnection"/> that connected to the REST services of a
    /// non-PA product instance.
    /// </summary>
    /// <param name="product">The product.</param>
    /// <param name="clientInfo">The product registration information.</param>
    /// <param name="tokenProvider">OnePass Token provider service wrapper</param>
    /// <returns>An new instance of <see cref="ADCProductConnection"/>.</returns>
    private static IADCResourceProvider CreateADCProductConnection(Product product, RegistrationInformation clientInfo, IAccessTokenProvider tokenProvider)
    {
      return new ADCProductConnection(product, clientInfo, tokenProvider);
    }

    private static IADCResourceProvider CreateCachedADCProductConnection(string name, RegistrationInformation clientInfo, IAccessTokenProvider tokenProvider)
    {
      // The layering is path mapper over cache over connection, so requests are path-mapped before
      // the cache sees them.
      return new ADCResourcePathMapper(
        new ADCResourceCache(CreateADCProductConnection(clientInfo.Product, clientInfo, tokenProvider)));
    }

    /// <summary>
    /// Wraps a list of <see cref="ADCProductConnection"/> into an instance of <see cref="ADCProductConnectionAggregator"/> that provides
    /// disparate services using Load balancing and fail-over strategies.
    /// </summary>
    /// <param name="name">The identifier.</param>
    /// <param name="clientInfoList">The client information list.</param>
    /// <param name="tokenProvider">The token provider.</param>
    /// <returns>ADC Provider connections</returns>
    private static IADCResourceProvider CreateAggregatedProductConnection(string name, List<RegistrationInformation> clientInfoList, IAccessTokenProvider tokenProvider)
    {
      var connection = new ADCProductConnectionAggregator(name);
      foreach (var info in clientInfoList)
      {
        // Each member is built with the same cached, path-mapped wrapping as a single-registration
        // product.
        connection.Add(CreateCachedADCProductConnection(name, info, tokenProvider));
      }

      return connection;
    }

    #endregion
  }

  [XMLSerializerTransform(ResourceName = "LoadProductConnections.xslt")]
  public class ProductRegistrations
  {
    /// <summary>
    /// Gets or sets the informations.
    /// </summary>
    /// <value>
    /// The informations.
    /// </value>
    public RegistrationInformation[] Informations { get; set; }
  }

  public class RegistrationInformation
  {
    /// <summary>
    /// Gets or sets the key.
    /// </summary>
    /// <value>
    /// The key.
    /// </value>
    public string Key { get; set; }

    /// <summary>
    /// Gets or sets the name of the product.
    /// </summary>
    /// <value>
    /// The name of the product.
    /// </value>
    public string ProductName { get; set; }

    /// <summary>
    /// Gets or sets the signon token.
    /// </summary>
    /// <value>
    /// The signon token.
    /// </value>
    public string SignonToken { get; set; }

    /// <summary>
    /// Gets or sets the product.
    /// </summary>
    /// <value>
    /// The product.
    /// </value>
    public Product Product { get; set; }

    /// <summary>
    /// Gets or sets the properties.
    /// </summary>
    /// <value>
    /// The properties.
    /// </value>
    public RegistrationInformationProperties[] Properties { get; set; }
  }

  public class RegistrationInformationProperties
  {
    /// <summary>
    /// Gets or sets the key.
    /// </summary>
    /// <value>
    /// The key.
    /// </value>
    public string Key { get; set; }

    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    /// <value>
    /// The value.
    /// </value>
    public string Value { get; set; }
  }
}
