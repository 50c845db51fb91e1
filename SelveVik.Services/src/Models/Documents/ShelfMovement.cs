using System;

namespace SelveVik.Services.Models.Documents
{
    public class ShelfMovement
    {
        public DateTime Date { get; set; }
        public decimal Quantity { get; set; }
        public string ShelfCode { get; set; }
    }
}
