/*
 * Summarises one client's purchase figures for PurchaseDirectClientsListView, which binds Name,
 * Count and the two formatted totals.
 */
using SelveVik.Helpers;

namespace CustomPackages.UserInterface.ListViews.Models
{
    public class PurchaseClientInfoLVModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int Count { get; set; }
        public int TotalQty { get; set; }

        public decimal TotalWeight { get; set; }


        /// <summary>
        /// The integer total is cast to decimal to use the shared formatter.
        /// </summary>
        public string TotalQtyFormatted => ((decimal)TotalQty).ConvertDecimalToString() ?? "";

       public string TotalWeightFormatted => (TotalWeight).ConvertDecimalToString() ?? "";
        
    }
}
