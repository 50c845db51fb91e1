/*
 * Builds the data for a page that confirms moving items from one shelf to another. The constructor
 * stores the source and destination shelf codes and descriptions. It then parses a packed item
 * string into a private list and copies those entries into an observable collection for display.
 * The parse must run before the copy, because the copy reads only the private list.
 */
using SelveVik.Helpers;
using SelveVik.Models.Documents.Relocation;
using SelveVik.ViewModels.DocumentPage.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace SelveVik.ViewModels.DocumentPage.LocationAndRelocationPage
{
    public class RelocationItemsConfirmationPageViewModel : BaseItemDetailedPageViewModel
    {
        /// <summary>
        /// The shelf codes and descriptions are set once, in the constructor, from its arguments.
        /// </summary>
        private string toShelfCode;
        private string fromShelfCode;
        private string fromShelfDescr;
        private string toShelfDescr;

        private string itemsQuantity;
        /// <summary>
        /// Holds the parsed entries in input order. Only SplitItemQuantityString fills it, and
        /// CreateDocumentLinesCollection reads it.
        /// </summary>
        private List<ItemRelocationModel> itemsQuantitySource;

        /// <summary>
        /// The destination shelf code comes before the source code in the arguments, and the item
        /// string sits between the codes and the descriptions.
        /// </summary>
        public RelocationItemsConfirmationPageViewModel(INavigation navigation, string toShelfCode, string fromShelfCode,string itemsQuantity,string fromShelfDescr,string toShelfDescr)
            : base(navigation)
        {
            ToShelfCode = toShelfCode;
            FromShelfCode = fromShelfCode;
            FromShelfDescr = fromShelfDescr;
            ToShelfDescr = toShelfDescr;
            // Both collections must exist before the parse and copy calls below, because those
            // calls add to them.
            ItemsQuantityCollection = new ObservableCollection<ItemRelocationModel>();
            itemsQuantitySource = new List<ItemRelocationModel>();
            SplitItemQuantityString(itemsQuantity);
            CreateDocumentLinesCollection();
        }

        /// <summary>
        /// Holds new copies of each parsed entry, not the same instances as the private list.
        /// </summary>
        public ObservableCollection<ItemRelocationModel> ItemsQuantityCollection { get;  set; }

        public string FromShelfCode
        {
            get
            {
                return fromShelfCode;
            }
            set
            {
                SetProperty(ref fromShelfCode, value);
            }
        }
        
        public string ToShelfCode
        {
            get
            {
                return toShelfCode;
            }
            set
            {
                SetProperty(ref toShelfCode, value);
            }
        }
        
        /// <summary>
        /// Unlike the code properties, this setter and the ToShelfDescr setter assign the field
        /// directly instead of going through SetProperty.
        /// </summary>
        public string FromShelfDescr
        {
            get
            {
                return fromShelfDescr;
            }
            set
            {
                fromShelfDescr = value;
            }
        }
        
        public string ToShelfDescr
        {
            get
            {
                return toShelfDescr;
            }
            set
            {
                toShelfDescr = value;
            }
        }

        private void CreateDocumentLinesCollection()
        {
            // Clearing first keeps a repeated call from adding the lines twice.
            ItemsQuantityCollection.Clear();
            foreach (var documentLine in itemsQuantitySource)
            {
                ItemsQuantityCollection.Add(new ItemRelocationModel()
                {
                    ItemId = documentLine.ItemId,
                    QuantityOrSerialNum = documentLine.QuantityOrSerialNum 
                });
            }
        }
        /// <summary>
        /// Input is entries split by ';', each with fields split by '^'. Empty entries are
        /// dropped, but empty fields are kept in place. For example, "A1^5^SN;B2^^X9" gives
        /// ["A1","5","SN"] for the first entry and ["B2","","X9"] for the second. A null string
        /// throws before any item is added.
        /// </summary>
        private void SplitItemQuantityString(string itemsQuantity)
        {
            var itemsQuantityEntries = itemsQuantity.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in itemsQuantityEntries)
            {
                var itemQuantity = new ItemRelocationModel();
                // Each entry needs at least three fields. With fewer, reading index 2 throws
                // IndexOutOfRangeException.
                var itemFields = item.Split(new string[] { "^" }, StringSplitOptions.None);

                var itemId = itemFields[0];
                var quantity = 0.0M;
                var serialNum = "";

                // When the third field is exactly "SN", the second field is parsed as a decimal,
                // formatted by StringHelper and given a suffix, so "A1^5^SN" shows the formatted 5
                // followed by that suffix. Any other third field is shown as "SN " plus that
                // field, so "B2^^X9" shows "SN X9" and its empty second field is never parsed.
                if (itemFields[2] == "SN")
                {
                    // decimal.Parse uses the current culture and throws on an empty or malformed
                    // field.
                    quantity = decimal.Parse(itemFields[1]);
                    itemQuantity.QuantityOrSerialNum = StringHelper.ConvertDecimalToString(quantity)+" бр.";
                }
                else
                {
                    serialNum = itemFields[2];
                    itemQuantity.QuantityOrSerialNum = "SN "+serialNum;
                }

                itemQuantity.ItemId = itemId;
                itemsQuantitySource.Add(itemQuantity);
            }
        }
    }
}
