/*
 * Turns an ActionTypes value into a fresh action data object through a single switch in GetAction.
 * For five branch and scope values the result is the BaseActionData base type itself; every other
 * handled value gets its own subclass. The factory keeps no fields, so calls can come in any order
 * and from any number of callers. The results are of the BaseActionData type that
 * ActionsExecutor.ProceedItemActionsExecutionAsync receives in its list of actions to run. An enum
 * value with no case stops the call with an exception instead of yielding a default object.
 */
using System;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerActions.Models;
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerActions.Actions.AddListItem;
using zenririx.SPApps.Common.ServerActions.Actions.AddPnPFolderPermissions;
using zenririx.SPApps.Common.ServerActions.Actions.DeleteListItem;
using zenririx.SPApps.Common.ServerActions.Actions.UpdateListItem;
using zenririx.SPApps.Common.ServerActions.Actions.SendMail;
using zenririx.SPApps.Common.ServerActions.Actions.UnarchiveItem;
using zenririx.SPApps.Common.ServerActions.Actions.Condition;
using zenririx.SPApps.Common.ServerActions.Actions.TerminateFlow;
using zenririx.SPApps.Common.ServerActions.Actions.LoopForeach;
using zenririx.SPApps.Common.ServerActions.Actions.CreateFolder;
using zenririx.SPApps.Common.ServerActions.Actions.SetVariable;
using zenririx.SPApps.Common.ServerActions.Actions.GetItems;
using zenririx.SPApps.Common.ServerActions.Actions.MoveDocument;
using zenririx.SPApps.Common.ServerActions.Actions.CopyFolder;
using zenririx.SPApps.Common.ServerActions.Actions.Korto.Record.GetRecord;
using zenririx.SPApps.Common.ServerActions.Actions.Korto.Record.DeleteRecord;
using zenririx.SPApps.Common.ServerActions.Actions.Korto.Record.UploadRecord;
using zenririx.SPApps.Common.ServerActions.Actions.InitializeVariables;
using zenririx.SPApps.Common.ServerActions.Actions.GetUserProfile;
using zenririx.SPApps.Common.ServerActions.Actions.HTTPRequest;
using zenririx.SPApps.Common.ServerActions.Actions.HTTPRequestFiles;
using zenririx.SPApps.Common.ServerActions.Actions.Korto.Tag.CreateFieldTagDefinition;
using zenririx.SPApps.Common.ServerActions.Actions.Korto.Tag.GetTagDefinition;
using zenririx.SPApps.Common.ServerActions.Actions.Korto.RecordTags.AddFieldTagToRecord;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateQRCode;
using zenririx.SPApps.Common.ServerActions.Actions.InsertToPdf.InsertImageToPdf;
using zenririx.SPApps.Common.ServerActions.Actions.GetImageData;
using zenririx.SPApps.Common.ServerActions.Actions.ResizeImage;
using zenririx.SPApps.Common.ServerActions.Actions.StartPowerAutomateFlow;
using zenririx.SPApps.Common.ServerActions.Actions.GetUserSPGroups;
using zenririx.SPApps.Common.ServerActions.Actions.SetFolderColor;
using zenririx.SPApps.Common.ServerActions.Actions.GetSiteAssociatedGroups;
using zenririx.SPApps.Common.ServerActions.Actions.SetPermissionLevel;
using zenririx.SPApps.Common.ServerActions.Actions.AddSPGroupMembers;
using zenririx.SPApps.Common.ServerActions.Actions.RemoveSPGroupMembers;
using zenririx.SPApps.Common.ServerActions.Actions.InsertToPdf.InsertRichTextToPdf;
using zenririx.SPApps.Common.ServerActions.Actions.InitializeHttpTrigger;
using zenririx.SPApps.Common.ServerActions.Actions.StoreFile;
using zenririx.SPApps.Common.ServerActions.Actions.Permissions.ResetItemPermissions;
using zenririx.SPApps.Common.ServerActions.Actions.Permissions.BreakItemPermissions;
using zenririx.SPApps.Common.ServerActions.Actions.Permissions.AddItemPermissions;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateArchive;
using zenririx.SPApps.Common.ServerActions.Actions.SendMailV2;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument;
using zenririx.SPApps.Common.ServerActions.Actions.ConvertToPDF;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel;
using zenririx.SPApps.Common.ServerActions.Actions.MergePdfDocuments;
using zenririx.SPApps.Common.ServerActions.Actions.AddPropertyBagValue;
using zenririx.SPApps.Common.ServerActions.Actions.AddUsersToSite;
using zenririx.SPApps.Common.ServerActions.Actions.AddSecureDomains;
using zenririx.SPApps.Common.ServerActions.Actions.External.Ox.AddOxProjectMember;
using zenririx.SPApps.Common.ServerActions.Actions.External.Ox.AddOxProjectSubcontractor;
using zenririx.SPApps.Common.ServerActions.Actions.External.Ox.DuplicateOxProject;
using zenririx.SPApps.Common.ServerActions.Actions.AppendToField;

namespace zenririx.SPApps.Common.ServerActions
{

    /// <summary>
    /// Maps each ActionTypes value to a new, empty action data object of the matching type, for the
    /// caller to fill. The class holds no state, so one instance can serve any number of calls.
    /// </summary>
    public class ActionsFactory
    {
        /// <summary>
        /// Parameterless and empty, so a factory can be made with new ActionsFactory() without any
        /// setup or dependencies. Making several instances changes nothing about what GetAction
        /// returns.
        /// </summary>
        public ActionsFactory()
        {

        }

        /// <summary>
        /// Returns a new instance on every call and never returns null. Two calls with the same
        /// type never share an object, so filling one action cannot change another.
        /// </summary>
        public BaseActionData GetAction(ActionTypes actionType)
        {
            // The try covers only the switch. The one exception the switch raises on its own is
            // the default case's, but an exception from a data class constructor would pass
            // through the same catch.
            try
            {

                // C# rejects duplicate case labels at compile time, so each ActionTypes member
                // maps to only one data type here, and the order of the cases has no effect on
                // which one is picked. A new action type becomes creatable only once its enum
                // member has a case here that returns its data class; without one, GetAction
                // reaches the default and throws.
                switch (actionType)
                {
                    // Every case returns at once, so none falls through into the next. A result is
                    // shared only by stacked labels with no code between them, as for the
                    // condition branch and scope section values further down.
                    case ActionTypes.ADD_LIST_ITEM:
                        return new AddListItemActionData();
                    case ActionTypes.UPDATE_LIST_ITEM:
                        return new UpdateListItemActionData();
                    case ActionTypes.DELETE_LIST_ITEM:
                        return new DeleteListItemActionData();
                    case ActionTypes.SEND_MAIL:
                        return new SendMailActionData();
                    // The two mail types are distinct values and create distinct data types, so a
                    // stored flow keeps the type it was saved with.
                    case ActionTypes.SEND_MAIL_V2:
                        return new SendMailV2ActionData();
                    case ActionTypes.HTTP_REQUESTS:
                        return new HTTPRequestActionData();
                    case ActionTypes.HTTP_REQUESTS_FILES:
                        return new HTTPRequestFilesActionData();
                    case ActionTypes.UNARCHIVE_LIST_ITEM:
                        return new UnarchiveItemActionData();
                    case ActionTypes.CONDITION:
                        return new ConditionActionData();
                    // The yes and no branches of a condition carry no settings of their own and
                    // are created as the plain base type.
                    case ActionTypes.IF_YES:
                    case ActionTypes.IF_NO:
                        // Example: GetAction(ActionTypes.IF_YES) and GetAction(ActionTypes.IF_NO)
                        // each give a separate object whose runtime type is exactly
                        // BaseActionData. A check such as result is ConditionActionData is false
                        // for both, and the two cannot be told apart by their type alone.
                        return new BaseActionData();
                    case ActionTypes.SCOPE:
                        return new ScopeActionData();
                    // The sections of a scope (its actions and its success and failure parts) are
                    // likewise created as the plain base type; only SCOPE itself has a dedicated
                    // type.
                    case ActionTypes.SCOPE_ACTIONS:
                    case ActionTypes.SCOPE_IS_SUCCESSFUL:
                    case ActionTypes.SCOPE_HAS_FAILED:
                        // With these three and the two condition branches, five ActionTypes values
                        // share BaseActionData. Every other case in this switch names a different
                        // data class.
                        return new BaseActionData();
                    case ActionTypes.TERMINATE_FLOW:
                        return new TerminateFlowActionData();
                    case ActionTypes.LOOP_FOREACH:
                        return new LoopForeachActionData();
                    case ActionTypes.CREATE_FOLDER:
                        return new CreateFolderActionData();
                    case ActionTypes.SET_VARIABLE:
                        return new SetVariableActionData();
                    case ActionTypes.GET_ITEMS:
                        return new GetItemsActionData();
                    case ActionTypes.MOVE_DOCUMENT:
                        return new MoveDocumentActionData();
                    case ActionTypes.COPY_DOCUMENT:
                        // Fully qualified because its namespace is not imported at the top of this
                        // file; the same applies to the Autodesk and StopSharingItem cases below.
                        return new Actions.CopyDocument.CopyDocumentActionData();
                    case ActionTypes.COPY_FOLDER:
                        return new CopyFolderActionData();
                    // INITALIZE_VARIABLES and SET_VARIABLE map to different classes, so
                    // initializing variables and setting a variable never share a settings object
                    // type.
                    case ActionTypes.INITALIZE_VARIABLES:
                        return new InitializeVariablesActionData();
                    // The three permission cases give three separate data types, so a reset, a
                    // break and an add of item permissions each get their own settings object.
                    case ActionTypes.RESET_ITEM_PERMISSIONS:
                        return new ResetItemPermissionsActionData();
                    case ActionTypes.BREAK_ITEM_PERMISSIONS:
                        return new BreakItemPermissionsActionData();
                    case ActionTypes.ADD_ITEM_PERMISSIONS:
                        return new AddItemPermissionsActionData();
                    // The six KORTO cases map tag, record and record-tag operations to six
                    // different data classes, one per enum member.
                    case ActionTypes.KORTO_TAG_CREATEFIELDTAG:
                        return new CreateFieldTagDefinitionActionData();
                    case ActionTypes.KORTO_TAG_GETTAG:
                        return new GetTagDefinitionActionData();
                    case ActionTypes.KORTO_RECORD_UPLOAD:
                        return new UploadRecordActionData();
                    case ActionTypes.KORTO_RECORD_GET:
                        return new GetRecordActionData();
                    case ActionTypes.KORTO_RECORD_DELETE:
                        return new DeleteRecordActionData();
                    case ActionTypes.KORTO_RECORDTAGS_ADDFIELDTAG:
                        return new AddFieldTagToRecordActionData();
                    case ActionTypes.USER_PROFILE_GET:
                        return new GetUserProfileActionData();
                    case ActionTypes.GENERATE_QR_CODE:
                        return new GenerateQRCodeActionData();
                    case ActionTypes.INSERT_IMAGE_TO_PDF:
                        return new InsertImageToPdfActionData();
                    // The case labels must match the ActionTypes members exactly as they are
                    // declared, including their spelling and casing.
                    case ActionTypes.zenririxDocumentGenerator_Action:
                        return new GenerateDocumentActionData();
                    case ActionTypes.COVERT_TO_PDF:
                        return new ConvertToPDFActionData();
                    case ActionTypes.IMAGE_DATA_GET:
                        return new GetImageDataActionData();
                    case ActionTypes.IMAGE_RESIZE:
                        return new ResizeImageActionData();
                    case ActionTypes.UPLOAD_FILE_TO_AUTODESK:
                        return new Actions.Autodesk.UploadFileToAutodeskActionData();
                    case ActionTypes.STOP_SHARING_ITEM:
                        return new Actions.StopSharingItem.StopSharingItemActionData();
                    case ActionTypes.START_POWER_AUTOMATE_FLOW:
                        return new StartPowerAutomateFlowActionData();
                    case ActionTypes.USER_SP_GROUPS_GET:
                        return new GetUserSPGroupsActionData();
                    case ActionTypes.SET_FOLDER_COLOR:
                        return new SetFolderColorActionData();
                    case ActionTypes.SET_PERMISSION_LEVEL:
                        return new SetPermissionLevelActionData();
                    case ActionTypes.ADD_SP_GROUP_MEMBERS:
                        return new AddSPGroupMembersActionData();
                    case ActionTypes.REMOVE_SP_GROUP_MEMBERS:
                        return new RemoveSPGroupMembersActionData();
                    case ActionTypes.SITE_ASSOCIATED_GROUPS_GET:
                        return new GetSiteAssociatedGroupsActionData();
                    case ActionTypes.INSERT_RICHTEXT_TO_PDF:
                        return new InsertRichTextToPdfActionData();
                    // Here the enum member name and the class name differ, so searching for one
                    // will not turn up the other. The same holds for USER_PROFILE_GET,
                    // COVERT_TO_PDF and zenririxDocumentGenerator_Action above.
                    case ActionTypes.HTTP_TRIGGER:
                        return new InitializeHttpTriggerActionData();
                    case ActionTypes.STORE_FILE:
                        return new StoreFileActionData();
                    case ActionTypes.GENERATE_ARCHIVE:
                        return new GenerateArchiveActionData();
                    case ActionTypes.zenririxExcelGenerator_Action:
                        return new GenerateExcelActionData();
                    case ActionTypes.MERGE_PDF_DOCUMENTS:
                        return new MergePdfDocumentsActionData();
                    case ActionTypes.ADD_PROPERTY_BAG_VALUE:
                        return new AddPropertyBagValueActionData();
                    case ActionTypes.USERS_ADD_TO_SITE:
                        return new AddUsersToSiteActionData();
                    case ActionTypes.ADD_SECURE_DOMAINS:
                        return new AddSecureDomainsActionData();
                    case ActionTypes.OX_PROJECT_MEMBER_ADD:
                        return new AddOxProjectMemberActionData();
                    case ActionTypes.OX_PROJECT_DUPLICATE:
                        return new DuplicateOxProjectActionData();
                    case ActionTypes.OX_PROJECT_SUBCONTRACTOR_ADD:
                        return new AddOxProjectSubcontractorActionData();
                    // The two types that api/actions/runtestaction runs on an item.
                    case ActionTypes.AppendToChoiceFieldAction:
                        return new AppendToChoiceFieldActionData();
                    case ActionTypes.AppendToMultilineFieldAction:
                        return new AppendToMultilineFieldActionData();
                    // Any ActionTypes value without a case here, including a new enum member or an
                    // undefined integer cast to the enum, fails at run time with this message.
                    default:
                        // For a defined member that has no case, the message carries the member
                        // name. For an undefined value it carries the number: if 999 is not a
                        // member, casting 999 to ActionTypes gives "Invalid flow action type 999".
                        // The type is plain System.Exception, so callers can only catch it as
                        // Exception.
                        throw new Exception($"Invalid flow action type {actionType}");
                }
            }
            catch (Exception exc)
            {
                // Rethrows the caught object itself, so callers get the same exception type and
                // message that was raised in the try. Nothing is wrapped, logged or turned into a
                // null result.
                throw exc;
            }

        }

    }
}
