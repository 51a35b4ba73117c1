/*
 * Holds a product string and its display name, both freely settable.
 */
namespace KeyLibrary.New {
	public class ProductInfo {
		public string Product { get; set; }
		public string ProductDisplayName { get; set; }
	}
}
