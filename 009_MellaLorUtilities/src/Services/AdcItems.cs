using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace MellaLor.Utilities.Services
{
    public class ContentAttributes
    {
        public DateTime LastWriteTime;
    }

    /// <summary>
    /// This class contains information related to 
    /// the metadata of all the folders and files
    /// in either an ADC or a SOL institution. The
    /// class provides a generic implementation that
    /// would suite the requirements of both either.
    /// </summary>
    [Serializable]
    public class FolderContentMetaData
    {
        /// <summary>
        /// A list of all the files that were present in the 
        /// the folder being inspected
        /// </summary>
        public List<AdcFile> Files { get; set; }

        /// <summary>
        /// A list of all the folders that were present in the 
        /// the folder being inspected
        /// </summary>
        public List<AdcFolder> Folders { get; set; }

        /// <summary>
        /// A list of all the emails that were present in the 
        /// the folder being inspected
        /// </summary>
        public List<AdcEmail> Emails { get; set; }

        public String ResourceUri { get; set; }

        public String ResourcePath { get; set; }

        public FolderContentMetaData()
        {
            Files = new List<AdcFile>();
            Folders = new List<AdcFolder>();
            Emails = new List<AdcEmail>();
        }
    }

    /// <summary>
    /// Contains details related to an ADC item. An 
    /// item would adhere to the format of the ADC 
    /// resource item from the resource tree that
    /// would've been returned by the sender.
    /// </summary>
    [Serializable]
    public class AdcItem
    {
        public String Name { get; set; }

        public DateTime LastModifiedTime { get; set; }

        public DateTime CreateTime { get; set; }

        public String Permissions { get; set; }

        public MetaDataTypes Type { get; set; }

        public FileAttributes Attributes { get; set; }

        public String ResourceRawURI { get; set; }

        public String ResourceURI { get; set; }

        public string SuppressedParent { get; set; }

        public AdcItem()
        {
            SuppressedParent = string.Empty;
        }

        /// <summary>
        /// Returns null for non-collections without building an item.
        /// </summary>
        public static AdcFolder CreateAdcFolder(Resource res)
        {
            if (!res.IsCollection)
            {
                return null;
            }
            return CreateAdcItem(res) as AdcFolder;
        }

        /// <summary>
        /// Returns null for any non-collection whose type is neither Email nor StdFile, so callers
        /// must expect null.
        /// </summary>
        public static AdcItem CreateAdcItem(Resource res)
        {
            // Converting the properties from the resource item to return class' value
            string createDate = res.Properties.PropOrNull("originalcreationdate");
            if (string.IsNullOrWhiteSpace(createDate))
            {
                createDate = res.Properties.PropOrNull("creationdate");
            }

            DateTime CreateTime = Helpers.ADCConversions.ParseDateTime(createDate);

            string modifiedDate = res.Properties.PropOrNull("originalmodificationdate");
            if (string.IsNullOrWhiteSpace(modifiedDate))
            {
                modifiedDate = res.Properties.PropOrNull("getlastmodified");
            }
            DateTime LastModifiedTime = Helpers.ADCConversions.ParseDateTime(modifiedDate);
            if (res.IsCollection)
            {
                // Folders always get the permission string "rwmd"; a folder counts as connected
                // unless its ClientDisconnected property is exactly "true".
                return new AdcFolder
                {
                    CreateTime = CreateTime,

                    LastModifiedTime = LastModifiedTime,

                    Name = res.DisplayName,

                    Permissions = "rwmd",

                    Type = res.MetaDataType,

                    ResourceRawURI = res.RawUrl,

                    ResourceURI =  res.Uri,

                    IsConnected = res.Properties.PropOrNull("ClientDisconnected") != "true",
                    SuppressedParent = res.SuppressedParent
                };
            }
            else
            {
                if (res.MetaDataType == MetaDataTypes.Email)
                {
                    return new AdcEmail
                    {
                        Subject = res.Properties.PropOrNull("emailsubject"),

                        Sender = res.Properties.PropOrNull("emailfrom"),

                        Receiver = res.Properties.PropOrNull("emailto"),

                        Guid = System.Guid.NewGuid().ToString(),

                        To = res.Properties.PropOrNull("emailto"),

                        From = res.Properties.PropOrNull("emailfrom"),

                        Text = res.Properties.PropOrNull("displayname"),

                        Description = res.Properties.PropOrNull("documenttype"),

                        Unread = res.Properties.PropOrNull("emailunread"),

                        CreateTime = CreateTime,

                        LastModifiedTime = LastModifiedTime,

                        Name = res.DisplayName,

                        Size = long.Parse(res.Properties.PropOrNull("getcontentlength")),

                        Permissions = "rwmd",

                        Type = MetaDataTypes.Email,

                        ResourceURI = res.Uri,

                        ResourceRawURI = res.RawUrl,
                        SuppressedParent = res.SuppressedParent,
                        VersionHistoryUri = res.Properties.PropOrNull("versionHistoryUri")
                    };
                }
                else if (res.MetaDataType == MetaDataTypes.StdFile)
                {
                    // Plain files get "rwm" while emails and folders get "rwmd".
                    return new AdcFile
                    {
                        CreateTime = CreateTime,

                        LastModifiedTime = LastModifiedTime,

                        Name = res.DisplayName,

                        Size = long.Parse(res.Properties.PropOrNull("getcontentlength")),

                        Permissions = "rwm",

                        Type = MetaDataTypes.StdFile,

                        ResourceURI = res.Uri,

                        ResourceRawURI = res.RawUrl,
                        SuppressedParent = res.SuppressedParent,
                        VersionHistoryUri = res.Properties.PropOrNull("versionHistoryUri")
                    };
                }
            }
            return null;
        }
    }

    /// <summary>
    /// A Class to encapsulate the ADC File item. It 
    /// would've preferably been to make a direct to instance
    /// of the <see cref="Resource"/> class, but this 
    /// implementation is more effective in the sense that 
    /// it also has additional XML serialization.
    /// 
    /// <remarks>
    /// Do be aware that the xml Serializer class
    /// might fail to serialize/deserialize the member 
    /// datatpe <see cref="DateTime"/> hence expect
    /// XML serialization exceptions.
    /// </remarks>
    /// </summary>
    [XmlInclude(typeof(AdcEmail))]
    public class AdcFile : AdcItem
    {
        #region Constructor

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public AdcFile()
        {
            // Attributes is set here so XML-deserialized files also report Normal without the
            // value being stored.
            Attributes = FileAttributes.Normal;
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets or Sets the Size of ADC File.
        /// </summary>
        public Int64 Size { get; set; }

        /// <summary>
        /// Gets or Sets the data of ADC File.
        /// </summary>
        public String Data { get; set; }

        public string VersionHistoryUri { get; set; }

        #endregion Properties
    }

    /// <summary>
    /// Class version of File Base Class that encapsulates the ADC email 
    /// file item.
    /// 
    /// <remarks>
    /// Do be aware that the xml Serializer class
    /// might fail to serialize/deserialize the member 
    /// datatpe <see cref="DateTime"/> hence expect
    /// XML serialization exceptions.
    /// </remarks>
    /// </summary>
    [Serializable]
    public class AdcEmail : AdcFile
    {
        #region Properties

        /// <summary>
        /// Gets or sets the value of an Email's Subject Line.
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// Gets or sets sender of an email.
        /// </summary>
        public string Sender { get; set; }

        /// <summary>
        /// Gets or Sets the list of all the recievers of the email.
        /// </summary>
        public string Receiver { get; set; }

        /// <summary>
        /// Gets or Sets the Email Guid
        /// </summary>
        public string Guid { get; set; }

        public string To { get; set; }

        public string From { get; set; }

        public string Text { get; set; }

        public string Description { get; set; }

        public string Unread { get; set; }

        #endregion Properties
    }

    /// <summary>
    /// A Class that encapsulates the ADC Folder item. It
    /// would've preferably been to make a direct to instance
    /// of the <see cref="Resource"/> class, but this 
    /// implementation is more effective in the sense that 
    /// it also has additional XML serialization.
    /// </summary>
    [Serializable]
    public class AdcFolder : AdcItem
    {
        #region Constructor

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public AdcFolder()
        {
            // Folders carry both Directory and Normal, which is how they differ from files by
            // attributes alone.
            Attributes = System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal;
        }

        /// <summary>
        /// Gets or Sets folder connection status to replictor.
        /// </summary>
        public bool IsConnected { get; set; }

        #endregion Constructor
    }
}
