/*
 * Builds the shared layout of an item detail page. The derived class fills the scroll view and the
 * three-column arrow-button grid through abstract hooks, and this base stacks them with the grid
 * at the bottom and adds the overflow toolbar. Both constructors run the same sequence: content
 * hook, corner rounding, arrow-button hook and layout, then the event hook, then the toolbar
 * items. These hooks run inside the base constructor, so overrides execute before the derived
 * constructor body and can rely only on field initializers.
 */
using static SelveVik.AWMSData;
using SelveVik.CustomControls.Effects;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.Enums;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.Views.Login;
using System;
using Xamarin.Forms;

namespace SelveVik.Views.Base
{
    public abstract class BaseItemDetailedPage : BaseContentPage
    {
        #region Fields
        /// <summary>
        /// Holds the check type as an int for ShouldAddButton. The parameterless constructor leaves
        /// it at -1, and it is set back to -1 once the shelf-movement item is added.
        /// </summary>
        private int documentType = -1;

        /// <summary>
        /// Upper region that the derived page fills. It expands vertically, which keeps the
        /// arrow-button bar below it at the bottom.
        /// </summary>
        public ScrollView scrollView = new ScrollView()
        {
            Orientation = ScrollOrientation.Vertical,
            VerticalOptions = LayoutOptions.StartAndExpand
        };

        /// <summary>
        /// The weights 0.25/0.5/0.25 make the middle cell half the width and each side cell a
        /// quarter.
        /// </summary>
        public Grid gridArrowBtn = new Grid()
        {
            Padding = new Thickness(5, 5),
            BackgroundColor = Color.White,
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) } ,
                new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) } ,
                new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) }
            },
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto }
            }
        };
       
        protected ToolbarItem tbAddCheckForPrint;
        protected ToolbarItem tbAddBarcode;
        protected ToolbarItem tbMovementShelf;
        protected ToolbarItem tbExit;
        #endregion

        #region Abstract Methods
        protected abstract void LoadPageMainContent();

        protected abstract void LoadArrowButtons();
       
        protected abstract void LoadEvents();
        #endregion

        public BaseItemDetailedPage(DocumentForCheckTypes documentForCheckType, Services.Models.Documents.Document documentHeader, GetDocumentLinesResultModel documentLines, DocumentLine currentDocumentLine, GetItemShelfLocationResultModel itemShelfLocations, string tmpShelfCode)
        {
            // Only the check type is kept from these arguments, and it decides below whether the
            // shelf-movement toolbar item appears.
            documentType = (int)documentForCheckType;
            Title = "Артикул";

            LoadMainControls();
            LoadEvents();
            LoadToolBarItems();
        }

        public BaseItemDetailedPage()
        {
            Title = "Артикул";

            LoadMainControls();
            LoadEvents();
            LoadToolBarItems();
        }

        private void LoadMainControls()
        {
            // Load Page main content
            LoadPageMainContent();

            // Reads the shared corner radius from the application resources, so that key must
            // exist and its value must convert to an int.
            RoundCornersEffect.SetCornerRadius(gridArrowBtn, (Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"])));

            // Arrow buttons: forward - backward - down
            LoadArrowButtons();

            // EndAndExpand on the inner stack takes the spare height, so the arrow grid sits at
            // the bottom under the scroll view.
            Content = new StackLayout()
            {
                Margin = new Thickness(5),
                Children =
                {
                    scrollView
                    , new StackLayout
                    {
                        VerticalOptions = LayoutOptions.EndAndExpand,
                        Children={gridArrowBtn}
                    }

                }
            };
        }

        private void LoadToolBarItems()
        {
            tbAddCheckForPrint = new ToolbarItem()
            {
                Text = "Принтиране на етикет",
                Order = ToolbarItemOrder.Secondary,
                Priority = 0,
                IsEnabled = true,
                IconImageSource = Helpers.Fonts.FAOperations.GetFontImageSource("\uF02F")
            };
            // The command path is resolved against the page's BindingContext. If that context has
            // no such property, the item gets no command.
            tbAddCheckForPrint.SetBinding(ToolbarItem.CommandProperty, "AddCheckForPrintCommand");

            tbAddBarcode = new ToolbarItem()
            {
                Text = "Добавяне на баркод",
                Order = ToolbarItemOrder.Secondary,
                Priority = 1,
                IsEnabled = true
            };
            tbAddBarcode.SetBinding(ToolbarItem.CommandProperty, "InsertBarcodeCommand");

            tbMovementShelf = new ToolbarItem()
            {
                Text = "Движение по рафт",
                Order = ToolbarItemOrder.Secondary,
                Priority = 2,
                IsEnabled = true
            };
            tbMovementShelf.SetBinding(ToolbarItem.CommandProperty, "ShelfMovementCommand");

            // Shelf movement is offered only when the business group uses shelves and the stored
            // value is a defined DocumentForCheckTypes member. For example, the -1 left by the
            // parameterless constructor passes only if the enum defines -1.
            if (LocalData.BusinessGroup.UseShelfs && ShouldAddButton(documentType))
            {
                ToolbarItems.Add(tbMovementShelf);
                documentType = -1;
            }

            tbExit = new ToolbarItem()
            {
                Text = "Изход",
                Order = ToolbarItemOrder.Secondary,
                Priority = 3,
                IsEnabled = true
            };
            // PushAsync places the login page on top of the navigation stack, so the pages opened
            // before it stay below it.
            tbExit.Clicked += async (sender, e) =>
            {
                await Navigation.PushAsync(new GoToLogin());
            };

            ToolbarItems.Add(tbAddCheckForPrint);
            ToolbarItems.Add(tbAddBarcode);
            ToolbarItems.Add(tbExit);
        }

        private bool ShouldAddButton(int documentType)
        {
            // IsDefined matches only named enum values, so an arbitrary cast integer that no
            // member carries returns false.
            return Enum.IsDefined(typeof(DocumentForCheckTypes), documentType);
        }
    }
}
