/*
 * Builds the detail page for one item of a box: its id, description, box number, package quantity
 * and marked quantity, plus a numeric entry and a button for marking a quantity. The constructor
 * keeps the item and box, creates the view model as binding context, builds the layout against
 * that view model's properties and then hooks the entry's Completed event. Marking can start from
 * the button's bound MarkQuantityCommand, from completing the entry, or from the Enter message
 * received while the page is shown; the last two call vm.MarkQuantity directly. The view model can
 * ask the page to refocus the entry through its FocusEntryQty event.
 */
using System;
using System.Threading.Tasks;
using CustomPackages.ViewModels.Packages;
using SelveVik.CustomControls;
using SelveVik.CustomControls.Effects;
using SelveVik.Services.Models.Custom.VelvaLix;
using SelveVik.Views.Base;
using Xamarin.Forms;

namespace CustomPackages.Views.Packages
{
    public class RevisionPackageDetailedPage : BaseContentPage
    {
        /// <summary>
        /// Quantity input placed in column 1 of the third row of the stats card; its Text is bound
        /// two-way to MarkedQuantity in LoadPageMainContent, and the cast needs a Color stored
        /// under colorAccentLightBlue in the application resources.
        /// </summary>
        public CustomEntry enMarkQty = new CustomEntry
        {
            FontSize = 17,
            TextColor = Color.FromHex("#898e91"),
            CornerRadius = 6,
            Keyboard = Keyboard.Numeric,
            IsCurvedCornersEnabled = true,
            BorderColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
            HorizontalTextAlignment = TextAlignment.Center,
            HeightRequest = 38,
            PlaceholderColor = Color.Gray,
            FontAttributes = FontAttributes.Bold
        };
        /// <summary>
        /// Caption shown in column 0 of the same row as the entry.
        /// </summary>
        public Label qtyText = new Label
        {
            Text = "Брой :",
            FontSize = 17,
            TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            VerticalOptions = LayoutOptions.Center
        };
        /// <summary>
        /// Takes columns 2 and 3 of the entry's row; its Command is bound to MarkQuantityCommand,
        /// so a tap goes through the view model's command rather than through MarkQuantity here.
        /// </summary>
        public Button btnMarkQty = new Button
        {
            Text = "Маркирай",
            TextTransform = TextTransform.Uppercase,
            FontSize = 14,
            Padding = new Thickness()
            {
                Top = 5,
                Left = 5,
                Right = 5,
                Bottom = 5,
            },
            BackgroundColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
            TextColor = Color.White,
            CornerRadius = 6,
            HeightRequest = 38,
        };
        /// <summary>
        /// Set by LoadViewModel and stays null until then; OnAppearing and MarkQuantity both call
        /// into it.
        /// </summary>
        public CustomPackages.ViewModels.Packages.RevisionPackageDetailedPageViewModel vm;

        private ItemInBox currentItem;
        private BoxVelvaLix currentBox;

        /// <summary>
        /// LoadViewModel runs first because LoadPageMainContent binds to the context it sets and
        /// later handlers use vm; LoadEvents comes last so the Completed handler is attached to the
        /// finished entry.
        /// </summary>
        public RevisionPackageDetailedPage(ItemInBox currentItem, BoxVelvaLix currentBox)
        {
            Title = "Артикул";

            this.currentItem = currentItem;
            this.currentBox = currentBox;

            LoadViewModel();
            LoadPageMainContent();
            LoadEvents();
        }

        /// <summary>
        /// The Enter subscription lives only while the page is visible, because OnDisappearing
        /// removes it, so an Enter pressed on another page does not mark here.
        /// </summary>
        protected override void OnAppearing()
        {
            MessagingCenter.Subscribe<Object>(this, "MessagingCallback_PressedButton_Enter", async (obj) =>
            {
                await vm.MarkQuantity();
            });

            // Focuses the entry each time the page shows, then lets the view model request focus
            // again through its event.
            FocusEntryQty(true);
            vm.FocusEntryQty += FocusEntryQty;
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<Object>(this, "MessagingCallback_PressedButton_Enter");
            base.OnDisappearing();
        }

        /// <summary>
        /// Virtual so a derived page can swap in another view model; it receives this page's
        /// Navigation with the item and box from the constructor.
        /// </summary>
        public virtual void LoadViewModel()
        {
            BindingContext = vm = new RevisionPackageDetailedPageViewModel(Navigation, currentItem, currentBox);
        }

        protected void LoadPageMainContent()
        {
            // Card for the item id (row 0) and description (row 1), with one star column filling
            // the width.
            var gridCmdBgItemId = new Grid
            {
                RowSpacing = 1,
                Padding = new Thickness(8, 8),
                BackgroundColor = Color.White,
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) } },
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto },
                    new RowDefinition {Height = GridLength.Auto },
                    new RowDefinition {Height = GridLength.Auto }
                }
            };
            // The resource value goes through Convert.ToInt32, so mediumCornerRadius must hold
            // something convertible to an integer.
            RoundCornersEffect.SetCornerRadius(gridCmdBgItemId, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            var lblItmId = new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextTransform = TextTransform.Uppercase,
                FontSize = 20,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };
            lblItmId.SetBinding(Label.TextProperty, "ItemId");

            var lblItmDesc = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };
            lblItmDesc.SetBinding(Label.TextProperty, "Description");
            // The description row disappears when IsVisibleDescription is false, leaving only the
            // id.
            lblItmDesc.SetBinding(IsVisibleProperty, "IsVisibleDescription");

            gridCmdBgItemId.Children.Add(lblItmId, 0, 0);
            gridCmdBgItemId.Children.Add(lblItmDesc, 0, 1);

            // One-row card showing the box number bound to BoxNo.
            var gridCmdCellNo = new Grid
            {
                RowSpacing = 1,
                Padding = new Thickness(8, 8),
                BackgroundColor = Color.White,
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) } },
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto },
                }
            };
            RoundCornersEffect.SetCornerRadius(gridCmdCellNo, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            var lblResCellNoStat = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };
            lblResCellNoStat.SetBinding(Label.TextProperty, "BoxNo");

            gridCmdCellNo.Children.Add(lblResCellNoStat, 0, 0);

            // Four equal quarter columns: in rows 0 and 1 each caption and value spans two
            // columns, so each takes half the width; in row 2 caption and entry take a quarter
            // each and the button the last half.
            var gridCmdBgCellStat = new Grid
            {
                Padding = new Thickness(8, 8),
                BackgroundColor = Color.White,
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(0.25, GridUnitType.Star) },
                    new ColumnDefinition {Width = new GridLength(0.25, GridUnitType.Star) },
                    new ColumnDefinition {Width = new GridLength(0.25, GridUnitType.Star) },
                    new ColumnDefinition {Width = new GridLength(0.25, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto },
                    new RowDefinition {Height = GridLength.Auto },
                    new RowDefinition {Height = GridLength.Auto }
                }
            };
            RoundCornersEffect.SetCornerRadius(gridCmdBgCellStat, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            var lblDocQtySta = new Label()
            {
                Text = "Пакет:",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };
            var lblDocQty = new Label()
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };
            lblDocQty.SetBinding(Label.TextProperty, "DocumentQuantityFormatted");

            var lblBoxScQtyStat = new Label()
            {
                Text = "Маркирани:",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };
            var lblBoxScQty = new Label()
            {
                FontSize = 17,
                TextColor = Color.FromHex("#898e91")
            };
            lblBoxScQty.SetBinding(Label.TextProperty, "CollectedQuantityFormatted");

            // Two-way, so digits typed in the entry reach MarkedQuantity and a value the view
            // model sets, for example after marking, shows back in the entry.
            enMarkQty.SetBinding(Entry.TextProperty, new Binding("MarkedQuantity", BindingMode.TwoWay));

            btnMarkQty.SetBinding(Button.CommandProperty, "MarkQuantityCommand");

            // Row 0 shows the package quantity, row 1 the marked quantity, row 2 the input line.
            gridCmdBgCellStat.Children.Add(lblDocQtySta, 0, 0);
            Grid.SetColumnSpan(lblDocQtySta, 2);
            gridCmdBgCellStat.Children.Add(lblDocQty, 2, 0);
            Grid.SetColumnSpan(lblDocQty, 2);

            gridCmdBgCellStat.Children.Add(lblBoxScQtyStat, 0, 1);
            Grid.SetColumnSpan(lblBoxScQtyStat, 2);
            gridCmdBgCellStat.Children.Add(lblBoxScQty, 2, 1);
            Grid.SetColumnSpan(lblBoxScQty, 2);

            gridCmdBgCellStat.Children.Add(qtyText, 0, 2);
            gridCmdBgCellStat.Children.Add(enMarkQty, 1, 2);
            gridCmdBgCellStat.Children.Add(btnMarkQty, 2, 2);
            Grid.SetColumnSpan(btnMarkQty, 2);

            // Stacks the three cards top to bottom, styled by the mainContentStackLayout resource.
            var mainScrollView = new StackLayout
            {
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                Children =
                {
                    gridCmdBgItemId,
                    gridCmdCellNo,
                    gridCmdBgCellStat
                }
            };

            Content = mainScrollView;
        }

        protected void LoadEvents()
        {
            // Pressing return on the numeric keyboard marks the quantity just as the Enter message
            // does.
            enMarkQty.Completed += async (sender, e) => { await MarkQuantity(sender); };
        }

        /// <summary>
        /// The typed quantity reaches the view model through the two-way binding, not as an
        /// argument, so only vm.MarkQuantity is awaited.
        /// </summary>
        protected async Task MarkQuantity(object sender)
        {
            var result = ((Entry)sender).Text;
            await vm.MarkQuantity();
        }

        /// <summary>
        /// Does nothing for false; for true it waits 250 ms on the main thread before focusing the
        /// entry.
        /// </summary>
        private void FocusEntryQty(bool obj)
        {
            if (obj)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(250);
                    enMarkQty.Focus();
                });
            }
        }
    }
}
