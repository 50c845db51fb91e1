using System;
using SelveVik.Helpers;
using SelveVik.Services.Models.Documents.Enums;
using Xamarin.Forms;

namespace SelveVik.Models.Documents
{
    /// <summary>
    /// Row model for a document line, in the lines list and in the document reference.
    /// </summary>
    public class DocumentLineModel
    {
        public string LineId { get; set; }
        public string ItemId { get; set; }
        public string Description { get; set; }
        public string Description2 { get; set; }
        public string CatalogNo { get; set; }
        public string VendorItemNo { get; set; }
        public string ProducerName { get; set; }
        public string ItemLastShelfNo { get; set; }
        public bool ItemTracking { get; set; }
        public int OrderMultiple { get; set; }
        public DocumentForCheckTypes DocumentForCheckType { get; set; }
        public int DocumentQuantity { get; set; }
        public int Quantity { get; set; }
        public decimal CollectedQuantity { get; set; }
        public string PartNo { get; set; }
        public string SerialNo { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public int Priority { get; set; }
        public PictureInfoModel PictureInfo { get; set; }

        public bool IsVisibleDescription2 => !string.IsNullOrEmpty(Description2);

        /// <summary>
        /// A new source is built on each read. Url wins over Base64String; with neither, or no
        /// PictureInfo, the bundled placeholder file is used.
        /// </summary>
        public ImageSource ImageSource
        {
            get
            {
                if (PictureInfo?.Url != null)
                {
                    // new Uri throws UriFormatException for a relative or malformed Url, so this
                    // getter throws too.
                    return new UriImageSource { Uri = new Uri(PictureInfo.Url) };
                }
                if (PictureInfo?.Base64String != null)
                {
                    // Decoding is deferred until the stream is opened, so a malformed Base64String
                    // fails there, not in this getter.
                    return ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(PictureInfo.Base64String)));
                }
                return ImageSource.FromFile("ImgNotFound55x55.png");
            }
        }

        /// <summary>
        /// Collection into a cart counts CollectedQuantity; every other check counts Quantity.
        /// </summary>
        public decimal MarkedQuantity => DocumentForCheckType == DocumentForCheckTypes.Collection ? CollectedQuantity : Quantity;

        public string DocumentQuantityFullFormatted => "Док.: " + ((decimal)DocumentQuantity).ConvertDecimalToString();
        public string CollectedQuantityFullFormatted => "Мар.: " + MarkedQuantity.ConvertDecimalToString();

        public string DocumentQuantityShortFormatted => ((decimal)DocumentQuantity).ConvertDecimalToString();
        public string CollectedQuantityShortFormatted => MarkedQuantity.ConvertDecimalToString();
        /// <summary>
        /// DocumentQuantity is int and MarkedQuantity decimal, so the difference is decimal.
        /// Example: 5 and 7 give -2 and both labels turn Red; 5 and 5 give 0 with a Green
        /// difference label.
        /// </summary>
        public string DifferenceQuantityShortFormatted => (DocumentQuantity - MarkedQuantity).ConvertDecimalToString();
        /// <summary>
        /// Only an over-count colors the marked quantity; a shortfall leaves it
        /// TextColorPrimaryDark.
        /// </summary>
        public string CollectedQuantityLabelTextColor => MarkedQuantity > DocumentQuantity ? "Red" : "TextColorPrimaryDark";
        public string DifferenceQuantityLabelTextColor => MarkedQuantity == DocumentQuantity ? "Green" : "Red";

        public bool IsVisiblePartNo => !string.IsNullOrEmpty(PartNo);
        public bool IsVisibleExpiryDate => ExpiryDate.HasValue;
        public bool IsVisibleSerialNo => !string.IsNullOrEmpty(SerialNo);
        public string ExpiryDateFormatted => ExpiryDate?.ToString("dd.MM.yyyy");
    }
}
