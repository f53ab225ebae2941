/*
 * Embeds pictures inside worksheet cells of an existing workbook held in a stream, using the
 * rich-value parts that spreadsheet readers resolve for in-cell images. Write removes duplicate
 * pictures and stores one image part per distinct picture. It then writes four linked XML parts
 * whose entries line up by position: relationship, rich value, future metadata and value metadata.
 * Finally it points every listed cell at its picture's value-metadata entry. The workbook must not
 * already contain a drawings part related to the workbook part. The stream is opened for editing,
 * and the document is saved when it is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    public static class ExcelInCellPictureWriter
    {
        public static void Write(MemoryStream workbookStream, IList<ExcelInCellPicture> pictures)
        {
            // With no pictures the stream is returned as is, without being opened as a
            // spreadsheet.
            if (pictures == null || pictures.Count == 0)
            {
                return;
            }

            using (SpreadsheetDocument spreadsheet = SpreadsheetDocument.Open(workbookStream, true))
            {
                WorkbookPart workbookPart = spreadsheet.WorkbookPart;
                // Only parts related directly to the workbook part are inspected here.
                if (workbookPart.Parts.Any(p => p.OpenXmlPart is DrawingsPart))
                {
                    throw new Exception("Unsupported picture usage within images: Cannot combine floating pictures and in-cell pictures in the same document");
                }

                // Keys are byte arrays, so duplicates are detected by array instance and not by
                // content. For pictures A, B, A, where both A entries share one array, the map
                // becomes A→1 and B→2, and only two image parts are written.
                Dictionary<byte[], uint> distinctPicturesIndexMap = new Dictionary<byte[], uint>();
                List<ExcelInCellPicture> distinctPictures = new List<ExcelInCellPicture>();
                foreach (ExcelInCellPicture picture in pictures)
                {
                    if (distinctPicturesIndexMap.ContainsKey(picture.ImageBytes))
                    {
                        continue;
                    }

                    distinctPictures.Add(picture);
                    distinctPicturesIndexMap.Add(picture.ImageBytes, (uint)distinctPictures.Count); // sheetMetadata valueMetadata uses index-1 based
                }

                // Each image part is created as a child of this relationship part, so the
                // relationship ids are collected in distinct-picture order. The nth rel element
                // then points at the nth distinct picture.
                ExtendedPart richValueRelPart = workbookPart.AddExtendedPart("http://schemas.microsoft.com/office/2022/10/relationships/richValueRel", "application/vnd.ms-excel.richvaluerel+xml", "xml"); // RDRICHVALUEREL
                {
                    List<string> richImageRelIds = new List<string>();
                    foreach (ExcelInCellPicture picture in distinctPictures)
                    {
                        Stream stream;
                        // The content type comes from the extension, and the part's file extension
                        // is that extension without its leading dot.
                        ExtendedPart imagePart = richValueRelPart.AddExtendedPart("http://schemas.openxmlformats.org/officeDocument/2006/relationships/image", GetFileType(picture.Extension), picture.Extension.TrimStart('.'));
                        using (stream = imagePart.GetStream(FileMode.Create))
                        {
                            stream.Write(picture.ImageBytes, 0, picture.ImageBytes.Length);
                        }

                        richImageRelIds.Add(richValueRelPart.GetIdOfPart(imagePart));
                    }

                    // The parts chain by zero-based position: rel i, rich value i, future-metadata
                    // block i and value-metadata block i all describe distinct picture i.
                    WriteXmlToPart(richValueRelPart, GetRichValueRelXml(richImageRelIds));
                    WriteXmlToPart(workbookPart.AddExtendedPart("http://schemas.microsoft.com/office/2017/06/relationships/rdRichValueStructure", "application/vnd.ms-excel.rdrichvaluestructure+xml", "xml"), GetRichValueStructureXml());
                    WriteXmlToPart(workbookPart.AddExtendedPart("http://schemas.microsoft.com/office/2017/06/relationships/rdRichValue", "application/vnd.ms-excel.rdrichvalue+xml", "xml"), GetRichValueXml(distinctPictures.Count));
                    WriteXmlToPart(workbookPart.AddExtendedPart("http://schemas.openxmlformats.org/officeDocument/2006/relationships/sheetMetadata", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheetMetadata+xml", "xml"), GetSheetMetaDataXml(distinctPictures.Count));

                    // Every listed picture is written, duplicates included, so several cells can
                    // share one stored image through the same metadata index.
                    foreach (var picture in pictures)
                    {
                        SetCellError(workbookPart, picture, distinctPicturesIndexMap[picture.ImageBytes]);
                    }
                }
            }
        }

        /// <summary>
        /// Matching ignores case and expects the leading dot. A null extension or any unlisted one
        /// falls back to image/jpeg.
        /// </summary>
        private static string GetFileType(string extension)
        {
            switch ((extension ?? string.Empty).ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";

                case ".png":
                    return "image/png";

                case ".gif":
                    return "image/gif";

                default:
                    return "image/jpeg";
            }
        }

        private static void WriteXmlToPart(OpenXmlPart part, string xml)
        {
            // FileMode.Create replaces any existing part content, and the encoder writes UTF-8
            // without a byte order mark.
            using (StreamWriter writer = new StreamWriter(part.GetStream(FileMode.Create), new UTF8Encoding(false)))
            {
                writer.Write(xml);
            }
        }

        private static string GetRichValueRelXml(List<string> richImageRelIds)
        {
            StringBuilder builder = new StringBuilder(@"<?xml version=""1.0"" encoding=""UTF-8"" standalone=""yes""?>");

            builder.Append(@"<richValueRels xmlns=""http://schemas.microsoft.com/office/spreadsheetml/2022/richvaluerel"" xmlns:r=""http://schemas.openxmlformats.org/officeDocument/2006/relationships"">");

            foreach (string relId in richImageRelIds)
            {
                builder.Append(@"<rel r:id=""").Append(relId).Append(@"""/>");
            }

            builder.Append(@"</richValueRels>");

            return builder.ToString();
        }

        private static string GetRichValueStructureXml()
        {
            return @"<?xml version=""1.0"" encoding=""UTF-8"" standalone=""yes""?>"
                + @"<rvStructures xmlns=""http://schemas.microsoft.com/office/spreadsheetml/2017/richdata"" count=""1"">"
                + @"<s t=""_localImage"">"
                + @"<k n=""_rvRel:LocalImageIdentifier"" t=""i""/>"
                + @"<k n=""CalcOrigin"" t=""i""/>"
                + @"</s>"
                + @"</rvStructures>";
        }

        /// <summary>
        /// Each rich value uses structure 0, the only _localImage structure. Its first value is the
        /// zero-based rel index, and its second fills the CalcOrigin key declared there.
        /// </summary>
        private static string GetRichValueXml(int imageCount)
        {
            StringBuilder builder = new StringBuilder(@"<?xml version=""1.0"" encoding=""UTF-8"" standalone=""yes""?>");
            builder.Append(@"<rvData xmlns=""http://schemas.microsoft.com/office/spreadsheetml/2017/richdata"" count=""").Append(imageCount).Append(@""">");

            for (int i = 0; i < imageCount; i++)
            {
                builder.Append(@"<rv s=""0""><v>").Append(i).Append(@"</v><v>").Append('5').Append(@"</v></rv>");
            }

            builder.Append(@"</rvData>");

            return builder.ToString();
        }

        private static string GetSheetMetaDataXml(int imageCount)
        {
            StringBuilder builder = new StringBuilder(@"<?xml version=""1.0"" encoding=""UTF-8"" standalone=""yes""?>");
            builder.Append(@"<metadata xmlns=""http://schemas.openxmlformats.org/spreadsheetml/2006/main"" xmlns:xlrd=""http://schemas.microsoft.com/office/spreadsheetml/2017/richdata"">")
                   .Append(@"<metadataTypes count=""1"">")
                   .Append(@"<metadataType name=""XLRICHVALUE"" minSupportedVersion=""120000"" copy=""1"" pasteAll=""1"" pasteValues=""1"" merge=""1"" splitFirst=""1"" rowColShift=""1"" clearFormats=""1"" clearComments=""1"" assign=""0"" coerce=""1"" cellMeta=""1""/>")
                   .Append(@"</metadataTypes>")
                   .Append(@"<futureMetadata name=""XLRICHVALUE"" count=""").Append(imageCount).Append(@""">");

            for (int i = 0; i < imageCount; i++)
            {
                // Future-metadata block i references rich value i.
                builder.Append(@"<bk><extLst><ext uri=""{3e2802c4-a4d2-4d8b-9148-e3be6c30e623}""><xlrd:rvb i=""").Append(i).Append(@"""/></ext></extLst></bk>");
            }

            builder.Append(@"</futureMetadata>")
                   .Append(@"<valueMetadata count=""").Append(imageCount).Append(@""">");

            for (int i = 0; i < imageCount; i++)
            {
                // Value-metadata block i uses the first and only metadata type, XLRICHVALUE, and
                // points at future-metadata block i. The cell's one-based vm then selects it: vm 2
                // → block 1 → rich value 1 → rel 1 → second distinct image.
                builder.Append(@"<bk><rc t=""1"" v=""").Append(i).Append(@"""/></bk>");
            }

            builder.Append(@"</valueMetadata>")
                   .Append(@"</metadata>");

            return builder.ToString();
        }

        private static void SetCellError(WorkbookPart workbookPart, ExcelInCellPicture picture, uint distinctPictureIndex)
        {
            // The worksheet is found by exact name, and First throws if no sheet has that name.
            Sheet sheet = workbookPart.Workbook.Sheets.Elements<Sheet>().First(s => s.Name == picture.WorksheetName);
            Cell targetCell = GetCell(((WorksheetPart)workbookPart.GetPartById(sheet.Id)).Worksheet.GetFirstChild<SheetData>(), picture.CellAddress);
            // Any existing formula, value or inline string is dropped. The cell keeps the error
            // #VALUE! as its stored value, and the picture is reached through its vm index.
            targetCell.RemoveAllChildren();

            targetCell.DataType = CellValues.Error;
            targetCell.CellValue = new CellValue("#VALUE!");
            targetCell.ValueMetaIndex = distinctPictureIndex;
        }

        private static Cell GetCell(SheetData sheetData, string cellReference)
        {
            // Only a plain column-and-row reference passes, so "$A$1" or "A1:B2" throws.
            var match = System.Text.RegularExpressions.Regex.Match(cellReference, @"^([a-zA-Z]+)([0-9]+)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                throw new Exception("Unsupported image cell address " + cellReference + ": Expected a single cell address like BC217");
            }

            string columnName = match.Groups[1].Value.ToUpperInvariant();
            // The row is parsed as a number, so "a007" becomes reference "A7". A value beyond uint
            // range throws.
            uint rowIndex = uint.Parse(match.Groups[2].Value);
            string reference = columnName + rowIndex;
            Row row = sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex == rowIndex);
            if (row == null)
            {
                row = new Row() { RowIndex = rowIndex };
                // The new row goes before the first row with a higher index, or at the end when
                // none exists, which keeps rows in ascending order.
                Row refRow = sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex > rowIndex);
                sheetData.InsertBefore(row, refRow);
            }

            Cell cell = row.Elements<Cell>().FirstOrDefault(c => c.CellReference == reference);
            if (cell == null)
            {
                cell = new Cell { CellReference = reference };
                int cellColumnSort = ParseColumnIndex(columnName);
                // Each existing cell's column comes from its reference's leading letters. A cell
                // without a reference yields 0 and is never chosen as the insertion point.
                Cell refCell = row.Elements<Cell>().FirstOrDefault(c => ParseColumnIndex(new string((c.CellReference?.Value ?? string.Empty).TakeWhile(char.IsLetter).ToArray())) > cellColumnSort);
                row.InsertBefore(cell, refCell);
            }

            return cell;
        }

        /// <summary>
        /// Letters are read as bijective base 26: "A" is 1, "Z" is 26, "AA" is 27 and "BC" is
        /// 2×26+3 = 55. An empty name gives 0.
        /// </summary>
        private static int ParseColumnIndex(string columnName)
        {
            int result = 0;
            string column = columnName.ToUpperInvariant();
            for (int i = 0; i < column.Length; i++)
            {
                char ch = column[i];
                result = result * 26 + (ch - 'A' + 1);
            }

            return result;
        }
    }
}
