/*
 * Embeds pictures inside worksheet cells of a workbook already held in a MemoryStream. Write opens
 * the package for editing and gives each distinct image array a 1-based metadata index. It stores
 * the image bytes as child parts of a new cell-images part, then adds three more XML parts whose
 * entry counts equal the number of distinct images. Finally every input picture, duplicates
 * included, has its target cell found or created and turned into a metadata-bound placeholder
 * value. Each added part's XML is assembled from OfficeConstants templates and written as UTF-8
 * without a byte-order mark.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    public static class ExcelInCellPictureWriter
    {
        /// <summary>
        /// Changes are saved back into workbookStream when the document is disposed at the end of
        /// the using block; a null or empty list returns before the stream is opened.
        /// </summary>
        public static void Write(MemoryStream workbookStream, IList<ExcelInCellPicture> pictures)
        {
            if (pictures == null || pictures.Count == 0)
            {
                return;
            }

            using (SpreadsheetDocument document = SpreadsheetDocument.Open(workbookStream, true))
            {
                WorkbookPart workbookPart = document.WorkbookPart;

                // A workbook that already holds a web extension part is refused with an exception
                // before anything is added.
                if (workbookPart.Parts.Any(p => p.OpenXmlPart is WebExtensionPart))
                {
                    throw new Exception("BE-PICWRT-001: Existing WebExtensionPart detected and rejected.");
                }

                // Keys are byte arrays, which the dictionary compares by reference, so pictures
                // share one entry only when they share the same array instance. The value is the
                // 1-based position in uniquePictures: for pictures A, B and A again, A maps to 1,
                // B maps to 2, and the third picture reuses 1.
                Dictionary<byte[], uint> imageValueMetaIndexMap = new Dictionary<byte[], uint>();
                List<ExcelInCellPicture> uniquePictures = new List<ExcelInCellPicture>();

                foreach (ExcelInCellPicture picture in pictures)
                {
                    if (!imageValueMetaIndexMap.ContainsKey(picture.ImageBytes))
                    {
                        uniquePictures.Add(picture);
                        imageValueMetaIndexMap.Add(picture.ImageBytes, (uint)uniquePictures.Count);
                    }
                }

                // Image parts hang off this part, so their relationship ids come from itemsPart,
                // and rIds keeps them in uniquePictures order.
                ExtendedPart itemsPart = workbookPart.AddExtendedPart(
                    OfficeConstants.Cellimages.Namespaces.Cellimages,
                    OfficeConstants.Cellimages.ContentType.Cellimages,
                    OfficeConstants.Cellimages.Extension.Cellimages
                );

                List<string> rIds = new List<string>();
                foreach (ExcelInCellPicture picture in uniquePictures)
                {
                    // The content type follows the extension, and the part's file extension drops
                    // any leading dot, so ".png" becomes "png".
                    ExtendedPart imagePart = itemsPart.AddExtendedPart(
                        OfficeConstants.Cellimages.Namespaces.ImageContentType,
                        ResolveImageContentType(picture.Extension),
                        picture.Extension.TrimStart('.')
                    );

                    using (Stream imageStream = imagePart.GetStream(FileMode.Create))
                    {
                        imageStream.Write(picture.ImageBytes, 0, picture.ImageBytes.Length);
                    }

                    rIds.Add(itemsPart.GetIdOfPart(imagePart));
                }

                // The cell-images XML is written only after all image parts exist, because it
                // lists their relationship ids.
                WriteAllText(itemsPart, BuildCellimagesXml(rIds));

                WriteAllText(workbookPart.AddExtendedPart(
                    OfficeConstants.Cellimages.Namespaces.BalAny,
                    OfficeConstants.Cellimages.ContentType.ScaffoldingItemSubscriber,
                    OfficeConstants.Cellimages.Extension.Cellimages
                ), BuildBalAnyXml());

                // This part and the next take their entry counts from uniquePictures.Count, the
                // same number of indexes handed out in the map.
                WriteAllText(workbookPart.AddExtendedPart(
                    OfficeConstants.Cellimages.Namespaces.Wx,
                    OfficeConstants.Cellimages.ContentType.ScaffoldingItem,
                    OfficeConstants.Cellimages.Extension.Cellimages
                ), BuildWxXml(uniquePictures.Count));

                WriteAllText(workbookPart.AddExtendedPart(
                    OfficeConstants.Cellimages.Namespaces.ValueMetadata,
                    OfficeConstants.Cellimages.ContentType.ValueMetadata,
                    OfficeConstants.Cellimages.Extension.Cellimages
                ), BuildValueMetadataXml(uniquePictures.Count));

                // Iterates the original list rather than uniquePictures, so every requested cell
                // is filled, and cells sharing an image array get the same index.
                foreach (ExcelInCellPicture picture in pictures)
                {
                    ApplyMetadataAndValueBindingToCell(
                        workbookPart,
                        picture,
                        imageValueMetaIndexMap[picture.ImageBytes]
                    );
                }
            }
        }

        /// <summary>
        /// Matching is case-insensitive, and null, empty or unrecognised extensions fall back to
        /// the BMP content type, so only the listed PNG, JPEG and GIF forms change the result.
        /// </summary>
        private static string ResolveImageContentType(string extension)
        {
            string normalized = (extension ?? string.Empty).ToLowerInvariant();
            if (normalized == OfficeConstants.Cellimages.Extension.Png || normalized == OfficeConstants.Cellimages.Extension.PngImage)
            {
                return OfficeConstants.Cellimages.ContentType.Png;
            }
            if (normalized == OfficeConstants.Cellimages.Extension.Jpeg)
            {
                return OfficeConstants.Cellimages.ContentType.Jpeg;
            }
            if (normalized == OfficeConstants.Cellimages.Extension.Gif)
            {
                return OfficeConstants.Cellimages.ContentType.Gif;
            }
            return OfficeConstants.Cellimages.ContentType.Bmp;
        }

        private static void WriteAllText(OpenXmlPart part, string content)
        {
            // FileMode.Create replaces any content already in the part's stream, and disposing the
            // writer flushes the text.
            using (StreamWriter writer = new StreamWriter(part.GetStream(FileMode.Create), new UTF8Encoding(false)))
            {
                writer.Write(content);
            }
        }

        /// <summary>
        /// Emits one element per relationship id, in list order, between the shared header and
        /// namespace prefix and the closing text.
        /// </summary>
        private static string BuildCellimagesXml(List<string> rIds)
        {
            StringBuilder sb = new StringBuilder(OfficeConstants.Cellimages.Schemas.XmlHeader);
            sb.Append(OfficeConstants.Cellimages.Namespaces.OpenxmlnsEtc);
            foreach (string rId in rIds)
            {
                sb.Append(OfficeConstants.Cellimages.Template.CellimagesElementStart).Append(rId).Append(OfficeConstants.Cellimages.Template.CellimagesElementEnd);
            }
            return sb.Append(OfficeConstants.Cellimages.Template.CellimagesClosingBase).ToString();
        }

        private static string BuildBalAnyXml()
        {
            return OfficeConstants.Cellimages.Template.BalAnyXml;
        }

        /// <summary>
        /// imageCount sets both a count written into the opening and the number of repeated list
        /// entries, each carrying its zero-based position i.
        /// </summary>
        private static string BuildWxXml(int imageCount)
        {
            StringBuilder sb = new StringBuilder(OfficeConstants.Cellimages.Schemas.XmlHeader);
            sb.Append(OfficeConstants.Cellimages.Template.WxNamespace).Append(OfficeConstants.Cellimages.Template.ScaffoldingItemsNamespace).Append(OfficeConstants.Cellimages.Template.ScaffoldingEntryStart).Append(imageCount).Append(OfficeConstants.Cellimages.Template.ScaffoldingEntryStart2);
            for (int i = 0; i < imageCount; i++)
            {
                sb.Append(OfficeConstants.Cellimages.Template.WxListTemplate).Append(i).Append(OfficeConstants.Cellimages.Template.WxListTemplateRichValueSuffix).Append('5').Append(OfficeConstants.Cellimages.Template.WxListTemplateXySuffix);
            }
            return sb.Append(OfficeConstants.Cellimages.Template.WxClosingTags).ToString();
        }

        /// <summary>
        /// Builds two sections, each stating imageCount in its opening and holding imageCount
        /// numbered blocks from 0 upward, so a count of 3 yields blocks 0, 1 and 2 in each section
        /// for the indexes 1 to 3 handed out by Write.
        /// </summary>
        private static string BuildValueMetadataXml(int imageCount)
        {
            StringBuilder sb = new StringBuilder(OfficeConstants.Cellimages.Schemas.XmlHeader);
            sb.Append(OfficeConstants.Cellimages.Template.ValueMetadataNamespaceAndTypes).Append(OfficeConstants.Cellimages.Template.ScaffoldingItemsNamespace).Append(OfficeConstants.Cellimages.Template.ScaffoldingEntryStart2);
            sb.Append(OfficeConstants.Cellimages.Template.ValueMetadataTypes);
            sb.Append(OfficeConstants.Cellimages.Template.ValueMetadataRvbStart).Append(imageCount).Append(OfficeConstants.Cellimages.Template.ScaffoldingEntryStart2);
            for (int i = 0; i < imageCount; i++)
            {
                sb.Append(OfficeConstants.Cellimages.Template.ValueMetadataRvBlockStart).Append(i).Append(OfficeConstants.Cellimages.Template.ValueMetadataRvBlockEnd);
            }
            sb.Append(OfficeConstants.Cellimages.Template.ValueMetadataRvbEnd);
            sb.Append(OfficeConstants.Cellimages.Template.ValueMetadataCountStart).Append(imageCount).Append(OfficeConstants.Cellimages.Template.ScaffoldingEntryStart2);
            for (int i = 0; i < imageCount; i++)
            {
                sb.Append(OfficeConstants.Cellimages.Template.ValueMetadataBlockStart).Append(i).Append(OfficeConstants.Cellimages.Template.ValueMetadataBlockEnd);
            }
            sb.Append(OfficeConstants.Cellimages.Template.ValueMetadataBlocksEnd);
            return sb.Append(OfficeConstants.Cellimages.Template.ValueMetadataClosingTags).ToString();
        }

        private static void ApplyMetadataAndValueBindingToCell(WorkbookPart workbookPart, ExcelInCellPicture picture, uint valueMetaIndex)
        {
            // First throws an InvalidOperationException if no sheet bears the picture's SheetName.
            Sheet sheet = workbookPart.Workbook.Sheets.Elements<Sheet>().First(s => s.Name == picture.SheetName);
            Worksheet worksheet = ((WorksheetPart)workbookPart.GetPartById(sheet.Id)).Worksheet;
            SheetData sheetData = worksheet.GetFirstChild<SheetData>();

            Cell cell = GetCell(sheetData, picture.CellAddress);
            // Existing children such as a previous value or formula are dropped before the cell is
            // rewritten as an error-typed placeholder whose ValueMetaIndex points at the picture's
            // metadata entry.
            cell.RemoveAllChildren();

            cell.DataType = CellValues.Error;
            cell.CellValue = new CellValue(OfficeConstants.Cellimages.RichValue.WorkbookRichValuePlaceholderVal);
            cell.ValueMetaIndex = valueMetaIndex;
        }

        private static Cell GetCell(SheetData sheetData, string cellAddress)
        {
            // Group 1 of the pattern is taken as the column letters and group 2 as the row number;
            // an address that does not match throws.
            Match match = Regex.Match(cellAddress, OfficeConstants.Cellimages.RichValue.CellReferenceRegexPattern, RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                throw new Exception("BE-EIPWRITER-GETCELL-001: Invalid cell address in ExcelInCellPicture: " + cellAddress + ".");
            }

            string columnName = match.Groups[1].Value.ToUpperInvariant();
            uint rowIndex = uint.Parse(match.Groups[2].Value);

            // Rebuilding the reference upper-cases the column, so "b5" is looked up and stored as
            // "B5".
            string normalizedCellRef = columnName + rowIndex.ToString();

            // A missing row is inserted before the first row with a higher index, keeping rows
            // ascending; when no such row exists, InsertBefore with null appends it at the end.
            Row row = sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex == rowIndex);
            if (row == null)
            {
                row = new Row() { RowIndex = rowIndex };
                Row insertBeforeRow = sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex > rowIndex);
                sheetData.InsertBefore(row, insertBeforeRow);
            }

            Cell cell = row.Elements<Cell>().FirstOrDefault(c => c.CellReference == normalizedCellRef);
            if (cell == null)
            {
                // The new cell goes before the first existing cell with a larger column index, so
                // with C5 and E5 present, adding D5 places it between them.
                int columnIndex = ConvertColumnNameToIndex(columnName);
                cell = new Cell() { CellReference = normalizedCellRef };
                Cell insertBeforeCell = row.Elements<Cell>().FirstOrDefault(c => ConvertColumnNameToIndex(
                                                    new Regex(OfficeConstants.Cellimages.RichValue.SheetDataCellReferenceRegex).Match(c.CellReference.Value).Groups[1].Value) > columnIndex);
                row.InsertBefore(cell, insertBeforeCell);
            }
            return cell;
        }

        /// <summary>
        /// Reads the letters as a bijective base-26 number: "A" is 1, "Z" is 26 and "AB" is 1*26+2
        /// = 28. Characters that are not letters are not rejected here.
        /// </summary>
        private static int ConvertColumnNameToIndex(string columnName)
        {
            int index = 0;
            string upperName = columnName.ToUpperInvariant();
            for (int i = 0; i < upperName.Length; i++)
            {
                char ch = upperName[i];
                index = index * 26 + (ch - 'A' + 1);
            }
            return index;
        }
    }
}
