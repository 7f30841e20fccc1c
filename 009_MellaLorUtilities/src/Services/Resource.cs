 using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MellaLor.Utilities.Services
{
    /// <summary>
    /// An in memory tree structure to represent the ADC
    /// resource tree that would've been returned
    /// by the sender.
    /// </summary>
    [Serializable]
    public class ResourceTree
    {
        public Resource[] Resources { get; set; }
        public string RootItemId = string.Empty;
        /// <summary>
        /// Picks the resource whose itemid equals RootItemId, else the first resource; First throws
        /// when Resources is empty.
        /// </summary>
        private Resource Root
        {
            get
            {
                Resource res = Resources.FirstOrDefault(r => r.Properties.Properties.ContainsKey("itemid") && r.Properties.Properties["itemid"] == RootItemId);
                if (res != null)
                {
                    return res;
                }
                return Resources.First();
            }
        }

        private Resource[] GetChildren(Resource res)
        {
            // Children are matched by exact string equality of ParentUri and Uri, and each call
            // scans the whole array, so a walk is quadratic in the resource count.
            var children = Resources.Where(item => item.ParentUri == res.Uri).ToArray();
            return children;
        }

        /// <summary>
        ///Delegate that would act as the resource
        ///tree object engine. It would act (just like 
        ///the methods present in the <see cref="FileSystemInfo"/> 
        ///class to enable to enumerate through the 
        ///entire tree. It does this by accepting "callback" 
        ///i.e. a delegate.
        /// </summary>
        private delegate object TreeWalker(object parent, object item);

        private delegate object Creator(Resource item);

        public delegate object TreeofAdcItemsCallback(object parent, AdcItem item);

        public delegate object TreeofAdcFoldersCallback(object parent, AdcFolder item);

        public delegate object TreeofResourcesCallback(object parent, Resource item);

        public void Walk(TreeofAdcItemsCallback callback)
        {
            Walk(
                (parent, item) => callback(parent, item as AdcItem),
                (item) => AdcItem.CreateAdcItem(item));
        }

        public void Walk(TreeofAdcFoldersCallback callback)
        {
            Walk(
                (parent, item) => callback(parent, item as AdcFolder),
                (item) => AdcItem.CreateAdcFolder(item));
        }

        public void Walk(TreeofResourcesCallback callback)
        {
            Walk(
                (parent, item) => callback(parent, item as Resource),
                (item) => item);
        }

        /// <summary>
        /// Depth-first pre-order walk. Whatever the callback returns for a node is passed as the
        /// parent object to that node's children, so callers build their own tree through the
        /// return value.
        /// </summary>
        private void Walk(TreeWalker callback, Creator creator)
        {
            var stack = new Stack<KeyValuePair<Resource, Object>>();
            stack.Push(new KeyValuePair<Resource, Object>(Root, null));

            while (stack.Count > 0)
            {
                var kvp = stack.Pop();
                var item = creator(kvp.Key);
                object userObject = null;
                // When the creator returns null the callback is skipped, and the children then
                // receive a null parent while still being visited.
                if (item != null)
                {
                    userObject = callback(kvp.Value, item);
                }
                if (kvp.Key.IsCollection)
                {
                    // Children are pushed in reverse so they pop in their original array order.
                    var children = Enumerable.Reverse(GetChildren(kvp.Key));
                    foreach (var child in children)
                    {
                        stack.Push(new KeyValuePair<Resource, Object>(child, userObject));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resource breaks down a <see cref="Resource"/> item
    /// in the ADC Resource Tree. The Type, Properties and DisplayName
    /// members resource item from the ADC resource tree.
    /// <seealso>Class MetaDataTypes</seealso>
    /// </summary>
    [Serializable]
    public class Resource
    {
        #region Constructor

        /// <summary>
        /// Default Cosntructor.
        /// </summary>
        public Resource()
        {
            this.Path = string.Empty;

            this.RawUrl = string.Empty;

            this.ParentPath = string.Empty;

            this.PathPrefix = string.Empty;

            this.DisplayName = string.Empty;
            
            this.Type = string.Empty;

            this.ParentUri = string.Empty;

            this.Uri = string.Empty;
            this.SuppressedParent = string.Empty;
        }

        #endregion Constructor

        #region Properties

        public string CollectionID { get; set; }

        /// <summary>
        /// Gets or Sets the ADC Resource Item's Path.
        /// </summary>
        public String Path { get; set; }

        /// <summary>
        /// Gets or Sets the ADC Resource Item's Raw Relative Resource.
        /// </summary>
        public String RawUrl { get; set; }

        /// <summary>
        /// Gets or Sets the ADC Resource Item's  Parent Path.
        /// </summary>
        public String ParentPath { get; set; }

        /// <summary>
        /// Gets or Sets the ADC Resource Item's  Path Prefix.
        /// </summary>
        public String PathPrefix { get; set; }

        /// <summary>
        /// Gets or Sets if the ADC Resource Item is a Collection.
        /// </summary>
        public Boolean IsCollection { get; set; }

        /// <summary>
        /// Gets or Sets the ADC Resource Item's  Display Name.
        /// </summary>
        public String DisplayName { get; set; }

        /// <summary>
        /// Gets or Sets the ADC Resource Item's  Type.
        /// </summary>
        public String Type { get; set; }

        /// <summary>
        /// Gets or Sets the ADC Resource Item's  Properties.
        /// <seealso>Class PropertyBag</seealso>
        /// </summary>
        public PropertyBag Properties { get; set; }

        /// <summary>
        /// Gets or Sets the uri of parent resource.
        /// </summary>
        public string ParentUri { get; set; }

        /// <summary>
        /// Gets or Sets the uri of current resource.
        /// </summary>
        public string Uri { get; set; }

        public string SuppressedParent { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Gets the ADC's Resource item's Metadata.
        /// </summary>
        public MetaDataTypes MetaDataType
        {
            get
            {
                MetaDataTypes type;
                // When Type fails to parse, type keeps the enum's default value instead of
                // throwing.
                Enum.TryParse(Type, true, out type);

                // A collection whose Type parses as StdFile is reported as a Folder.
                if (type == MetaDataTypes.StdFile && this.IsCollection)
                {
                    type = MetaDataTypes.Folder;
                }

                return type;
            }
        }

        public Resource Clone()
        {
            // Shallow copy: the clone shares the same PropertyBag instance with the original.
            return (Resource)this.MemberwiseClone();
        }

        #endregion Methods
    }
}
