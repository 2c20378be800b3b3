/*
 * Exports two quote items to a temporary folder and reopens the .docx to check schema validity,
 * text, table cells, total, header shading and logo embedding. Export writes to the shared
 * Settings.Default before every run, so each call replaces what earlier tests set, and writes to
 * the same quote.docx each time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AutoOrder.Helpers;
using AutoOrder.Models;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using DocumentFormat.OpenXml.Wordprocessing;
using Xunit;

namespace AutoOrder.Tests
{
    public class WordExporterTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own temp folder, which Dispose deletes with its contents.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("autoorder-").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        private static List<QuoteItem> Items() => new List<QuoteItem>
        {
            new QuoteItem { Product = new Product { Id = 1, Name = "Καφετιέρα Espresso" }, Quantity = 2, UnitPrice = 149.90m, Description = "15 bar" },
            new QuoteItem { Product = new Product { Id = 2, Name = "Μύλος Καφέ" }, Quantity = 3, UnitPrice = 10m, Description = "Κωνικός" }
        };

        private string Export(string logoPath, string accentColor)
        {
            var settings = AutoOrder.Properties.Settings.Default;
            settings.CompanyName = "Δοκιμή ΑΕ";
            settings.CompanyCity = "Αθήνα";
            settings.QuoteIntroText = "Σας ευχαριστούμε";
            settings.CompanyLogoPath = logoPath;
            settings.AccentColor = accentColor;

            string fileName = Path.Combine(_dir, "quote.docx");
            new WordExporter().Export(Items(), fileName);
            return fileName;
        }

        [Fact]
        public void ExportWritesCompanyLinesAndTotal()
        {
            using var doc = WordprocessingDocument.Open(Export("", "1565C0"), false);
            // The validator returns the schema errors it finds, and the exported file must have
            // none.
            Assert.Empty(new OpenXmlValidator().Validate(doc));
            var body = doc.MainDocumentPart.Document.Body;
            string text = body.InnerText;

            Assert.Contains("Δοκιμή ΑΕ", text);
            Assert.Contains("Σας ευχαριστούμε", text);
            var rows = body.Descendants<TableRow>().Select(r => r.Elements<TableCell>().Select(c => c.InnerText).ToArray()).ToList();
            Assert.Equal(new[] { "Περιγραφή", "Ποσότητα", "Τιμή", "Σύνολο" }, rows[0]);
            // Name and description are separate paragraphs in one cell, so InnerText joins them
            // with no space. Expected amounts use F2 in the current culture, as the exporter does.
            Assert.Equal(new[] { "Καφετιέρα Espresso15 bar", "2", $"{149.90m:F2}", $"{299.80m:F2}" }, rows[1]);
            Assert.Equal(new[] { "Μύλος ΚαφέΚωνικός", "3", $"{10m:F2}", $"{30m:F2}" }, rows[2]);
            // 2 × 149.90 + 3 × 10 = 329.80.
            Assert.Contains($"{329.80m:F2}€", text);
            // The first Shading in the body belongs to the first header cell.
            Assert.Equal("1565C0", body.Descendants<Shading>().First().Fill.Value);
        }

        [Fact]
        public void LogoIsEmbeddedOnlyWhenItsFileExists()
        {
            string logo = Path.Combine(_dir, "logo.png");
            File.WriteAllBytes(logo, Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="));
            using (var doc = WordprocessingDocument.Open(Export(logo, "1565C0"), false))
                Assert.Single(doc.MainDocumentPart.ImageParts);

            // The second export gives a logo path with no file and an empty accent colour.
            using (var doc = WordprocessingDocument.Open(Export(Path.Combine(_dir, "missing.png"), ""), false))
            {
                Assert.Empty(doc.MainDocumentPart.ImageParts);
                Assert.Contains("Δοκιμή ΑΕ", doc.MainDocumentPart.Document.Body.InnerText);
                // Χωρίς χρώμα, η κεφαλίδα παίρνει το σκούρο 212121 όπως στις ρυθμίσεις
                Assert.Equal("212121", doc.MainDocumentPart.Document.Body.Descendants<Shading>().First().Fill.Value);
            }
        }
    }
}
