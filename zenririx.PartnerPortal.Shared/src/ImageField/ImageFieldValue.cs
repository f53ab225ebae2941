using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace zenririx.PartnerPortal.Shared.ImageField
{
    /// <summary>
    /// Wraps the JSON value of a SharePoint image field as a dictionary, so keys this class does
    /// not know are kept when it is serialized again.
    /// </summary>
    public class ImageFieldValue
    {
        private Dictionary<string, object> m_dict;
        private const string ITEMID_TOKEN = "{ITEMID_TOKEN}";
        //http://msdn.microsoft.com/en-us/library/office/jj220476.aspx - field data format
        // {"serverRelativeUrl":"/Lists/ImageFieldTestList/Attachments/1/0-dlp-prod-us-a-172bd788118848dbb1c402b2038ddd91b16457ce-20130604-085821-000910.png","id":"8ef7b65d-df3f-456d-83d8-57b86eb2ad88","fileName":"0-dlp-prod-us-a-172bd788118848dbb1c402b2038ddd91b16457ce-20130604-085821-000910.png"}
        public ImageFieldValue(string json)
        {
            // Invalid JSON throws here. The JSON literal "null" leaves the dictionary null, and
            // every property access then fails.
            m_dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
        }

        public override string ToString()
        {
            return Url;
        }


        public string ServerRelativeUrl
        {
            set { SetPropertyValue("serverRelativeUrl", value); }
            get { return GetPropertyValue("serverRelativeUrl"); }
        }


        public string ServerUrl
        {
            set { SetPropertyValue("serverUrl", value); }
            get { return GetPropertyValue("serverUrl"); }
        }


        public string FileName
        {
            set { SetPropertyValue("fileName", value); }
            get { return GetPropertyValue("fileName"); }
        }

        public string Url
        {
            get
            {
                if (!string.IsNullOrEmpty(ServerUrl))
                    return ServerUrl + ServerRelativeUrl;
                else
                    return ServerRelativeUrl;
            }
        }

        public string FileId
        {
            set { SetPropertyValue("id", value); }
            get { return GetPropertyValue("id"); }
        }

        private const string IMAGE_ATTACHMENTS_FILENAME_PART = "Reserved_ImageAttachment_";


        /// <summary>
        /// Sets the ID of the file based on the FileId
        /// </summary>
        /// <param name="fileUniqueId">The ID for the file</param>
        public void SetFileId(Guid fileUniqueId)
        {
            // "D" format is the hyphenated form without braces, for example
            // "8ef7b65d-df3f-456d-83d8-57b86eb2ad88".
            FileId = fileUniqueId.ToString("D").ToString();
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(m_dict);
        }

        /// <summary>
        /// If the instance is not associated with a uploaded image and it is an image attachment file type this method builds a valid server relative url.
        /// </summary>
        /// <param name="listRelativeUrl">List relative url where images are supposed to be uploaded to.</param>
        public void EnsureServerRelativeUrl(string listRelativeUrl)
        {
            // For listRelativeUrl "/Lists/Imgs" and FileName "Reserved_ImageAttachment_x.png", the
            // result is "/Lists/Imgs/Attachments/{ITEMID_TOKEN}/Reserved_ImageAttachment_x.png".
            // The token stays until EnsureItemIdInUrl runs.
            if (string.IsNullOrEmpty(ServerRelativeUrl)
                && IsImageAttachment())
            {
                //PS: alwasys give the itemId for the existing item because the .NET client framework will upload the image attachment to the Attachment folder.
                string fileRelativeUrl = ITEMID_TOKEN + "/" + FileName;

                string attachmentsPhysicalRelativeUrl = "Attachments/" + fileRelativeUrl;
                ServerRelativeUrl = listRelativeUrl + "/" + attachmentsPhysicalRelativeUrl;
            }
        }

        /// <summary>
        /// If the server relative url of an image attachment still holds the item id token, this method replaces it with the given item id.
        /// </summary>
        /// <param name="itemId">The id of the item the image attachment belongs to.</param>
        public void EnsureItemIdInUrl(int itemId)
        {
            if (!string.IsNullOrEmpty(ServerRelativeUrl) && ServerRelativeUrl.IndexOf(ITEMID_TOKEN, StringComparison.OrdinalIgnoreCase) != -1
                && IsImageAttachment())
            {
                // Replace is case sensitive, while the IndexOf check above ignores case, so a
                // token in different casing passes the check but is left in place.
                ServerRelativeUrl = ServerRelativeUrl.Replace(ITEMID_TOKEN, itemId.ToString());
            }
        }


        private bool IsImageAttachment()
        {
            // A file is treated as an image attachment only by the reserved marker anywhere in its
            // name, compared without regard to case.
            return
                    !string.IsNullOrEmpty(FileName)
                    && FileName.IndexOf(IMAGE_ATTACHMENTS_FILENAME_PART, StringComparison.OrdinalIgnoreCase) != -1;
        }

        private void SetPropertyValue(string propName, string propValue)
        {
            m_dict[propName] = propValue;
        }

        private string GetPropertyValue(string propName)
        {
            // A missing key or a null value both read as an empty string, never null.
            string res = "";
            object val;
            if (m_dict.TryGetValue(propName, out val))
            {
                if (val != null)
                    res = val.ToString();
            }

            return res;
        }

    }
}
