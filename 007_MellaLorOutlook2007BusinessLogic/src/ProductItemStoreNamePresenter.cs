/*
 * Relates product families, product display names and item store names. An item store name is a
 * product's display name with the company prefix removed. The family-to-store-name table is built
 * once, on first use, from the main presenter's Products, so products added after that are not
 * seen. Lookups by name or family that find nothing throw rather than return a default.
 */
using System;
using System.Collections.Generic;
using MellaLor.Utilities.Registry;
using MellaLor.Utilities.Services;

namespace MellaLor.Outlook2007.BusinessLogic
{
    public class ProductItemStoreNamePresenter
    {
        private readonly Presenter _mainPresenter;
        private readonly Lazy<Dictionary<PaProductFamily, String>> _itemStoreNames;

        public ProductItemStoreNamePresenter(Presenter mainPresenter)
        {
            _mainPresenter = mainPresenter;
            // Lazy in its default mode builds the table once, even when first read from several
            // threads.
            _itemStoreNames = new Lazy<Dictionary<PaProductFamily, string>>(() =>
            {
                var itemStoreNames = new Dictionary<PaProductFamily, String>();

                foreach (var keyValuePair in _mainPresenter.Products)
                {
                    var itemStoreName = CompanyPrefixPresenter.RemoveCompanyPrefix(keyValuePair.Value.DisplayName);
                    itemStoreNames.Add(keyValuePair.Key, itemStoreName);
                }

                return itemStoreNames;
            });
        }

        public String GetItemStoreNameForProductFamily(PaProductFamily productFamily)
        {
            // The dictionary indexer throws KeyNotFoundException for a family not in the table.
            return _itemStoreNames.Value[productFamily];
        }

        public String GetItemStoreNameForProductName(String productName)
        {
            var productFamily = GetProductFamilyForProductName(productName);
            return GetItemStoreNameForProductFamily(productFamily);
        }

        public PaProductFamily GetProductFamilyForProductName(String productName)
        {
            foreach (var product in _mainPresenter.Products)
            {
                if (product.Value.DisplayName.Equals(productName))
                {
                    return product.Key;
                }
            }
            // Reached when no display name equals productName exactly.
            throw new NotSupportedException();
        }

        public PaProductFamily GetProductFamilyForItemStoreName(String itemStoreName)
        {
            foreach (var name in _itemStoreNames.Value)
            {
                if (name.Value.Equals(itemStoreName))
                {
                    return name.Key;
                }
            }
            // Reached when no store name matches; GetProductNameForItemStoreName and
            // GetProductForItemStoreName pass this on.
            throw new IndexOutOfRangeException();
        }

        public String GetProductNameForItemStoreName(String itemStoreName)
        {
            var productFamily = GetProductFamilyForItemStoreName(itemStoreName);
            return _mainPresenter.Products[productFamily].DisplayName;
        }

        public Product GetProductForItemStoreName(String itemStoreName)
        {
            // Reads from PaProducts.GetProducts() rather than the main presenter's Products.
            return PaProducts.GetProducts()[GetProductFamilyForItemStoreName(itemStoreName)];
        }

        public bool IsCyvaVioStore(String itemStoreName)
        {
            foreach (var name in _itemStoreNames.Value)
            {
                // A store matches by its own name, by its AppendOffline form, or by the name
                // followed by a space and the calendar folder name. For example, a store named X
                // also matches X Calendar.
                if (itemStoreName.Equals(name.Value) || itemStoreName.Equals(Presenter.AppendOffline(name.Value)) || itemStoreName.Equals(String.Format("{0} {1}", name.Value, Constants.FolderNames.CalendarFolderName)))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
