namespace Monster.IAP
{
	/// <summary>
	/// A product of the store as the buy popups show it: its id and its localized price.
	/// </summary>
	public class ProductDetails
	{
		public string id;
		public string price;

		public ProductDetails(string id, string price)
		{
			this.id = id;
			this.price = price;
		}
	}
}
