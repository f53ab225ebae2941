/*
 * Reads an image file from a SharePoint list and outputs its pixel size and, when present, its
 * position as text. ExecuteListActionAsync resolves the evaluated item ID to a list item, loads
 * its FileRef in one round trip, opens the file stream and decodes it with System.Drawing. Width
 * and height are always set. Latitude and longitude are filled from four metadata properties
 * through GetCoordinateOrLocation, or set to empty strings with a logged warning when any of the
 * four is missing. The collected CommonImageData is then passed to SetOutput.
 */
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.GetImageData
{
    using Actions.ListCommon;
    public class GetImageDataAction : ListAction
    {
        private GetImageDataActionData _actionData;

        public GetImageDataAction(
            GetImageDataActionData actionData,
            ExecuteActionsRunnerData runnerData
        ) : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        protected GetImageDataActionData ActionData
        {
            get { return _actionData; }
            set { _actionData = value; }
        }

        protected override async Task ExecuteListActionAsync(
            Microsoft.SharePoint.Client.ListItem item,
            List<ExpressionEvaluationResult> evaluationResults
        )
        {
            var evaluationResultDict = GetEvaluationResultModel(evaluationResults);
            var ItemId = evaluationResultDict[RequiredFields.Itemid].EvaluationResult?.ToString();
            var list = await ListActionDataManager.LoadListAsync(ActionData.ListUrl, ActionData.ListUrlType, LoadListProps).ConfigureAwait(false);
            // GetItemById with the string ID only builds a request; nothing is fetched until the
            // query below runs.
            Microsoft.SharePoint.Client.ListItem mediaItem = list.GetItemById(ItemId);
            Microsoft.SharePoint.Client.ClientContext context = ExecutionContext.AppPrincialContext;
            // Only FileRef is requested. It must be loaded and the query executed before
            // mediaItem["FileRef"] is read below, or CSOM throws for an uninitialised field.
            context.Load(mediaItem, i => i["FileRef"]);
            await Microsoft.SharePoint.Client.ClientContextExtensions.ExecuteQueryRetryAsync(ExecutionContext.AppPrincialContext);

            CommonImageData imageData = new CommonImageData();

            // The file stream stays open for the whole image block because Image.FromStream needs
            // its source stream for the lifetime of the image; both are disposed together.
            using (var file = new FileDataProvider(ExecutionContext.AppPrincialContext).LoadFileStream(mediaItem["FileRef"].ToString()))
            using (var img = Image.FromStream(file))
            {
                imageData.Width = img.Width;
                imageData.Height = img.Height;
                
                
                // Position data is used only when all four property IDs exist: the first and third
                // are read as a direction, the second and fourth as three rational pairs.
                if (
                    img.PropertyIdList.Contains(0x0001) &&
                    img.PropertyIdList.Contains(0x0002) &&
                    img.PropertyIdList.Contains(0x0003) &&
                    img.PropertyIdList.Contains(0x0004)
                ) {
                    // BitConverter.ToChar reads the first two bytes as one UTF-16 char, so a
                    // one-letter ASCII value followed by a zero byte yields that letter.
                    var latDirection = BitConverter.ToChar(img.GetPropertyItem(0x0001).Value, 0).ToString();
                    var latitude = GetCoordinateOrLocation(img.GetPropertyItem(0x0002));
                    var lonDirection = BitConverter.ToChar(img.GetPropertyItem(0x0003).Value, 0).ToString();
                    var longitude = GetCoordinateOrLocation(img.GetPropertyItem(0x0004));

                    // Combined as direction, comma and text, for example "N,40° 26′ 46.44″".
                    var transLat = $"{latDirection},{latitude}";
                    var transLon = $"{lonDirection},{longitude}";

                    imageData.Latitude = transLat;
                    imageData.Longitude = transLon;
                }
                else
                {
                    WriteWarningToLogHistory($"Cannot retrieve Longitude and Latitude of item {mediaItem["FileRef"]}", string.Empty);
                    imageData.Latitude = string.Empty;
                    imageData.Longitude = string.Empty;
                }
            }

            SetOutput(imageData);
        }

        /// <summary>
        /// Reads six unsigned 32-bit values at offsets 0 to 20 as degree, minute and second
        /// numerator/denominator pairs, so a value shorter than 24 bytes throws. It divides in
        /// decimal and uses the numerator alone when a denominator is zero. Example: 40/1, 26/1 and
        /// 4644/100 give "40° 26′ 46.44″"; with seconds 0/1 the result is "40° 26′".
        /// </summary>
        private static string GetCoordinateOrLocation(System.Drawing.Imaging.PropertyItem propertyItem)
        {
            var numeratorDegree = BitConverter.ToUInt32(propertyItem.Value, 0);
            var denominatorDegree = BitConverter.ToUInt32(propertyItem.Value, 4);
            var numeratorMinute = BitConverter.ToUInt32(propertyItem.Value, 8);
            var denominatorMinute = BitConverter.ToUInt32(propertyItem.Value, 12);
            var numeratorSecond = BitConverter.ToUInt32(propertyItem.Value, 16);
            var denominatorSecond = BitConverter.ToUInt32(propertyItem.Value, 20);

            var degree = denominatorDegree > 0 ? (decimal)numeratorDegree / (decimal)denominatorDegree : (decimal)numeratorDegree;
            var minutes = denominatorMinute > 0 ? (decimal)numeratorMinute / (decimal)denominatorMinute : (decimal)numeratorMinute;
            var seconds = denominatorSecond > 0 ? (decimal)numeratorSecond / (decimal)denominatorSecond : (decimal)numeratorSecond;

            if (seconds != decimal.Zero) {
                return $"{degree}° {minutes}′ {seconds}″";
            } else {
                return $"{degree}° {minutes}′";
            }
        }

        /// <summary>
        /// Output shape: coordinates as text, empty when absent, plus the pixel dimensions.
        /// </summary>
        private sealed class CommonImageData
        {
            public string Latitude { get; set; }

            public string Longitude { get; set; }

            public int Width { get; set; }

            public int Height { get; set; }
        }
    }
}
