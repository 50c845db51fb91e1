/*
 * Shows a reference for one document as two tabs. Both tabs are built from the same document,
 * check type, send/receive type and shelf code collection, and differ only in the reference type
 * each page is asked to load.
 */
using FAIconOperations = SelveVik.Helpers.Fonts.FAOperations;
using SelveVik.Models.Documents.Enums;
using SelveVik.Models.References.Enums;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.Enums;
using SelveVik.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelveVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReferencesTabbedPage : TabbedPage
    {
        public ReferencesTabbedPage(DocumentForCheckTypes documentForCheckType, DocumentForCheckSendReceiveTypes documentForCheckSendReceiveType, Document documentHeader, string currentShelfCodeCollection)
        {
            InitializeComponent();

            // The title joins a fixed prefix with the document number, so documentHeader must not
            // be null.
            this.Title = "Справка - " + documentHeader.DocumentNo;

            // The first tab asks its page for the GetDifferences reference.
            this.Children.Add(new BaseReferenceDocumentPage(documentForCheckType, documentForCheckSendReceiveType, documentHeader, ReferencesType.GetDifferences, currentShelfCodeCollection)
            {
                Title = "Разлики",
                IconImageSource = FAIconOperations.GetFontImageSource("\uF328")
            });

            // The second tab gets the same inputs but asks for GetAll.
            this.Children.Add(new BaseReferenceDocumentPage(documentForCheckType, documentForCheckSendReceiveType, documentHeader, ReferencesType.GetAll, currentShelfCodeCollection)
            {
                Title = "Всички",
                IconImageSource = FAIconOperations.GetFontImageSource("\uF46D")
            });
        }
    }
}
