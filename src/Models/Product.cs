/*
 * Data classes for products read from JSON, with snake_case keys mapped through JsonProperty. A
 * list wrapper adds a selection flag that raises change notifications, so a bound view can track
 * which items are checked.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace AutoOrder.Models
{
    public class Product
    {
        [JsonProperty("id")]          public int Id { get; set; }
        [JsonProperty("name")]        public string Name { get; set; }
        [JsonProperty("sku")]         public string Sku { get; set; }
        /// <summary>
        /// Price stays the raw string from the JSON, so callers must parse it themselves before any
        /// arithmetic, such as setting a decimal unit price.
        /// </summary>
        [JsonProperty("price")]       public string Price { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("short_description")] public string ShortDescription { get; set; }
        [JsonProperty("images")]      public List<ProductImage> Images { get; set; }
    }

    public class ProductImage
    {
        [JsonProperty("src")] public string Src { get; set; }
    }

    public class ProductListItem : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name) =>
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));

        public Product Product { get; set; }
        private bool _isSelected;
        /// <summary>
        /// Only IsSelected raises a notification, so replacing Product after binding does not
        /// refresh the view.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }
    }
}
