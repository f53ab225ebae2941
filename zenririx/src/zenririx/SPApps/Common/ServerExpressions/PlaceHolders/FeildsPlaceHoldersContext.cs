/*
 * Builds the Fields placeholder tree for a context. BuildPlaceHolderDefinitions reads the
 * context's fields and lets FieldsManager prepare the list to offer. It keys every field by
 * internal name and uses two factories over that map: one builds each field's definition, the
 * other builds a placeholder that adds the field's own child definitions. The collected entries
 * are finally sorted by display name.
 */
using Microsoft.SharePoint.Client;
using OfficeDevPnP.Core.Extensions;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.PlaceHoldersV2.Factories;
using zenririx.SPApps.Common.ServerUtilities.Helpers;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using FieldsInfo = zenririx.SPApps.Common.ServerExpressions.FieldsInfo;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders
{
    [PlaceHolderContextDefinition("Fields", Group = PlaceholderGroup.GettingValuesFromContext,
       ExpandedByDefault = true, AcceleratorsToUseIn = ExpressionAcceleratorType.All,
       SortOrder = 10)]
    public class FeildsPlaceHoldersContext : PlaceHolderContext
    {
        /// <summary>
        /// Created once per instance in the constructor and reused for every build.
        /// </summary>
        FieldsManager fieldsManager;
        public FeildsPlaceHoldersContext()
        {
            fieldsManager = new FieldsManager();
        }

        public override void BuildPlaceHolderDefinitions(PlaceholderDefinition definition, PlaceHolderContextData contextData, Dictionary<Type, List<PlaceHolderContextDefinitionAttribute>> allContextAttributes)
        {
            // The full field list feeds the dictionary below. Only the prepared list decides which
            // fields get entries, while both factories can still resolve any field by internal
            // name.
            var fields = contextData.GetFeilds().ToList();
            var preparedFields = fieldsManager.PrepareFields(fields);
            // The fields are keyed by internal name. Two fields with the same internal name make
            // ToDictionary throw. Lookups are described as LookupFieldInfo, which their placeholder
            // and definition need.
            var fieldsDictionary = fields.AsEnumerable().ToDictionary(x => x.InternalName, y => FieldsInfo.FieldsInfoProvider.CreateFromSPField(y));

            FieldsPlaceHoldersFactory fieldsPlaceholdersFactory = new FieldsPlaceHoldersFactory(fieldsDictionary);
            FieldsPlaceHoldersDefinitionsFactory fieldsPlacholdersDefinitionFactory = new FieldsPlaceHoldersDefinitionsFactory(fieldsDictionary, contextData);
            foreach (var item in preparedFields)
            {
                // A field the definitions factory returns null for is skipped entirely, and no
                // placeholder context is created for it.
                var placeHolder = fieldsPlacholdersDefinitionFactory.CreatePlaceHolderDefinition(item.InternalName);
                if (placeHolder != null)
                {
                    definition.PlaceHolders.Add(placeHolder);

                    var placeholderContext = fieldsPlaceholdersFactory.CreatePlaceHolder(item.InternalName);
                    // Each field's placeholder context fills its own definition, so any nested
                    // entries are added beneath that field rather than at this level.
                    placeholderContext.BuildPlaceHolderDefinitions(placeHolder, contextData, allContextAttributes);
                 }
            }
            // Sorts the whole list, including any entries already in the definition before this
            // method ran, and replaces it with a new list.
            definition.PlaceHolders = definition.PlaceHolders.OrderBy(x => x.DisplayName).ToList();
        }
    }
}
