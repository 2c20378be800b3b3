/*
 * Builds a price quote from shop products: a search fills a checkable product list, checked
 * products go into an observable quote collection bound to the grid, and the total follows changes
 * to that collection and to each item in it. A non-empty quote can be exported to a Word file,
 * which is then opened. Searches go through App.WooService, so this window expects login to have
 * set it first.
 */
using AutoOrder.Helpers;
using AutoOrder.Models;
using AutoOrder.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AutoOrder.Properties;
using Microsoft.Win32;

namespace AutoOrder.Views
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Grid source; all adds and removes go through this collection so the grid and the total
        /// stay in step.
        /// </summary>
        private ObservableCollection<QuoteItem> _quoteItems = new ObservableCollection<QuoteItem>();

        public MainWindow()
        {
            InitializeComponent();
            DgQuote.ItemsSource = _quoteItems;

            // Subscribes to each added item's PropertyChanged so edits to quantity or price in the
            // grid recompute the total; any add or remove also recomputes it.
            _quoteItems.CollectionChanged += (s, e) => 
            {
                if (e.NewItems != null)
                {
                    foreach (QuoteItem item in e.NewItems)
                        item.PropertyChanged += (si, ei) => UpdateTotal();
                }
                UpdateTotal();
            };
        }

        private async void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            await SearchProducts();
        }

        private async void TxtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                await SearchProducts();
        }

        /// <summary>
        /// An empty or whitespace-only query does nothing; the button shows an hourglass while the
        /// request runs and is restored afterwards.
        /// </summary>
        private async System.Threading.Tasks.Task SearchProducts()
        {
            string query = TxtSearch.Text.Trim();
            if (string.IsNullOrEmpty(query)) return;

            BtnSearch.IsEnabled = false;
            BtnSearch.Content = "⏳";

            // Relies on App.WooService, which stays null until login succeeds.
            var products = await App.WooService.SearchProductsAsync(query);

            // Μετατροπή σε ProductListItem με Checkbox
            var listItems = products.Select(p => new ProductListItem
            {
                Product = p,
                IsSelected = false
            }).ToList();

            // Replaces the list on each search, so checks on earlier results are lost.
            LstProducts.ItemsSource = listItems;

            BtnSearch.IsEnabled = true;
            BtnSearch.Content = "🔍";

            if (products.Count == 0)
                MessageBox.Show("Δεν βρέθηκαν προϊόντα.", "Αναζήτηση", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// A product already in the quote, matched by Id, gets its quantity raised by one instead
        /// of a second row.
        /// </summary>
        private void BtnAddToQuote_Click(object sender, RoutedEventArgs e)
        {
            var selected = LstProducts.Items.Cast<ProductListItem>().Where(x => x.IsSelected).ToList();
            if (selected.Count == 0)
            {
                MessageBox.Show("Τσέκαρε τουλάχιστον ένα προϊόν.", "Προσοχή", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            foreach (var item in selected)
            {
                var selectedProduct = item.Product;
                var existing = _quoteItems.FirstOrDefault(x => x.Product.Id == selectedProduct.Id);
                if (existing != null)
                    existing.Quantity++;
                else
                {
                    // Prefers the short description and falls back to the full one when the short
                    // one is null, empty or whitespace.
                    string cleanText = !string.IsNullOrWhiteSpace(selectedProduct.ShortDescription)
                        ? StripHtml(selectedProduct.ShortDescription)
                        : StripHtml(selectedProduct.Description);

                    // Parsed with InvariantCulture and NumberStyles.Any, so "12.50" gives 12.50
                    // and "1,250.00" gives 1250; an empty or unparsable price becomes 0.
                    decimal priceValue = decimal.TryParse(selectedProduct.Price, System.Globalization.NumberStyles.Any,
                        System.Globalization.CultureInfo.InvariantCulture, out decimal p) ? p : 0;

                    _quoteItems.Add(new QuoteItem
                    {
                        Product = selectedProduct,
                        Quantity = 1,
                        UnitPrice = priceValue,
                        Description = cleanText
                    });
                }
            }

            UpdateTotal();

            // Καθαρίζουμε τα checkboxes
            foreach (ProductListItem pli in LstProducts.Items)
                pli.IsSelected = false;
        }

        private void BtnRemoveItem_Click(object sender, RoutedEventArgs e)
        {
            // Each row's remove button has that row's QuoteItem as its DataContext.
            if (sender is Button btn && btn.DataContext is QuoteItem item)
            {
                _quoteItems.Remove(item);
                UpdateTotal();
            }
        }

        private void UpdateTotal()
        {
            // Sums each item's TotalPrice and shows two decimals with the current culture's
            // separator, e.g. 12.5 shows as "12.50€" or "12,50€".
            decimal total = _quoteItems.Sum(x => x.TotalPrice);
            TxtTotal.Text = $"{total:F2}€";
        }

        /// <summary>
        /// Example: "&lt;p&gt;A&amp;amp;B&lt;/p&gt;" becomes " A&amp;B " after tags and entities,
        /// then "AκαιB" after the replacements, whitespace collapse and trim.
        /// </summary>
        private string StripHtml(string html)
        {
            if (string.IsNullOrEmpty(html)) return string.Empty;

            // 1. Αφαίρεση όλων των tags HTML (<...>)
            string text = Regex.Replace(html, "<.*?>", " ");

            // 2. Αποκωδικοποίηση οντοτήτων HTML (&nbsp;, &euro; κτλ.)
            text = WebUtility.HtmlDecode(text);

            // 3. ΑΝΤΙΚΑΤΑΣΤΑΣΕΙΣ (Για να κλείσουν οι "σελίδες" στο τέλος των γραμμών)
            text = text.Replace("&", "και")   // Το πιο σημαντικό!
                       .Replace("<", "(")
                       .Replace(">", ")")
                       .Replace("\"", "'")
                       .Replace("\r\n", " ")
                       .Replace("\n", " ")
                       .Replace("\r", " ")
                       .Replace("\t", " ");

            // 4. Καθαρισμός περίσσιων κενών
            text = Regex.Replace(text, @"\s+", " ");

            return text.Trim();
        }

        private void BtnSettings_Click(object sender, RoutedEventArgs e)
        {
            var settingsWindow = new SettingsWindow();
            // Opened modally with no owner set.
            settingsWindow.ShowDialog();
        }

        private void BtnAbout_Click(object sender, RoutedEventArgs e)
        {
            var aboutWindow = new AboutWindow { Owner = this };
            aboutWindow.ShowDialog();
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            // An empty quote stops the export before the save dialog appears.
            if (_quoteItems.Count == 0)
            {
                MessageBox.Show("Η προσφορά είναι άδεια!", "Προσοχή", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var dialog = new SaveFileDialog
            {
                Filter = "Word Document (*.docx)|*.docx",
                FileName = $"Προσφορά_{DateTime.Now:yyyyMMdd_HHmm}.docx"
            };

            // The suggested file name carries the current date and time to the minute.
            if (dialog.ShowDialog() == true)
            {
                try
                {
                    var exporter = new WordExporter();
                    // Passes a copy of the current items as a list.
                    exporter.Export(_quoteItems.ToList(), dialog.FileName);
                    // After the success message it tries to open the saved file in its default
                    // program; a failure to open is ignored since the file is already written.
                    MessageBox.Show("✅ Η προσφορά αποθηκεύτηκε επιτυχώς!", "Επιτυχία", MessageBoxButton.OK, MessageBoxImage.Information);

                    // Άνοιγμα του αρχείου
                    try { Process.Start(new ProcessStartInfo { FileName = dialog.FileName, UseShellExecute = true }); }
                    catch { }
                }
                catch (Exception ex)
                {
                    // Any exception from the export is shown in a message box and the quote stays
                    // as it was.
                    MessageBox.Show("Σφάλμα κατά την εξαγωγή:\n" + ex.Message, "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
