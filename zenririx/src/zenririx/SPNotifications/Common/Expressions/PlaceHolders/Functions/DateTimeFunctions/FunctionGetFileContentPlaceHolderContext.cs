/*
 * Placeholder function that reads a file from the current web as UTF-8 text. It returns either
 * that text or, when its second argument is true, the result of evaluating the text as an
 * expression. PrepareData runs in passes: the first checks the path and queues the file load, and
 * a later pass checks that the file exists. When evaluating, that later pass also downloads and
 * parses the text once and prepares it. Evaluate then either evaluates the parsed expression or
 * downloads the text again with the ClientContext kept from PrepareData.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.Functions;
using System;
using System.IO;
using System.Linq;
using System.Text;
using File = Microsoft.SharePoint.Client.File;

namespace zenririx.SPNotifications.Common.Expressions.PlaceHolders.Functions.DateTimeFunctions
{
    /// <summary>
    /// The Key ends with example arguments, but matching uses only its text up to the '(', so real
    /// paths still resolve to this type.
    /// </summary>
    [PlaceHolderContextDefinition("GetFileContent('file path', shouldEvaluate)", Key = PlaceholderBeginPart +
        "'file path', false)]]", ParentContext = typeof(FunctionsPlaceHolderContext), AcceleratorsToUseIn = zenririx.Common.ServiceData.Calculations.CalculatedExpression.ExpressionAcceleratorType.All)]
    public class FunctionGetFileContentPlaceHolderContext : FunctionPlaceholderV2
    {
        /// <summary>
        /// Kept from PrepareData because Evaluate downloads the file without being given a context.
        /// </summary>
        ClientContext _context;
        /// <summary>
        /// Null until the first pass queues the load; once set, it tells later passes that the load
        /// was already requested.
        /// </summary>
        File _file;
        bool _evaluate;
        Expression _fileContentToEvaluateExpression;

        public const string PlaceholderBeginPart = "[[@Functions.GetFileContent(";

        ClientContext _Context
        {
            get { return _context; }
            set { _context = value; }
        }

        File _File
        {
            get { return _file; }
            set { _file = value; }
        }

        bool _Evaluate
        {
            get { return _evaluate; }
            set { _evaluate = value; }
        }

        Expression _FileContentToEvaluateExpression
        {
            get { return _fileContentToEvaluateExpression; }
            set { _fileContentToEvaluateExpression = value; }
        }

        /// <summary>
        /// Returns true when a load was queued and another pass is needed, and false once the file
        /// and any nested expression are ready.
        /// </summary>
        public override bool PrepareData(ClientContext context, ExpressionDataSource dataSource,
            PlaceHoldersContextsProvider placeHoldersProvider)
        {
            _Context = context;

            bool contextsLoaded = base.PrepareData(context, dataSource, placeHoldersProvider);

            if (!contextsLoaded)
            {
                var arguments = Arguments;

                // The first argument is the path; the optional second one is the evaluate flag,
                // and any further ones are ignored.
                if (arguments.Count < 1)
                {
                    throw new ArgumentException(string.Format("Wrong number of expected arguments for place holder {0}. One arguments are expected", Key));
                }

                if (!(arguments[0] is string))
                    throw new ArgumentException("Wrong type of first argument for place holder " + Key + ". One arguments are expected");

                string fileRelativeUrl = arguments[0] as string;

                if (String.IsNullOrEmpty(fileRelativeUrl))
                {
                    throw new ArgumentException("An argument is empty for place holder " + Key + ". One arguments are expected");
                }

                // Two path forms are accepted: one starting with '/' and the web's relative URL,
                // used as given, or one starting with the host URL, cut down to its relative part.
                // Anything else throws.
                var hostUrl = UrlUtility.CombineUrl(UrlUtility.GetHostUrl(context.Url), "/");
                var relativeUrl = UrlUtility.CombineUrl(UrlUtility.GetRelativeUrl(context.Url), "/");

                bool hasCorrectPath = false;
                string fullurlFile = string.Empty;

                // Indexing [0] is safe because empty paths were rejected above.
                if (fileRelativeUrl[0] == '/' && fileRelativeUrl.StartsWith(relativeUrl, StringComparison.OrdinalIgnoreCase))
                {
                    hasCorrectPath = true;
                    fullurlFile = fileRelativeUrl;
                }
                else if (fileRelativeUrl.StartsWith(hostUrl, StringComparison.OrdinalIgnoreCase))
                {
                    hasCorrectPath = true;
                    fullurlFile = UrlUtility.GetRelativeUrl(fileRelativeUrl);
                }

                if (!hasCorrectPath)
                {
                    throw new ArgumentException($"An argument for place holder is not starting from the vanity url part {relativeUrl} or is not starting with the server url {context.Url}");
                }

                // The first pass queues the file and reports a pending load; the Exists check
                // waits for the next pass, when the load has run.
                if (_File == null)
                {
                    _File = context.Web.GetFileByServerRelativeUrl(fullurlFile);
                    context.Load(_File);
                    contextsLoaded = true;
                }
                else
                {
                    if (!_File.Exists)
                    {
                        throw new Exception(string.Format("Path {0} is not a file", fileRelativeUrl));
                    }

                    // A missing or null second argument, or any text other than true or 1 in any
                    // case, means the raw text is returned.
                    _Evaluate = 1 < arguments.Count && arguments[1] != null && this.GetBooleanFromExpression(arguments[1].ToString());

                    if (_Evaluate && _FileContentToEvaluateExpression == null)
                    {
                        // The file is downloaded here during preparation, because its text must be
                        // parsed before its placeholders can be prepared. It is done once, so later
                        // passes prepare the same expression until its data is loaded.
                        string fileContent = GetFileText(context, _File);

                        _FileContentToEvaluateExpression = new Expression(new ExpressionModel(fileContent),
                            placeHoldersProvider
                        );
                    }

                    // When the nested expression needs no more loads, it is evaluated once here,
                    // and Evaluate runs it again to get the value.
                    if (_Evaluate)
                    {
                        if (_FileContentToEvaluateExpression.PrepareDataForEvaluation(context, dataSource))
                        {
                            contextsLoaded = true;
                        }

                        if (!contextsLoaded)
                        {
                            _FileContentToEvaluateExpression.EvaluateExpression(dataSource);
                        }
                    }
                }
            }

            return contextsLoaded;
        }

        /// <summary>
        /// Without the flag, the file is downloaded again on every call, using the context saved by
        /// PrepareData.
        /// </summary>
        protected internal override void Evaluate(ExpressionDataSource dataSource)
        {
            object tmpResultValue;

            if (_Evaluate)
            {
                tmpResultValue = _FileContentToEvaluateExpression.EvaluateExpression(dataSource).EvaluationResult;
                Value = tmpResultValue;
            }
            else
            {
                string fileContent = GetFileText(_Context, _File);
                Value = fileContent;
            }
        }

        /// <summary>
        /// OpenBinaryStream only queues the request; ExecuteQueryRetry fills the stream's Value and
        /// also sends anything else queued on the context. Any failure is rethrown wrapped, with
        /// the original as the inner exception.
        /// </summary>
        private static string GetFileText(ClientContext context, File file)
        {
            string fileContent = string.Empty;
            try
            {
                var fileContentStream = file.OpenBinaryStream();

                context.ExecuteQueryRetry(10, 500);

                using (Stream stream = fileContentStream.Value)
                {
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        fileContent = reader.ReadToEnd();
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error when reading a file content", e);
            }

            return fileContent;
        }

        /// <summary>
        /// Convert a value to a Boolean
        /// </summary>
        /// <param name="expressionArg">one of 'false','true','1','0'</param>
        /// <returns>A Boolean corresponding to expressionArg</returns>
        protected bool GetBooleanFromExpression(string expressionArg)
        {
            return new[] {"true", "1"}.Contains(expressionArg.ToLower());
        }
    }
}
