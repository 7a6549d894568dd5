/*
 * Request shapes for a player's report, with Type and UserPlatform carried as numbers, and for a
 * store purchase, whose price is a decimal.
 */
namespace Norvelia.Core.Shared.Models.Client
{
    public class ReportModel
    {
        public int Type { get; set; }
        public string UserContent { get; set; }
        public string UserEmail { get; set; }
        public int UserPlatform { get; set; }
    }

    public class TransactionModel
    {
        public string ProductId { get; set; }
        public decimal PurchasePrice { get; set; }
        public string StoreId { get; set; }
        public string TransactionId { get; set; }
    }
}
