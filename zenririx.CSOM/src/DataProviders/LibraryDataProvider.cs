/*
 * Creates and looks up document libraries on the provider's web. EnsureLibrary queues the library
 * and its fields, then returns a lookup by title, and the caller must execute the context for any
 * of it to take effect.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;

namespace zenririx.CSOM.DataProviders
{
    public class LibraryDataProvider : BaseDataProvider
    {
        public LibraryDataProvider(ClientContext context) : base(context)
        {
        }

        public List EnsureLibrary(DataObjects.LibraryCreationData creationData)
        {
            using (new ExceptionHandlingScope(Context).StartScope())
            {

                ListCreationInformation creationInformation = new ListCreationInformation
                {
                    TemplateType = (int)ListTemplateType.DocumentLibrary,
                    Title = creationData.Title,
                };

                // The new list object is used straight away to add fields, before anything has
                // been executed.
                List list = Web.Lists.Add(creationInformation);


                // Field names are escaped for the field XML; field types are put straight into it,
                // so a quote inside a type breaks the markup.
                foreach (var fieldCreationData in creationData.FieldCreationData)
                {
                    // Passing true adds each field to the default view.
                    list.Fields.AddFieldAsXml($"<Field DisplayName='{System.Security.SecurityElement.Escape(fieldCreationData.Name)}' Type='{fieldCreationData.Type}' />", true, AddFieldOptions.DefaultValue);
                }
            }

            // The library is fetched again by title instead of returning the added list object, so
            // the result resolves by name when the context executes.
            return GetByTitle(creationData.Title);
        }

        public List GetByTitle(string title)
        {
            return Web.Lists.GetByTitle(title);
        }

        public List EnsureSiteAssetsLibrary()
        {
            return Web.Lists.EnsureSiteAssetsLibrary();
        }
    }
}
