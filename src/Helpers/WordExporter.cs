/*
 * Writes a quote as a Word .docx with the Open XML SDK, taking company details, logo path, intro
 * text and accent colour from the application settings. Export builds the body from top to bottom:
 * an optional logo, the company name and contact lines, a dated title, the intro, a four-column
 * table with one row per quote item, and then the grand total. TextParagraph makes every text
 * paragraph and turns line breaks in the text into Word breaks. CreateLogo stores the image as a
 * part of the main document and sizes it from the pixel dimensions that ImageSize reads out of the
 * file header.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AutoOrder.Models;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

namespace AutoOrder.Helpers
{
    public class WordExporter
    {
        public void Export(List<QuoteItem> items, string fileName)
        {
            var settings = Properties.Settings.Default;
            // An empty or missing accent colour falls back to 212121. The value is a hex RGB
            // string used for the title text and the header cell fill.
            string color = string.IsNullOrEmpty(settings.AccentColor) ? "212121" : settings.AccentColor;

            using (var doc = WordprocessingDocument.Create(fileName, WordprocessingDocumentType.Document))
            {
                var mainPart = doc.AddMainDocumentPart();
                var body = new Body();
                mainPart.Document = new Document(body);

                // Λογότυπο και στοιχεία εταιρείας
                string logoPath = settings.CompanyLogoPath;
                // When no path is set or the file does not exist, the logo is skipped and the rest
                // of the document is still written.
                if (!string.IsNullOrEmpty(logoPath) && File.Exists(logoPath))
                    body.Append(new Paragraph(new Run(CreateLogo(mainPart, logoPath))));

                body.Append(TextParagraph(settings.CompanyName, bold: true, size: 28));
                // Blank contact lines are left out. The company name and the intro text are always
                // written, even when empty.
                foreach (string line in new[] { settings.CompanyAddress, settings.CompanyCity, settings.CompanyPhone, settings.CompanyEmail })
                    if (!string.IsNullOrEmpty(line)) body.Append(TextParagraph(line));

                body.Append(TextParagraph($"Προσφορά - {DateTime.Now:dd/MM/yyyy}", bold: true, size: 32, color: color));
                body.Append(TextParagraph(settings.QuoteIntroText));

                // Πίνακας με τις στήλες της προσφοράς
                var table = new Table(new TableProperties(
                    new TableWidth { Width = "5000", Type = TableWidthUnitValues.Pct },
                    new TableBorders(
                        new TopBorder { Val = BorderValues.Single, Size = 4 },
                        new LeftBorder { Val = BorderValues.Single, Size = 4 },
                        new BottomBorder { Val = BorderValues.Single, Size = 4 },
                        new RightBorder { Val = BorderValues.Single, Size = 4 },
                        new InsideHorizontalBorder { Val = BorderValues.Single, Size = 4 },
                        new InsideVerticalBorder { Val = BorderValues.Single, Size = 4 })),
                    new TableGrid(new GridColumn { Width = "4500" }, new GridColumn { Width = "1500" },
                        new GridColumn { Width = "1500" }, new GridColumn { Width = "1500" }));

                // In Pct units the table width is in fiftieths of a percent, so 5000 is the full
                // width. The grid columns are in twips. Each header cell is filled with the accent
                // colour and holds a bold white title.
                var header = new TableRow();
                foreach (string title in new[] { "Περιγραφή", "Ποσότητα", "Τιμή", "Σύνολο" })
                    header.Append(new TableCell(
                        new TableCellProperties(new Shading { Val = ShadingPatternValues.Clear, Color = "auto", Fill = color }),
                        TextParagraph(title, bold: true, color: "FFFFFF")));
                table.Append(header);

                foreach (var item in items)
                {
                    // The first cell holds two paragraphs: the bold product name, then the
                    // description. Prices have two decimals formatted in the current culture, so
                    // the decimal separator follows the machine.
                    table.Append(new TableRow(
                        new TableCell(TextParagraph(item.Product.Name, bold: true), TextParagraph(item.Description)),
                        new TableCell(TextParagraph(item.Quantity.ToString())),
                        new TableCell(TextParagraph($"{item.UnitPrice:F2}")),
                        new TableCell(TextParagraph($"{item.TotalPrice:F2}"))));
                }
                body.Append(table);

                // An empty list gives a table with only the header and a total of 0.00. Two items
                // at 2 × 149.90 and 3 × 10 give 329.80€.
                decimal total = items.Sum(x => x.TotalPrice);
                body.Append(TextParagraph($"Σύνολο: {total:F2}€", bold: true, size: 28));

                mainPart.Document.Save();
            }
        }

        /// <summary>
        /// Returns one paragraph with a single run, and bold, colour and size apply to the whole
        /// run. size is in half-points, so the default 22 is 11 pt. color is hex RGB, or null for
        /// the default colour.
        /// </summary>
        private static Paragraph TextParagraph(string text, bool bold = false, int size = 22, string color = null)
        {
            var props = new RunProperties();
            if (bold) props.Append(new Bold());
            if (color != null) props.Append(new Color { Val = color });
            props.Append(new FontSize { Val = size.ToString() });

            // Οι αλλαγές γραμμής του κειμένου γίνονται αλλαγές γραμμής στο Word
            var run = new Run(props);
            // Null text becomes one empty Text. CRLF is normalised first, so two lines become
            // Text, Break, Text in the same run. A lone carriage return is not split.
            string[] lines = (text ?? "").Replace("\r\n", "\n").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0) run.Append(new Break());
                // Preserve keeps leading and trailing spaces.
                run.Append(new Text(lines[i]) { Space = SpaceProcessingModeValues.Preserve });
            }
            return new Paragraph(run);
        }

        private static Drawing CreateLogo(MainDocumentPart mainPart, string logoPath)
        {
            byte[] data = File.ReadAllBytes(logoPath);
            string ext = Path.GetExtension(logoPath).ToLowerInvariant();
            // Only .png and .bmp are recognised by extension, and any other extension is stored as
            // JPEG.
            var imagePart = mainPart.AddImagePart(ext == ".png" ? ImagePartType.Png : ext == ".bmp" ? ImagePartType.Bmp : ImagePartType.Jpeg);
            using (var stream = new MemoryStream(data))
                imagePart.FeedData(stream);

            // Ύψος 2 εκ. (EMU), πλάτος κατά την αναλογία της εικόνας
            var (width, height) = ImageSize(data);
            // 720000 EMU is 2 cm at 360000 EMU per cm. The width keeps the aspect ratio: for a
            // 300×150 px image, cx = 720000 × 300 / 150 = 1440000, which is 4 cm. An unreadable
            // header gives (1,1) and so a 2 cm square.
            long cy = 720000;
            long cx = cy * width / height;

            // The picture is inline, so it sits in its paragraph like text. Blip.Embed points to
            // the image part by its relationship id. DocProperties Id is fixed at 1.
            return new Drawing(new DW.Inline(
                new DW.Extent { Cx = cx, Cy = cy },
                new DW.DocProperties { Id = 1U, Name = "Logo" },
                new A.Graphic(new A.GraphicData(
                    new PIC.Picture(
                        new PIC.NonVisualPictureProperties(
                            new PIC.NonVisualDrawingProperties { Id = 0U, Name = Path.GetFileName(logoPath) },
                            new PIC.NonVisualPictureDrawingProperties()),
                        new PIC.BlipFill(new A.Blip { Embed = mainPart.GetIdOfPart(imagePart) }, new A.Stretch(new A.FillRectangle())),
                        new PIC.ShapeProperties(
                            new A.Transform2D(new A.Offset { X = 0L, Y = 0L }, new A.Extents { Cx = cx, Cy = cy }),
                            new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle })))
                { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" })));
        }

        // Διαστάσεις εικόνας png, bmp ή jpg σε pixels· τετράγωνο όταν δεν διαβάζονται
        private static (int Width, int Height) ImageSize(byte[] d)
        {
            // PNG: the signature starts 0x89 'P', and the IHDR chunk holds the width and height as
            // big-endian 32-bit values at offsets 16 and 20.
            if (d.Length > 24 && d[0] == 0x89 && d[1] == 'P')
                return (BinaryPrimitives.ReadInt32BigEndian(d.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(d.AsSpan(20)));
            // BMP: the width is at offset 18 and the height at 22, both little-endian. A negative
            // height marks a top-down bitmap, hence Math.Abs.
            if (d.Length > 26 && d[0] == 'B' && d[1] == 'M')
                return (BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(18)), Math.Abs(BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(22))));
            if (d.Length > 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                // JPEG: το πρώτο τμήμα SOFn κρατά ύψος και πλάτος
                for (int i = 2; i + 8 < d.Length && d[i] == 0xFF; i += 2 + ((d[i + 2] << 8) | d[i + 3]))
                {
                    // Segments start at offset 2, each with 0xFF, a marker byte and a big-endian
                    // length that counts itself, hence the step of 2 + length. The walk stops at
                    // the end of the data or at a byte that isn't 0xFF.
                    byte marker = d[i + 1];
                    // C0 to CF are start-of-frame markers, except C4, C8 and CC. After the length
                    // come one precision byte, then the height at i+5 and the width at i+7.
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                        return ((d[i + 7] << 8) | d[i + 8], (d[i + 5] << 8) | d[i + 6]);
                }
            }
            return (1, 1);
        }
    }
}
