/*
 * Copies or moves one file or folder from a source list into a folder of a target list, then
 * publishes where it ended up as action outputs. ExecuteListActionAsync reads the evaluated
 * settings, opens a client context and a data manager for each list URL, loads both lists and
 * hands off to DoSameWebCopyMoveAsync. That method ensures the target folder exists and asks the
 * subclass for the source object and for copy versus move. It then queues one MoveCopyUtil call on
 * the source context and runs it. When both objects are kept on a name clash, FindSuffixNameAsync
 * looks up the stored path before LoadAndSetOutputAsync reads the item back and sets the outputs.
 */
using Microsoft.SharePoint.Client;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerActions.Common;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerExpressions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using System.Web;

namespace zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon
{
    /// <summary>
    /// Base for copy and move actions; subclasses supply the source object and the direction
    /// through the two abstract members at the end, and the rest of the flow is shared.
    /// </summary>
    public abstract class TransferAction : ListAction
    {
        #region 構造

        public TransferAction(TransferActionData actionData,
            ExecuteActionsRunnerData runnerData)
            : base(actionData, runnerData)
        {
            // Stored in its typed form so ListUrlType, TargetListUrlType and NameConflictBehavior
            // can be read directly later on.
            this.ActionData = actionData;

            this.CopyJobManager = new CopyJobManager(this.ExecutionContext);
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// アクションデータ
        /// </summary>
        protected TransferActionData ActionData { get; set; }

        /// <summary>
        /// データマネージャ。
        /// </summary>
        protected ListActionDataManager SourceDataManager { get; set; }

        /// <summary>
        /// データマネージャ。
        /// </summary>
        protected ListActionDataManager TargetDataManager { get; set; }

        /// <summary>
        /// 対象サイトのクライアントコンテキスト
        /// </summary>
        new protected ClientContext SourceSiteContext { get; set; }

        /// <summary>
        /// 対象サイトのクライアントコンテキスト
        /// </summary>
        protected ClientContext TargetSiteContext { get; set; }

        /// <summary>
        /// フォルダ移動ジョブマネージャ。
        /// </summary>
        protected CopyJobManager CopyJobManager { get; set; }

        #endregion

        #region 継承

        /// <summary>
        /// 登録したアクションを実行する。
        /// </summary>
        protected async override Task ExecuteListActionAsync(ListItem item,
            List<ExpressionEvaluationResult> evaluationResults)
        {
            // Settings are read from this dictionary by key, so a missing key throws
            // KeyNotFoundException; a null evaluation result becomes a null URL through the ?.
            // operator and UrlDecode.
            var values = this.GetEvaluationResultModel(evaluationResults);

            // パラメータ取得
            // ソース URL
            var sourceListUrl =
                HttpUtility.UrlDecode(values[TransferActionSettings.SourceListUrl].EvaluationResult?.ToString());

            // ターゲット URL
            var targetListUrl =
                HttpUtility.UrlDecode(values[TransferActionSettings.TargetListUrl].EvaluationResult?.ToString());

            // ソースとなるクライアントコンテキストを取得。
            this.SourceSiteContext =
                this.CreateContextFromListUrl(this.ExecutionContext.AppPrincialContext,
                    this.ActionData.ListUrlType, sourceListUrl);

            // データマネージャの初期化。
            this.SourceDataManager = new ListActionDataManager(this.SourceSiteContext);

            // ターゲットとなるクライアントコンテキストを取得。
            this.TargetSiteContext =
                this.CreateContextFromListUrl(this.ExecutionContext.AppPrincialContext,
                    this.ActionData.TargetListUrlType, targetListUrl);

            // データマネージャの初期化。
            this.TargetDataManager = new ListActionDataManager(this.TargetSiteContext);

            // ソースのリストオブジェクトをロードしておく。
            var sourceList = await this.SourceDataManager.LoadListAsync(sourceListUrl,
                this.ActionData.ListUrlType, this.LoadListProps, this.AllowCrossSite);

            // ターゲットのリストオブジェクトをロードしておく。
            var targetList = await this.TargetDataManager.LoadListAsync(targetListUrl,
                this.ActionData.TargetListUrlType, this.LoadListProps, this.AllowCrossSite);

            // Both contexts and data managers must be set on the instance before this call: the
            // move or copy runs on SourceSiteContext, while the folder check, the name lookup and
            // the outputs use TargetSiteContext and TargetDataManager.
            await this.DoSameWebCopyMoveAsync(sourceList, targetList, values);
        }

        /// <summary>
        /// Returns true in this base class; being virtual, a subclass can override it.
        /// </summary>
        internal virtual bool SameWebCopyMoveOptimization()
        {
            return true;
        }

        #endregion

        #region 実装

        /// ソースとターゲットが同じ Web 内のときの、移動・コピーを実行する。
        private async Task DoSameWebCopyMoveAsync(List srcList, List tgtList,
            Dictionary<string, ExpressionEvaluationResult> values)
        {
            // 移動先
            var tgtFolderPath =
                values[TransferActionSettings.TargetFolderPath].EvaluationResult?.ToString();
            // Makes sure the target folder exists in the target list before anything is sent
            // there; its server-relative URL is the base for the target path and for the
            // library-relative output.
            var ef = this.TargetDataManager.EnsureFolder(tgtList, tgtFolderPath);
            var tgtFolderUrl = ef.ServerRelativeUrl;

            // コピー・移動対象オブジェクト情報を取得する。
            var src = await this.EnsureSourceObjectAsync(srcList, values);

            // Web URL
            var web = this.SourceSiteContext.Web;
            // Both absolute paths below are built against the source web's URL, so the target
            // folder is addressed through that same web.
            var webUrl = web.EnsureProperty(w => w.Url);

            // 対象のファイルのパスを取得しておく
            var srcName = Path.GetFileName(src.ServerRelativeUrl);

            // ソース Web 相対パスを絶対パスに変換する。
            var srcPath = UrlUtility.EnsureMakeAbsoluteUrl(src.ServerRelativeUrl, webUrl);

            // ターゲット フォルダ Web 相対パスを絶対パスに変換し、ターゲットのオブジェクトパスを作成する。
            var tgtObjectPath = UrlUtility.CombineUrl(tgtFolderUrl, srcName);

            // The source's leaf name is appended to the target folder URL, so the object keeps its
            // name unless a conflict rule renames it.
            var tgtPath = UrlUtility.EnsureMakeAbsoluteUrl(tgtObjectPath, webUrl);

            // コピー・移動パラメータ
            var srcRsPath = ResourcePath.FromDecodedUrl(srcPath);
            // Both paths go through FromDecodedUrl, so they are treated as plain, not
            // percent-encoded, URLs.
            var tgtRsPath = ResourcePath.FromDecodedUrl(tgtPath);

            // The stored setting is cast straight to MigrationNameConflictBehavior, so its numeric
            // values must line up with that enum's members.
            var nameConflictMode =
                (MigrationNameConflictBehavior)this.ActionData.NameConflictBehavior;

            switch (src.ObjectType)
            {
                case ECopyMoveSourceObjectType.File:
                    {
                        // For files, KeepBoth sets the option flag and Replace sets the overwrite
                        // argument; any other mode passes neither.
                        var keepBoth = nameConflictMode == MigrationNameConflictBehavior.KeepBoth;
                        var option = new MoveCopyOptions { KeepBoth = keepBoth };

                        var overwrite =
                            nameConflictMode == MigrationNameConflictBehavior.Replace;

                        // IsMoveMode picks the direction; both branches only queue the request on
                        // the source context, which is executed after the switch.
                        if (this.IsMoveMode())
                        {
                            // 移動
                            MoveCopyUtil.MoveFileByPath(this.SourceSiteContext, srcRsPath,
                                tgtRsPath, overwrite, option);
                        }
                        else
                        {
                            // コピー
                            MoveCopyUtil.CopyFileByPath(this.SourceSiteContext, srcRsPath, tgtRsPath,
                                overwrite, option);
                        }
                        break;
                    }
                case ECopyMoveSourceObjectType.Folder:
                    {
                        // フォルダじゃ上書きできない
                        if (nameConflictMode == MigrationNameConflictBehavior.Replace)
                        {
                            // Folder calls take no overwrite argument, so Replace becomes
                            // KeepBoth; because the variable itself changes, the suffix lookup
                            // after the query also runs for such folders.
                            nameConflictMode = MigrationNameConflictBehavior.KeepBoth;
                        }

                        var keepBoth = nameConflictMode == MigrationNameConflictBehavior.KeepBoth;
                        var option = new MoveCopyOptions { KeepBoth = keepBoth };

                        if (this.IsMoveMode())
                        {
                            // 移動
                            MoveCopyUtil.MoveFolderByPath(this.SourceSiteContext, srcRsPath,
                                tgtRsPath, option);
                        }
                        else
                        {
                            // コピー
                            MoveCopyUtil.CopyFolderByPath(this.SourceSiteContext, srcRsPath,
                                tgtRsPath, option);
                        }
                        break;
                    }
                default:
                    {
                        // Only files and folders are handled; any other source type stops here
                        // before the query is sent, so LoadAndSetOutputAsync only ever receives
                        // those two types.
                        throw new NotSupportedException();
                    }
            }
            // Sends the single queued move or copy request; a failure throws here, before any
            // lookup or output happens.
            await this.SourceSiteContext.ExecuteQueryRetryAsync();

            // Without KeepBoth the object is expected at the path computed above, so that path is
            // reported.
            var resultPath = tgtObjectPath;

            // 残してコピーの場合、ターゲットのファイルパスが変わっているので、取得しなおす。
            if (nameConflictMode == MigrationNameConflictBehavior.KeepBoth)
            {
                // Any failure of the lookup, including its own no-match exception, is rethrown
                // with the file name, object kind and target folder, keeping the original as the
                // inner exception.
                try
                {
                    // 同じ名前の違うファイル名を探す
                    resultPath = await this.FindSuffixNameAsync(tgtList, tgtObjectPath, src.ObjectType);
                }
                catch (Exception ex)
                {
                    // 新規ファイル名が見つからなかったらエラー
                    throw new Exception(string.Format("同じフォルダに以下ファイルと同一ファイル名で作成可能なファイル名が見つかりませんでした。ファイル名: {0} 対象: {1} フォルダパス: {2}", srcName, src.ObjectType == ECopyMoveSourceObjectType.File ? "ファイル" : "フォルダ", tgtFolderUrl), ex);
                }
            }

            // 出力パラメータを設定
            await this.LoadAndSetOutputAsync(tgtList, resultPath, src.ObjectType, tgtFolderUrl);
        }

        /// 新規作成可能なサフィックス付きファイル名を取得する。
        private async Task<string> FindSuffixNameAsync(List targetList, string filePullPath,
            ECopyMoveSourceObjectType objectType)
        {
            // Takes the leaf after the last slash; with no slash, LastIndexOf gives -1, the start
            // index becomes 0 and the whole string is used.
            var containsFilename = filePullPath.Substring(filePullPath.LastIndexOf('/') + 1);
            // Only dots after the last slash are searched, so a dot in a parent folder name never
            // cuts the path. For "/sites/a/Lib/x.y/report.v2.docx" the cut is at the first dot of
            // the leaf, giving "report".
            var tmpIndex = containsFilename.IndexOf('.');
            if (tmpIndex != -1)
            {
                // 最後のドットが拡張子の入る階層より後ろの場合、
                // つまりディレクトリにドットが含まれる可能性があるので判定する。
                // ディレクトリにドットが含まれていた場合は lastIndexOf 以降は含まれていない
                // のでファイルDBを取得する検索はうまくいく。
                containsFilename = containsFilename.Substring(0, tmpIndex);
            }

            // CAML
            string tmpStr;
            // Matches items of the right kind (FSObjType 1 for folders and any non-file type, 0
            // for files) whose leaf name begins with the prefix, highest ID first, at most 100
            // rows. SecurityElement.Escape keeps characters such as & or < from breaking the XML.
            var caml = string.Format(@"<View>
    <Query>
        <Where>
            <And>
                <BeginsWith>
                    <FieldRef Name='FileLeafRef' />
                    <Value Type='Text'>{0}</Value>
                </BeginsWith>
                <Eq>
                    <FieldRef Name='FSObjType' />
                    <Value Type='Number'>{1}</Value>
                </Eq>
            </And>
        </Where>
        <OrderBy>
            <FieldRef Name='ID' Ascending='false' />
        </OrderBy>
    </Query>
    <RowLimit>100</RowLimit>
</View>", SecurityElement.Escape(containsFilename), objectType != ECopyMoveSourceObjectType.File ? 1 : 0);

            var cameQuery = new Microsoft.SharePoint.Client.CamlQuery { ViewXml = caml };

            var items = targetList.GetItems(cameQuery);
            this.TargetSiteContext.Load(items);
            await this.TargetSiteContext.ExecuteQueryRetryAsync();

            // ファイルが見つからなかったら終了
            if (!items.Any())
            {
                // This exception is caught in DoSameWebCopyMoveAsync and wrapped with a fuller
                // message.
                throw new Exception($"ファイル URL { containsFilename} に一致する項目が見つかりませんでした。");
            }

            // ファイルパス
            tmpStr = items[0]["FileRef"].ToString();
            return tmpStr;
        }

        /// DBからコピーされたファイルのオブジェクトを取得し、出力パラメータを出力する。
        private async Task LoadAndSetOutputAsync(List targetList, string filePullPath,
            ECopyMoveSourceObjectType objectType, string objectPath)
        {
            // The target list's root folder URL is used to cut the folder path down to the part
            // inside the library.
            var webHostDir = targetList.RootFolder.ServerRelativeUrl;
            var objectPath2 = string.Empty;
            // Case-insensitive prefix test. Example: root "/sites/a/Lib" and folder
            // "/sites/a/Lib/In" give "/In"; a folder not under the root leaves the part empty.
            if (objectPath.ToLower().IndexOf(webHostDir.ToLower()) == 0)
            {
                objectPath2 = objectPath.Substring(webHostDir.Length);
            }

            // Would stay null only for a type that neither case handles, which the earlier switch
            // already rules out.
            TransferActionOutputs outputs = null;

            switch (objectType)
            {
                case ECopyMoveSourceObjectType.File:
                {
                    // ドキュメントライブラリのアイテムオブジェクト
                    Microsoft.SharePoint.Client.File file =
                        this.TargetSiteContext.Web.GetFileByServerRelativePath(ResourcePath
                            .FromDecodedUrl(filePullPath));
                    // Only the item, name and server-relative URL are requested; they can be read
                    // only after the following query returns.
                    this.TargetSiteContext.Load(file, file1 => file1.ListItemAllFields, file1 => file1.Name, file1 => file1.ServerRelativeUrl);

                    await this.TargetSiteContext.ExecuteQueryRetryAsync();

                    // リストアイテムオブジェクト
                    var fileItem = file.ListItemAllFields;

                    var filename = file.Name;
                    var fileServerRelative = file.ServerRelativeUrl;

                    // Url joins the host of the executing web's URL with the loaded
                    // server-relative path; it does not use the target context's host.
                    var hostUrl = UrlUtility.GetHostUrl(this.ExecutionContext.WebUrl);
                    // LibraryRelativeUrl joins "forms_sp2013" with the library-relative folder and
                    // the name, then drops the first character of the joined result.
                    outputs = new TransferActionOutputs
                        {
                            ItemID = fileItem.Id,
                            Url = UrlUtility.CombineUrl(hostUrl, fileServerRelative),
                            ServerRelativeUrl = fileServerRelative,
                            LibraryRelativeUrl = UrlUtility.CombineUrl("forms_sp2013", UrlUtility.CombineUrl(objectPath2, filename))
                                .Substring(1)
                        };
                    break;
                }
                case ECopyMoveSourceObjectType.Folder:
                {
                    // Same steps as the file case, but for the folder at the reported path; its
                    // Name, ServerRelativeUrl and list item feed the same outputs.
                    Folder folder =
                        this.TargetSiteContext.Web.GetFolderByServerRelativePath(ResourcePath
                            .FromDecodedUrl(filePullPath));
                    this.TargetSiteContext.Load(folder, folder1 => folder1.ListItemAllFields, folder1 => folder1.Name,
                        folder1 => folder1.ServerRelativeUrl);

                    await this.TargetSiteContext.ExecuteQueryRetryAsync();

                    // リストアイテムオブジェクト
                    var folderItem = folder.ListItemAllFields;

                    var filename = folder.Name;
                    var fileServerRelative = folder.ServerRelativeUrl;

                    var hostUrl = UrlUtility.GetHostUrl(this.ExecutionContext.WebUrl);
                    outputs = new TransferActionOutputs
                        {
                            ItemID = folderItem.Id,
                            Url = UrlUtility.CombineUrl(hostUrl, fileServerRelative),
                            ServerRelativeUrl = fileServerRelative,
                            LibraryRelativeUrl = UrlUtility.CombineUrl("forms_sp2013", UrlUtility.CombineUrl(objectPath2, filename))
                                .Substring(1)
                        };
                    break;
                }
            }

            // Publishes the outputs through the base class.
            this.SetOutput(outputs);
        }

        /// <summary>
        /// Subclasses return the object to copy or move; its ServerRelativeUrl gives the name and
        /// paths, and its ObjectType selects the branch in each switch.
        /// </summary>
        internal abstract Task<CopyMoveSourceObject> EnsureSourceObjectAsync(
            List sourceList, Dictionary<string, ExpressionEvaluationResult> values);

        /// <summary>
        /// True makes the shared code call the Move methods, false the Copy methods.
        /// </summary>
        internal abstract bool IsMoveMode();

        #endregion
    }
}
