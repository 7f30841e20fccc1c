/*
 * Collects the collections each given provider reports for one resource type, keeps only those
 * whose display name matches an installed product, and turns them into ResourceMapper objects. One
 * MapType overload translates the request type to the provider-side collection type before each
 * provider is asked, and the other translates each returned collection's type back. GetMappers
 * sends the request to every provider through a DeferredList. Once that list reports, it fills a
 * separate deferred with the mappers built by GetInstalledMappers. RetrieveCollectionInfo wraps
 * GetMappers and adds pass-through callbacks, so its result is the same as that of GetMappers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix.ResourceMapping;

namespace CyvaVio.Desktop.Agent.ADC.Collections
{
    /// <summary>
    /// Queries the registered providers for the collections they include and converts
    /// the collections of installed products to <see cref="ResourceMapper"/> objects.
    /// </summary>
    class CollectionInfoRetriever
    {
        /// <summary>
        /// First query the registered providers for what collections they include.
        /// The collections of installed products are then converted to
        /// <see cref="ResourceMapper"/> objects.
        /// </summary>
        /// <param name="providers">The registered resource providers.</param>
        /// <param name="requestType">Types of resource (filters the collection).</param>
        /// <returns>A deferral for the collection information.</returns>
        internal static Deferred<IEnumerable<ResourceMapper>> RetrieveCollectionInfo(IEnumerable<IADCResourceProvider> providers, ResourceMapper.Types requestType)
        {
            var deferred = GetMappers(providers, requestType);

            // Both callbacks hand back their argument unchanged, so callers see the mappers or the
            // error exactly as GetMappers produced them.
            deferred.AddCallback(SuccessCallback, ErrorCallback);

            return deferred;
        }

        private static DeferredResult<IEnumerable<ResourceMapper>> ErrorCallback(DeferredError<IEnumerable<ResourceMapper>> error)
        {
            return error;
        }

        private static DeferredResult<IEnumerable<ResourceMapper>> SuccessCallback(DeferredResult<IEnumerable<ResourceMapper>> result)
        {
            return result;
        }

        /// <summary>
        /// The returned deferred is completed only from inside the DeferredList callbacks below,
        /// with the installed-product mappers or with an errback.
        /// </summary>
        internal static Deferred<IEnumerable<ResourceMapper>> GetMappers(IEnumerable<IADCResourceProvider> providers,
            ResourceMapper.Types requestType)
        {
            // Shared with the closure below, which fills it from every provider that answered
            // without error.
            var collections = new List<ADCCollection>();

            // Gathers one deferred per provider so that a single callback can run on their
            // combined results.
            var deferredListCollections = new DeferredList<ADCCollection[]>();

            var deferred = new Deferred<IEnumerable<ResourceMapper>>();

            // provide a list of colections for every provider,
            // errors can be ignored 
            foreach (var provider in providers)
            {
                // Each provider is asked with the request type translated to its collection type,
                // e.g. Types.CalDav becomes ADCCollectionType.CalDav and Types.None becomes
                // CardDAV.
                deferredListCollections.Add(provider.GetCollections(MapType(requestType)));
            }

            deferredListCollections.AddCallback(delegate(DeferredResult<List<DeferredResult<ADCCollection[]>>> resultList)
            {
                // All collections for all providers
                foreach (var result in resultList.Data)
                {
                    // A failed provider call is skipped, so one failing provider leaves the other
                    // providers' collections in the result instead of failing the whole request.
                    if (false == result.IsError)
                    {
                        collections.AddRange(result.Data);
                    }
                }

                // now gets all products which are installed
                List<ResourceMapper> mappers = GetInstalledMappers(collections);

                // Conversion done

                deferred.DoCallbacks(new DeferredResult<IEnumerable<ResourceMapper>>(mappers));

                // Returning resultList keeps the DeferredList chain going; the mappers reach the
                // caller only through deferred.
                return resultList;
                
            }).AddErrorback(delegate(DeferredError<List<DeferredResult<ADCCollection[]>>> error)
            {
                // The list's exception is wrapped in a new Exception that keeps its message and
                // holds it as the inner exception.
                deferred.DoErrbacks(new Exception(error.Exception.Message, error.Exception));
                return error;
            });

            return deferred;

        }

        /// <summary>
        /// Keeps the collections whose display name matches an installed product
        /// and maps each of them to a resource mapper.
        /// </summary>
        /// <param name="collections">The model</param>
        /// <returns>Enumerable of resource mappers.</returns>
        internal static List<MellaLor.Utilities.ElvoLix.ResourceMapping.ResourceMapper> GetInstalledMappers(
            List<ADCCollection> collections)
        {
            // Filled in installed-product order with the collections whose DisplayName equals a
            // product ID ignoring case, e.g. a collection named "abc" matches a product with ID
            // "ABC"; a collection is added once for each product it matches.
            var remnant = new List<ADCCollection>();

            // The installed products are read once per call, and collections that match none of
            // them are dropped.
            foreach (var prod in MellaLor.Utilities.Registry.PaProducts.GetInstalledProducts().Values)
            {
                remnant.AddRange(collections.FindAll(item => string.Equals(item.DisplayName, prod.ID, StringComparison.OrdinalIgnoreCase)));
            }

            var mappers = new List<ResourceMapper>();

            // Map each collection we parsed into a resource mapper
            remnant.ForEach(delegate(ADCCollection adcIn)
            {
                // The product details are looked up in ADCProducts by the collection's
                // DisplayName, which has already matched an installed product ID.
                var product = ADCProducts.Get(adcIn.DisplayName);
                // DisplayName, LocalDisplayName and ProductFamily come from the product record,
                // while UID and Type come from the collection itself.
                mappers.Add(new ResourceMapper
                {
                    DisplayName = product.DisplayName,

                    LocalDisplayName = product.LocalDisplayName,

                    //define the relative path of the resource
                    UID = adcIn.UID,

                    //type of resource
                    Type = MapType(adcIn.CollectionType),

                    ProductFamily = product.ProductFamily
                });

                // Called once per mapped collection, so a product with several collections is
                // saved several times.
                MellaLor.Utilities.Registry.PaProducts.SaveSupportedProduct(product);

            });

            return mappers;

        }

        /// <summary>
        /// Translates a provider collection type back to the mapper type; each listed value maps to
        /// the value of the same name, and any other value becomes Types.None.
        /// </summary>
        private static ResourceMapper.Types MapType(ADCCollection.ADCCollectionType type)
        {
            switch (type)
            {
                case ADCCollection.ADCCollectionType.WebDAV:
                    return ResourceMapper.Types.WebDAV;
                case ADCCollection.ADCCollectionType.WebDAVDelta:
                    return ResourceMapper.Types.WebDAVDelta;
                case ADCCollection.ADCCollectionType.CardDAV:
                    return ResourceMapper.Types.CardDAV;
                case ADCCollection.ADCCollectionType.Calendar:
                    return ResourceMapper.Types.Calendar;
                case ADCCollection.ADCCollectionType.CalDav:
                    return ResourceMapper.Types.CalDav;
                case ADCCollection.ADCCollectionType.CalDavMatterNames:
                    return ResourceMapper.Types.CalDavMatterNames;
                case ADCCollection.ADCCollectionType.CalendarEvents:
                    return ResourceMapper.Types.CalendarEvents;
                case ADCCollection.ADCCollectionType.Recents:
                    return ResourceMapper.Types.Recents;
                case ADCCollection.ADCCollectionType.FileTypes:
                    return ResourceMapper.Types.FileTypes;
                case ADCCollection.ADCCollectionType.TimeAndBilling:
                    return ResourceMapper.Types.TimeAndBilling;
                case ADCCollection.ADCCollectionType.Categories:
                    return ResourceMapper.Types.Categories;

                default:
                    return ResourceMapper.Types.None;
            }
        }

        /// <summary>
        /// Translates the requested mapper type into the type passed to providers; values map by
        /// the same name, while Types.None and any unlisted value are sent as CardDAV.
        /// </summary>
        private static ADCCollection.ADCCollectionType MapType(ResourceMapper.Types type)
        {
            switch (type)
            {
                case ResourceMapper.Types.WebDAV:
                    return ADCCollection.ADCCollectionType.WebDAV;
                case ResourceMapper.Types.WebDAVDelta:
                    return ADCCollection.ADCCollectionType.WebDAVDelta;
                case ResourceMapper.Types.CardDAV:
                    return ADCCollection.ADCCollectionType.CardDAV;
                case ResourceMapper.Types.Calendar:
                    return ADCCollection.ADCCollectionType.Calendar;
                case ResourceMapper.Types.CalDav:
                    return ADCCollection.ADCCollectionType.CalDav;
                case ResourceMapper.Types.CalDavMatterNames:
                    return ADCCollection.ADCCollectionType.CalDavMatterNames;
                case ResourceMapper.Types.Recents:
                    return ADCCollection.ADCCollectionType.Recents;
                case ResourceMapper.Types.FileTypes:
                    return ADCCollection.ADCCollectionType.FileTypes;
                case ResourceMapper.Types.TimeAndBilling:
                    return ADCCollection.ADCCollectionType.TimeAndBilling;
                case ResourceMapper.Types.CalendarEvents:
                    return ADCCollection.ADCCollectionType.CalendarEvents;
                case ResourceMapper.Types.Categories:
                    return ADCCollection.ADCCollectionType.Categories;
                  
                case ResourceMapper.Types.None:
                default:
                    return ADCCollection.ADCCollectionType.CardDAV;
            }
        }
    }
}
