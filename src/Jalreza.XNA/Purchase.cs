using System;

namespace Jalreza.XNA
{
  /// <summary>
  /// Object containing localized information about a product being sold.
  /// </summary>
  public class Purchase
  {
    public String Id
    { get; set; }

    /// <summary>
    /// Display text; PriceUSD carries the numeric amount.
    /// </summary>
    public String Price
    { get; set; }

    public String Title
    { get; set; }

    public String Description
    { get; set; }

    public float PriceUSD
    { get; set; }

    public int CurrencyCount
    { get; set; }
  }
}
