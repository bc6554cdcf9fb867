/*
 * Maps a PrepaymentData row keyed by the pair of order id and prepayment id. Each row holds a
 * register id, a product name and a last update time.
 */
using System;
using System.Data.Linq.Mapping;

namespace Brarovo.Front.Api.BoiteNoire.LocalStorage
{
  [Table(Name = "PrepaymentData")]
  internal class PrepaymentDataEntityItem
  {
    [Column]
    public string PrepaymentRegisterId;

    [Column]
    public string ProductName;

    [Column]
    public DateTime UpdateDateTime;

    [Column(IsPrimaryKey = true, CanBeNull = false)]
    public Guid OrderId { get; set; }

    [Column(IsPrimaryKey = true, CanBeNull = false)]
    public Guid PrepaymentId { get; set; }

    public PrepaymentDataEntityItem()
    {
    }

    /// <summary>
    /// This constructor leaves UpdateDateTime at its default value, so callers set it themselves.
    /// </summary>
    public PrepaymentDataEntityItem(Guid orderId, Guid prepaymentId, string prepaymentRegisterId, string productName)
    {
      OrderId = orderId;
      PrepaymentId = prepaymentId;
      PrepaymentRegisterId = prepaymentRegisterId;
      ProductName = productName;
    }
  }
}
