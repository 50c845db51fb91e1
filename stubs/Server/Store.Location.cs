// Part of the stand-in for the WMS API server (stubs/Server): shelves and stock moves.
namespace SelveVik.Stubs.Server
{
    /// <summary>
    /// Item locations: shelves by code, and stock moved between shelves.
    /// </summary>
    public partial class Store
    {
        /// <summary>
        /// A shelf or cart of the business group by its id or its code, scanned with or without the
        /// leading '#'.
        /// </summary>
        public ShelfData FindShelf(string businessGroupId, string code)
        {
            var id = code;
            code = (code ?? "").Trim().TrimStart('#');
            return Shelves.FirstOrDefault(sh => sh.BusinessGroup_Id == businessGroupId
                && (sh.Id == id || string.Equals(sh.ShelfCode.TrimStart('#'), code, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// The stock row of an item on a shelf (shelfId null: not on a shelf), made if missing.
        /// </summary>
        public StockData StockRow(string businessGroupId, string itemId, string shelfId)
        {
            var row = Stock.FirstOrDefault(st => st.BusinessGroup_Id == businessGroupId && st.ItemId == itemId && st.ShelfId == shelfId);
            if (row == null)
            {
                row = new StockData { BusinessGroup_Id = businessGroupId, ItemId = itemId, ShelfId = shelfId };
                Stock.Add(row);
            }
            return row;
        }

        /// <summary>
        /// Moves a quantity of an item onto (positive) or off (negative) a shelf, and records it.
        /// </summary>
        public void MoveStock(string businessGroupId, string itemId, ShelfData shelf, decimal quantity, string documentId)
        {
            StockRow(businessGroupId, itemId, shelf?.Id).Quantity += quantity;
            if (shelf != null)
            {
                ShelfMovements.Add(new ShelfMovementData { BusinessGroup_Id = businessGroupId, ItemId = itemId, ShelfCode = shelf.ShelfCode, Quantity = quantity, DocumentId = documentId, Date = DateTime.Now });
            }
        }

        /// <summary>
        /// The items in stock on a shelf.
        /// </summary>
        public IEnumerable<string> ItemIdsOnShelf(string shelfId)
        {
            return Stock.Where(x => x.ShelfId == shelfId && x.Quantity > 0).Select(x => x.ItemId).Distinct();
        }
    }
}
