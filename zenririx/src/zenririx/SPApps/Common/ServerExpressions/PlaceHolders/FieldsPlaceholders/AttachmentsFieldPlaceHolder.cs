using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using zenririx.CSOM.Normalizers;
using zenririx.SPApps.Common.ServerExpressions.FieldsInfo;
using zenririx.SPApps.Common.ServerUtilities.Urls;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.FieldsPlaceholders
{
    #region AttachmentsFieldPlaceHolder

    /// <summary>
    /// Плейсхолдер-переменная для вложений
    /// </summary>
    [SPFieldValueType("Attachments")]
    public class AttachmentsFieldPlaceHolder : FieldPlaceHolderContext
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="key">ключ</param>
        /// <param name="fieldInfo">информация о поле</param>
        public AttachmentsFieldPlaceHolder(string key, FieldInfo fieldInfo) : base(key, fieldInfo)
        {
        }

        /// <summary>
        /// Url вложения
        /// </summary>
        [PlaceHolderContextDefinition("Url", Key = "Url")]
        public object AttachmentUrl
        {
            get
            {
                // The attachments must already be in the data source, put there by PrepareData;
                // otherwise reading this property throws.
                var attachments = GetAttachments(dataSource);
                if (attachments == null)
                {
                    throw new Exception("Field " + Key + " doesn't have loaded attachments.");
                }

                var urlForHelper = UrlsHelper.GetHostUrl(dataSource.WebUrl);

                var attachmentsUrls = attachments.Select(att => urlForHelper + att.ServerRelativeUrl).ToList();
                return new AttachmentsUrlValue(attachmentsUrls);
            }
        }

        /// <summary>
        /// Url вложения на сервере
        /// </summary>
        [PlaceHolderContextDefinition("ServerRelativeUrl", Key = "ServerRelativeUrl")]
        public object AttachmentServerRelativeUrl
        {
            get
            {
                var attachments = GetAttachments(dataSource);

                if (attachments == null)
                {
                    throw new Exception("Field " + Key + " doesn't have loaded attachments.");
                }

                var attachmentsUrls = attachments.Select(att => att.ServerRelativeUrl).ToList();
                return new AttachmentsUrlValue(attachmentsUrls);
            }
        }

        /// <summary>
        /// Проверка на пустое значение
        /// </summary>
        public override object IsEmpty
        {
            get
            {
                if (dataSource == null || GetAttachments(dataSource) == null)
                {
                    // Without a data source or loaded attachments the files cannot be read, so the field value is
                    // used as a has-attachments flag: true or "True" means not empty.
                    if (FieldValue is bool)
                    {
                        return !(bool)FieldValue;
                    }
                    if (FieldValue != null && bool.TryParse(FieldValue.ToString(), out bool res))
                    {
                        return !res;
                    }
                    return base.IsEmpty;
                }
                var attachments = GetAttachments(dataSource);
                // Loaded attachments decide emptiness by their count.
                return attachments == null || attachments.Count == 0;
            }
        }

        /// <summary>
        /// Method to prepare data before calculating the expression
        /// </summary>
        /// <param name="context">Contextual context</param>
        /// <param name="dataSource">Data source</param>
        /// <param name="placeHoldersProvider">Tag Variable Context Provider</param>
        /// <returns></returns>
        public override bool PrepareData(ClientContext context, ExpressionDataSource dataSource, PlaceHoldersContextsProvider placeHoldersProvider)
        {
            var retVal = base.PrepareData(context, dataSource, placeHoldersProvider);

            // Only suffixed keys such as "Attachments_Url" load the files; the bare attachments
            // placeholder does not need them.
            if (!string.IsNullOrEmpty(Key) && -1 != Key.IndexOf("_"))
            {
                var attachments = GetAttachments(dataSource);
                // Attachments already stored for this key, loaded by another placeholder, are
                // reused so the server is not asked twice.
                if (attachments == null || !attachments.AreItemsAvailable)
                {
                    var blankGuid = Guid.Empty;
                    if (blankGuid.Equals(dataSource.ListId))
                    {
                        throw new Exception("Field " + Key + " cannot be loaded without valid list id");
                    }

                    // The list and item ids are checked before they are used in a query, since an
                    // empty list id or non-positive item id cannot locate the item.
                    var list = context.Web.Lists.GetById(dataSource.ListId);
                    if (0 >= dataSource.ItemId)
                    {
                        throw new Exception("Field " + Key + " cannot be loaded without item id");
                    }

                    attachments = list.GetItemById(dataSource.ItemId).AttachmentFiles;
                    // Load only queues the request; the collection is filled when the caller runs
                    // the query, and returning true signals that a query is pending.
                    context.Load(attachments);
                    SetAttachments(dataSource, attachments);
                    retVal = true;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Gets attachments from data source
        /// </summary>
        /// <param name="dataSource">Data source</param>
        /// <returns>Attachment collection</returns>
        private AttachmentCollection GetAttachments(ExpressionDataSource dataSource)
        {
            if (dataSource == null)
            {
                return null;
            }
            dataSource.ItemRelatedData.TryGetValue(GetAttachmentsKey(), out object retVal);
            return retVal as AttachmentCollection;
        }

        /// <summary>
        /// Sets attachments
        /// </summary>
        /// <param name="dataSource">data source</param>
        /// <param name="attachments">attachment collection</param>
        private void SetAttachments(ExpressionDataSource dataSource, AttachmentCollection attachments)
        {
            dataSource.ItemRelatedData[GetAttachmentsKey()] = attachments;
        }

        /// <summary>
        /// Gets key for attachments of the item
        /// </summary>
        /// <returns>Key for attachments of the item.</returns>
        private string GetAttachmentsKey()
        {
            // The key comes from the full placeholder key, so "Att_Url" and
            // "Att_ServerRelativeUrl" store under different entries.
            return (Key + "_attachments").ToLower();
        }

        /// <summary>
        /// List of attachment urls
        /// </summary>
        public class AttachmentsUrlValue : List<string>
        {
            /// <summary>
            /// Simple constructor
            /// </summary>
            public AttachmentsUrlValue() { }
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="arr">all attachments chained</param>
            public AttachmentsUrlValue(IEnumerable<string> arr) : base(arr) { }
            /// <summary>
            /// ToString() override to return the proper values.
            /// </summary>
            /// <returns>Chained urls of attachments</returns>
            public override string ToString()
            {
                // Joined with commas and no spaces, e.g. two URLs give "u1,u2", which is the form
                // expressions see as text.
                return string.Join(",", this);
            }
        }
    }
    #endregion
}
