/*
 * Turns an ActionTypes value into a new, empty data object of the class that holds that action's
 * settings. Each call returns a new instance, so callers can fill it without affecting other
 * actions. Control-flow containers get their own types: CONDITION gets ConditionActionData, SCOPE
 * gets ScopeActionData and LOOP_FOREACH gets LoopForeachActionData. The branch markers under them
 * (IF_YES, IF_NO, SCOPE_ACTIONS, SCOPE_IS_SUCCESSFUL, SCOPE_HAS_FAILED) share a plain
 * BaseActionData, since they carry no settings of their own. Any value without a case ends in an
 * exception. The factory holds no state, so one instance can serve any number of lookups.
 */
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerActions.Actions.AddListItem;
using zenririx.SPApps.Common.ServerActions.Actions.AddSPGroupMembers;
using zenririx.SPApps.Common.ServerActions.Actions.Autodesk;
using zenririx.SPApps.Common.ServerActions.Actions.CopyDocument;
using zenririx.SPApps.Common.ServerActions.Actions.CopyFolder;
using zenririx.SPApps.Common.ServerActions.Actions.Condition;
using zenririx.SPApps.Common.ServerActions.Actions.ConvertToPDF;
using zenririx.SPApps.Common.ServerActions.Actions.CreateFolder;
using zenririx.SPApps.Common.ServerActions.Actions.DeleteListItem;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateQRCode;
using zenririx.SPApps.Common.ServerActions.Actions.GetImageData;
using zenririx.SPApps.Common.ServerActions.Actions.GetItems;
using zenririx.SPApps.Common.ServerActions.Actions.GetUserProfile;
using zenririx.SPApps.Common.ServerActions.Actions.GetUserSPGroups;
using zenririx.SPApps.Common.ServerActions.Actions.HTTPRequest;
using zenririx.SPApps.Common.ServerActions.Actions.HTTPRequestFiles;
using zenririx.SPApps.Common.ServerActions.Actions.InitializeHttpTrigger;
using zenririx.SPApps.Common.ServerActions.Actions.InitializeVariables;
using zenririx.SPApps.Common.ServerActions.Actions.InsertToPdf.InsertImageToPdf;
using zenririx.SPApps.Common.ServerActions.Actions.InsertToPdf.InsertRichTextToPdf;
using zenririx.SPApps.Common.ServerActions.Actions.Korto.Record.DeleteRecord;
using zenririx.SPApps.Common.ServerActions.Actions.Korto.Record.GetRecord;
using zenririx.SPApps.Common.ServerActions.Actions.Korto.Record.UploadRecord;
using zenririx.SPApps.Common.ServerActions.Actions.Korto.RecordTags.AddFieldTagToRecord;
using zenririx.SPApps.Common.ServerActions.Actions.Korto.Tag.CreateFieldTagDefinition;
using zenririx.SPApps.Common.ServerActions.Actions.Korto.Tag.GetTagDefinition;
using zenririx.SPApps.Common.ServerActions.Actions.LoopForeach;
using zenririx.SPApps.Common.ServerActions.Actions.MoveDocument;
using zenririx.SPApps.Common.ServerActions.Actions.Permissions.AddItemPermissions;
using zenririx.SPApps.Common.ServerActions.Actions.Permissions.BreakItemPermissions;
using zenririx.SPApps.Common.ServerActions.Actions.Permissions.ResetItemPermissions;
using zenririx.SPApps.Common.ServerActions.Actions.ResizeImage;
using zenririx.SPApps.Common.ServerActions.Actions.SendMail;
using zenririx.SPApps.Common.ServerActions.Actions.SendMailV2;
using zenririx.SPApps.Common.ServerActions.Actions.SetFolderColor;
using zenririx.SPApps.Common.ServerActions.Actions.SetPermissionLevel;
using zenririx.SPApps.Common.ServerActions.Actions.SetVariable;
using zenririx.SPApps.Common.ServerActions.Actions.StartPowerAutomateFlow;
using zenririx.SPApps.Common.ServerActions.Actions.StoreFile;
using zenririx.SPApps.Common.ServerActions.Actions.StopSharingItem;
using zenririx.SPApps.Common.ServerActions.Actions.UnarchiveItem;
using zenririx.SPApps.Common.ServerActions.Actions.UpdateListItem;
using System;


namespace zenririx.SPApps.Common.ServerActions
{
    /// <summary>
    /// Stateless; every result comes from the switch in GetAction and nothing is cached between
    /// calls.
    /// </summary>
    public class ActionsFactory
    {

        /// <summary>
        /// Takes no dependencies, so the factory can be created wherever an action type needs
        /// resolving.
        /// </summary>
        public ActionsFactory()
        {

        }


        /// <summary>
        /// Callers get a BaseActionData-typed result and must cast it to the concrete class when
        /// they need the action-specific settings.
        /// </summary>
        public BaseActionData GetAction(ActionTypes actionType)
        {
            try
            {
                // Several case labels can share one return, as the branch and scope markers below
                // do, while every other type maps one-to-one to its own class.
                switch (actionType)
                {
                    case ActionTypes.ADD_LIST_ITEM:
                        // AddListItem - List and Library    
                        return new AddListItemActionData();

                    case ActionTypes.UPDATE_LIST_ITEM:
                        // UpdateListItem-  - List and Library          
                        return new UpdateListItemActionData();

                    case ActionTypes.DELETE_LIST_ITEM:
                        // DeleteListItem - List and Library       
                        return new DeleteListItemActionData();

                    case ActionTypes.SEND_MAIL:
                        // SendMail -  Mail    
                        return new SendMailActionData();

                    // Both mail versions remain selectable, and each maps to its own data class,
                    // so existing actions keep the shape they were stored with.
                    case ActionTypes.SEND_MAIL_V2:
                        // SendMail -  Mail    
                        return new SendMailV2ActionData();


                    case ActionTypes.HTTP_REQUESTS:
                        // HTTP_Request
                        return new HTTPRequestActionData();

                    // The file-sending HTTP variant has its own data class, separate from the
                    // plain HTTP request above.
                    case ActionTypes.HTTP_REQUESTS_FILES:
                        return new HTTPRequestFilesActionData();


                    case ActionTypes.UNARCHIVE_LIST_ITEM:
                        // Unarchive the item
                        return new UnarchiveItemActionData();




                    // Control Actions

                    case ActionTypes.CONDITION:
                        return new ConditionActionData();
                    // The yes and no branches fall through to a single return and get only the
                    // base data, because the branch decision itself belongs to the
                    // ConditionActionData.
                    case ActionTypes.IF_YES:
                    case ActionTypes.IF_NO:
                        return new BaseActionData();


                    case ActionTypes.SCOPE:
                        return new ScopeActionData();
                    // The three scope sections share one return, like the condition branches, and
                    // only the enclosing SCOPE carries its own data.
                    case ActionTypes.SCOPE_ACTIONS:
                    case ActionTypes.SCOPE_IS_SUCCESSFUL:
                    case ActionTypes.SCOPE_HAS_FAILED:
                        return new BaseActionData();


                    // The loop action has its own data class, unlike the scope and condition
                    // sections, which reuse the base type.
                    case ActionTypes.LOOP_FOREACH:
                        return new LoopForeachActionData();




                    // File Actions 

                    case ActionTypes.CREATE_FOLDER:
                        return new CreateFolderActionData();

                    // Variable Actions

                    case ActionTypes.SET_VARIABLE:
                        // Setting a variable and initializing variables are separate types;
                        // initialization maps to InitializeVariablesActionData further down.
                        return new SetVariableActionData();


                    // Retrieving items is its own action type and is independent of the items that
                    // ExecuteActionsAsync processes.
                    case ActionTypes.GET_ITEMS:
                        return new GetItemsActionData();

                    case ActionTypes.MOVE_DOCUMENT:
                        return new MoveDocumentActionData();

                    case ActionTypes.COPY_DOCUMENT:
                        return new CopyDocumentActionData();


                    case ActionTypes.COPY_FOLDER:
                        return new CopyFolderActionData();



                    case ActionTypes.INITALIZE_VARIABLES:
                        return new InitializeVariablesActionData();

                    // The reset, break and add permission types each map to their own data class.
                    case ActionTypes.RESET_ITEM_PERMISSIONS:
                        return new ResetItemPermissionsActionData();

                    case ActionTypes.BREAK_ITEM_PERMISSIONS:
                        return new BreakItemPermissionsActionData();

                    case ActionTypes.ADD_ITEM_PERMISSIONS:
                        return new AddItemPermissionsActionData();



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

                    // This generator type and the Excel generator near the end break the
                    // upper-case naming of the other members, but they are matched like any other
                    // value.
                    case ActionTypes.zenririxDocumentGenerator_Action:
                        return new GenerateDocumentActionData();


                    case ActionTypes.COVERT_TO_PDF:
                        return new ConvertToPDFActionData();

                    case ActionTypes.IMAGE_DATA_GET:
                        return new GetImageDataActionData();

                    case ActionTypes.IMAGE_RESIZE:
                        return new ResizeImageActionData();

                    case ActionTypes.UPLOAD_FILE_TO_AUTODESK:
                        return new UploadFileToAutodeskActionData();

                    case ActionTypes.STOP_SHARING_ITEM:
                        return new StopSharingItemActionData();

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

                    case ActionTypes.INSERT_RICHTEXT_TO_PDF:
                        return new InsertRichTextToPdfActionData();

                    // The HTTP trigger maps to the data of the action that initializes it.
                    case ActionTypes.HTTP_TRIGGER:
                        return new InitializeHttpTriggerActionData();

                    case ActionTypes.STORE_FILE:
                        return new StoreFileActionData();

                    case ActionTypes.zenririxExcelGenerator_Action:
                        return new GenerateExcelActionData();

                    default:
                        // The interpolated value shows the member name, or the raw number for an
                        // undefined value; for example, (ActionTypes)999 yields "Unknoun Action
                        // Type: 999".
                        throw new Exception($"Unknoun Action Type: {actionType}");
                }
            }
            catch (Exception e)
            {
                // Passes on to the caller either the exception from the default branch or any
                // exception thrown by an action data constructor.
                throw e;
            }

        }


    }
}
