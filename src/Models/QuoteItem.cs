/*
 * A quote line that clamps quantity to at least one. It also raises notifications for the derived
 * total whenever quantity or unit price changes, so bound totals stay current.
 */
using System.ComponentModel;

namespace AutoOrder.Models
{
    public class QuoteItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public Product Product { get; set; }

        private int _quantity;
        public int Quantity
        {
            get => _quantity;
            set
            {
                // Δεν επιτρέπει κενό ή 0 — minimum 1
                if (value < 1) value = 1;
                _quantity = value;
                OnPropertyChanged(nameof(Quantity));
                OnPropertyChanged(nameof(TotalPrice));
            }
        }

        private decimal _unitPrice;
        public decimal UnitPrice
        {
            get => _unitPrice;
            set
            {
                _unitPrice = value;
                OnPropertyChanged(nameof(UnitPrice));
                OnPropertyChanged(nameof(TotalPrice));
            }
        }

        /// <summary>
        /// TotalPrice has no backing field, so both setters raise its notification themselves. For
        /// example, Quantity 3 and UnitPrice 2.50 gives 7.50.
        /// </summary>
        public decimal TotalPrice => Quantity * UnitPrice;

        public string Description { get; set; } = string.Empty;
    }
}
