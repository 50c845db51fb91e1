using System;
using SelveVik.Helpers;
using SelveVik.Models.Documents;
using Xamarin.Forms;

namespace SelveVik.Models.Revision
{
    /// <summary>
    /// Row model for an item of a revision.
    /// </summary>
    public class RevisionLineModel
    {
        public string ItemId { get; set; }
        public string Description { get; set; }
        public decimal Quantity { get; set; }
        public PictureInfoModel PictureInfo { get; set; }

        /// <summary>
        /// Formats Quantity; this model has no separate document quantity.
        /// </summary>
        public string DocumentQuantityFormatted => Quantity.ConvertDecimalToString();

        /// <summary>
        /// Same order as DocumentLineModel.ImageSource: Url first, then Base64String, then the
        /// placeholder file.
        /// </summary>
        public ImageSource ImageSource
        {
            get
            {
                if (PictureInfo?.Url != null)
                {
                    return new UriImageSource { Uri = new Uri(PictureInfo.Url) };
                }
                if (PictureInfo?.Base64String != null)
                {
                    return ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(PictureInfo.Base64String)));
                }
                return ImageSource.FromFile("ImgNotFound55x55.png");
            }
        }
    }
}
