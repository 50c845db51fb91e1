/*
 * Keeps two static lists under VelvaLixData.LocalData that any code in the app can read or
 * replace; PurchaseDocumentLinesDirectPage resets CheckedItems.
 */
using SelveVik.Models.Documents;
using SelveVik.Services.Models;
using SelveVik.Services.Models.Custom.VelvaLix;
using System.Collections.Generic;

namespace CustomPackages
{
    public class VelvaLixData
    {
        public class LocalData
        {
            public static List<ItemInBox> AllBoxItems { get; set; } = new List<ItemInBox>();
            public static List<DocumentLineItem> CheckedItems { get; set; } = new List<DocumentLineItem>();
        }
    }

}
