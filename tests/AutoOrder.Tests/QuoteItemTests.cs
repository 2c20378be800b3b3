/*
 * Checks that QuoteItem keeps Quantity at least 1, that TotalPrice is Quantity × UnitPrice, and
 * that each change raises PropertyChanged for the property and then for TotalPrice.
 */
using System.Collections.Generic;
using AutoOrder.Models;
using Xunit;

namespace AutoOrder.Tests
{
    public class QuoteItemTests
    {
        [Fact]
        public void QuantityIsAtLeastOneAndTotalFollowsQuantityAndPrice()
        {
            var item = new QuoteItem { Quantity = 0, UnitPrice = 12.50m };
            Assert.Equal(1, item.Quantity);
            Assert.Equal(12.50m, item.TotalPrice);

            // Το MainWindow ξαναϋπολογίζει το σύνολο όταν αλλάζει το TotalPrice
            var changed = new List<string>();
            item.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            item.Quantity = 3;
            Assert.Equal(37.50m, item.TotalPrice);
            item.UnitPrice = 2m;
            Assert.Equal(6m, item.TotalPrice);
            // 3 × 12.50 = 37.50, then 3 × 2 = 6.
            Assert.Equal(new[] { "Quantity", "TotalPrice", "UnitPrice", "TotalPrice" }, changed);

            item.Quantity = -4;
            Assert.Equal(1, item.Quantity);
        }
    }
}
