// Stand-in for Prime31's GoogleSkuInfo: product data answered for an asked SKU; the store's own title and price are not known here, so the title is the SKU and the price is empty.
namespace Prime31
{
	public class GoogleSkuInfo
	{
		public GoogleSkuInfo(string sku)
		{
			productId = sku;
			title = sku;
			description = string.Empty;
			price = string.Empty;
			priceCurrencyCode = string.Empty;
			type = "inapp";
		}

		public string productId { get; private set; }
		public string title { get; private set; }
		public string description { get; private set; }
		public string price { get; private set; }
		public string priceCurrencyCode { get; private set; }
		public string type { get; private set; }
	}
}
