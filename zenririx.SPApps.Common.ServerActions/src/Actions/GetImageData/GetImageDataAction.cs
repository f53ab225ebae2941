/*
 * Reads a library image for a given item ID and returns its pixel size and, when present, its GPS
 * position as text. ExecuteListActionAsync evaluates the ItemId expression, loads the configured
 * list, fetches the item's file reference, streams the file into System.Drawing and fills
 * GetImageDataActionOutputs. GetCoordinate turns one stored coordinate into degrees, minutes and
 * seconds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Common;
using zenririx.SPApps.Common.ServerAPI;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.GetImageData
{
    public class GetImageDataAction : ListAction
    {
        #region Consructor
        public GetImageDataAction(GetImageDataActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            ActionData = actionData;
        }
        #endregion

        #region Properties
        protected GetImageDataActionData ActionData { get; set; }
        #endregion

        #region Methods
        protected async override Task ExecuteListActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            var valueEvaluation = GetEvaluationResultModel(evaluationResults);
            var itemId = valueEvaluation[nameof(ActionData.ItemId)].EvaluationResult?.ToString();

            var list = await ListActionDataManager.LoadListAsync(ActionData.ListUrl, ActionData.ListUrlType, LoadListProps);
            // The evaluated ItemId string is passed to GetItemById as it stands.
            var listItem = list.GetItemById(itemId);
            // Only the file reference field is requested, and the query runs before that field is
            // read below.
            ExecutionContext.AppPrincialContext.Load(listItem, i => i[BasePropertiesValue.FILE_REF]);
            await ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();
            var result = new GetImageDataActionOutputs();
            using (var imageStream = new FileDataProvider(this.ExecutionContext.AppPrincialContext).LoadFileStream(listItem[BasePropertiesValue.FILE_REF].ToString()))
            using (var img = Image.FromStream(imageStream))
            {
                result.Width = img.Width;
                result.Height = img.Height;
                // GPS is reported only when all four property ids are present; they are read below
                // as latitude reference, latitude, longitude reference and longitude.
                if (Array.IndexOf(img.PropertyIdList, 0x0001) != -1
                    && Array.IndexOf(img.PropertyIdList, 0x0002) != -1
                    && Array.IndexOf(img.PropertyIdList, 0x0003) != -1
                    && Array.IndexOf(img.PropertyIdList, 0x0004) != -1)
                {
                    // ToChar reads the first two bytes as one UTF-16 character, so an ASCII letter
                    // followed by a zero byte becomes that letter.
                    var latitudeRef = BitConverter.ToChar(img.GetPropertyItem(0x0001).Value, 0).ToString();
                    var latitude = GetCoordinate(img.GetPropertyItem(0x0002));
                    var longitudeRef = BitConverter.ToChar(img.GetPropertyItem(0x0003).Value, 0).ToString();
                    var longitude = GetCoordinate(img.GetPropertyItem(0x0004));
                    // For example, reference "N" and coordinate "35°41z22.5" give "N°35°41z22.5".
                    result.Latitude = $"{latitudeRef}°{latitude}";
                    result.Longitude = $"{longitudeRef}°{longitude}";
                }
                else
                {
                    // Missing GPS data is not an error: a warning naming the file is logged and
                    // both coordinates are set to empty strings.
                    WriteWarningToLogHistory(string.Format(BasePropertiesValue.IMAGE_METADATA_NOT_CONTAIN_GPS_WARNING, listItem[BasePropertiesValue.FILE_REF]), string.Empty);
                    result.Latitude = string.Empty;
                    result.Longitude = string.Empty;
                }
            }
            SetOutput(result);
        }

        /// <summary>
        /// Reads three consecutive pairs of 32-bit unsigned values, each a numerator and
        /// denominator, for degrees, minutes and seconds, so the value needs at least 24 bytes. A
        /// zero denominator leaves the numerator unchanged. For example, 35/1, 41/1 and 2250/100
        /// give "35°41z22.5", while seconds of 0/1 give "35°41".
        /// </summary>
        private static string GetCoordinate(PropertyItem propertyItem)
        {
            uint d1Degree = BitConverter.ToUInt32(propertyItem.Value, 0);
            uint d2Degree = BitConverter.ToUInt32(propertyItem.Value, 4);
            uint m1Index = BitConverter.ToUInt32(propertyItem.Value, 8);
            uint m2Index = BitConverter.ToUInt32(propertyItem.Value, 12);
            uint s1Index = BitConverter.ToUInt32(propertyItem.Value, 16);
            uint s2Index = BitConverter.ToUInt32(propertyItem.Value, 20);

            var degree = d2Degree > 0 ? (decimal)d1Degree / d2Degree : d1Degree;
            var minutes = m2Index > 0 ? (decimal)m1Index / m2Index : m1Index;
            var seconds = s2Index > 0 ? (decimal)s1Index / s2Index : s1Index;
            if (seconds != 0)
            {
                return $"{degree}°{minutes}z{seconds}";
            }
            else
            {
                return $"{degree}°{minutes}";
            }
        }
        #endregion

        #region Sub classes
        internal class GetImageDataActionOutputs
        {
            public string Latitude { get; set; }
            public string Longitude { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }
        }
        #endregion
    }
}
