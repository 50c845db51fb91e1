/*
 * Builds, in code, a Xamarin.Forms page that collects a source box, an article, a quantity and a
 * target box, and hands every value and action to ChangeArticlePackageViewModel through bindings.
 * The constructor creates the view model and sets it as BindingContext, then builds the layout: an
 * info banner, a seven-row grid of labels and entries, and a transfer button. Return keys on three
 * entries and the button run view-model commands. The page's own logic is focus: OnAppearing
 * subscribes four handlers to the view model's focus events, and each handler focuses its entry on
 * the UI thread after a short delay. The constructor must run LoadViewModel first, because
 * OnAppearing reads vm.
 */
using SelveVik.CustomControls;
using SelveVik.CustomControls.Effects;
using FAIconOperations = SelveVik.Helpers.Fonts.FAOperations;
using SelveVik.Views.Base;
using System;
using CustomPackages.ViewModels.Packages;
using CustomPackages.Resources;
using Xamarin.Forms;

namespace CustomPackages.Views.Packages
{
    public class ChangeArticlePackagePage : BaseContentPage
    {
        /// <summary>
        /// These entries are fields because the focus handlers reach them after construction. The
        /// labels stay locals, since only their bindings update them.
        /// </summary>
        CustomEntry enFromBox, enItem, enQtyInPackage, enQty, enToBox;

        /// <summary>
        /// This is the same instance as BindingContext, so the focus events subscribed in
        /// OnAppearing come from the object that the bindings read and write.
        /// </summary>
        ChangeArticlePackageViewModel vm;

        public ChangeArticlePackagePage()
        {
            Title = PackagesResource.ChangeArticlePackage;

            LoadViewModel();

            LoadMainControls();

            LoadEvents();
        }

        /// <summary>
        /// Subscribing here rather than in the constructor ties the handlers to each appearance of
        /// the page.
        /// </summary>
        protected override void OnAppearing()
        {
            vm.FocusFromBoxEntry += FocusFromBoxEntry;
            vm.FocusToBoxEntry += FocusToBoxEntry;
            vm.FocusItemEntry += FocusItemEntry;
            vm.FocusQtyEntry += FocusQtyEntry;

            // This runs the same delayed path as a view-model request. The from-box entry gets
            // focus about 250 ms after OnAppearing, not during it.
            FocusFromBoxEntry(true);

            base.OnAppearing();
        }

        #region Controls

        void LoadViewModel()
        {
            // The chained assignment makes vm and BindingContext one object. Every binding path
            // below, such as "FromBoxValue", resolves against it. The page's Navigation is passed
            // in for the view model's own use.
            BindingContext = vm = new ChangeArticlePackageViewModel(Navigation);
        }

        void LoadMainControls()
        {
            // There are two Auto columns, so the icon takes its own width and the message takes
            // what it needs beside it.
            var gridInfo = new Grid
            {
                Padding = new Thickness(5, 5),
                BackgroundColor = Color.White,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            // The ResourceDictionary indexer throws KeyNotFoundException if "mediumCornerRadius"
            // is absent. Convert.ToInt32 then needs a value it can convert.
            RoundCornersEffect.SetCornerRadius(gridInfo, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            // The glyph is rendered at size 28 but requested at 20 by 20, so the image scales it
            // down into the first column.
            var imgInfo = new Image
            {
                Source = FAIconOperations.GetFontImageSource("\uF05A", (Color)Application.Current.Resources["colorAccentLightBlue"], 28),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 20,
                HeightRequest = 20
            };

            var MsgInfo = new Label
            {
                Text = PackagesResource.ChangeArticlePackagePageInfoMsg,
                LineHeight = 1,
                FontSize = 15,
                LineBreakMode = LineBreakMode.WordWrap
            };

            // Children.Add takes the column first and then the row, so the icon sits at column 0
            // and the message at column 1 of the single row.
            gridInfo.Children.Add(imgInfo, 0, 0);
            gridInfo.Children.Add(MsgInfo, 1, 0);

            // The star weights sum to 1.1, so each column gets its weight divided by 1.1: about
            // 36%, 23%, 18% and 23% of the width. The rows hold, in order: the from-box caption,
            // the from-box entry, the article caption, the article entry, the quantity row, the
            // to-box caption and the to-box entry.
            Grid gridMain = new Grid
            {
                Padding = new Thickness(8, 8),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.StartAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star)}
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                }
            };

            RoundCornersEffect.SetCornerRadius(gridMain, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            // Each caption spans columns 0–1 (about 59%). The bound value label beside it spans
            // columns 2–3 (about 41%).
            Label lbFromBox, lbFromBoxV, lbArticle, lbArticleV, lbQtyInPackage, lbQty, lbToBox, lbToBoxV;
            gridMain.Children.Add(lbFromBox = new Label()
            {
                Text = PackagesResource.FromBox + ":",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            }, 0, 0);
            
            Grid.SetColumnSpan(lbFromBox, 2);

            gridMain.Children.Add(lbFromBoxV = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["ColorAccentLightBlue"]
            }, 2, 0);

            Grid.SetColumnSpan(lbFromBoxV, 2);

            // This shows the view model's FromBoxNo next to the caption. The user cannot edit a
            // Label, so in practice the text only flows from the view model.
            lbFromBoxV.SetBinding(Label.TextProperty, "FromBoxNo", BindingMode.TwoWay);

            // TabIndex runs 0 to 3 across from-box, item, quantity and to-box. The
            // quantity-in-package entry has no TabIndex and is disabled, so it is left out of that
            // order.
            gridMain.Children.Add(enFromBox = new CustomEntry
            {
                FontSize = 17,
                TextColor = Color.FromHex("#898e91"),
                CornerRadius = 6,
                Keyboard = Keyboard.Default,
                IsCurvedCornersEnabled = true,
                BorderColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
                HeightRequest = 38,
                PlaceholderColor = Color.Gray,
                FontAttributes = FontAttributes.Bold,
                TabIndex = 0,
                Placeholder = PackagesResource.SearchByBoxNo
            }, 0, 1);

            Grid.SetColumnSpan(enFromBox, 4);

            // The typed text goes to FromBoxValue as the user types. Pressing return then runs
            // FromBoxCommand, which reads that value from the view model.
            enFromBox.SetBinding(CustomEntry.TextProperty, "FromBoxValue", BindingMode.TwoWay);

            enFromBox.SetBinding(CustomEntry.ReturnCommandProperty, "FromBoxCommand", BindingMode.Default);

            gridMain.Children.Add(lbArticle = new Label()
            {
                Text = PackagesResource.Article + ":",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            }, 0, 2);

            Grid.SetColumnSpan(lbArticle, 2);

            gridMain.Children.Add(lbArticleV = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["ColorAccentLightBlue"],
            }, 2, 2);

            Grid.SetColumnSpan(lbArticleV, 2);
            
            // In Default mode a Label's Text binding is one-way, so ItemId only displays what the
            // view model sets.
            lbArticleV.SetBinding(Label.TextProperty, "ItemId", BindingMode.Default);

            gridMain.Children.Add(enItem = new CustomEntry
            {
                FontSize = 17,
                TextColor = Color.FromHex("#898e91"),
                CornerRadius = 6,
                Keyboard = Keyboard.Default,
                IsCurvedCornersEnabled = true,
                BorderColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
                HeightRequest = 38,
                PlaceholderColor = Color.Gray,
                FontAttributes = FontAttributes.Bold,
                TabIndex = 1,
                Placeholder = PackagesResource.SearchByItem
            }, 0, 3);

            Grid.SetColumnSpan(enItem, 4);

            // The item entry works like the from-box entry: its text goes to ItemValue, and the
            // return key runs ItemCommand.
            enItem.SetBinding(CustomEntry.TextProperty, "ItemValue", BindingMode.TwoWay);

            enItem.SetBinding(CustomEntry.ReturnCommandProperty, "ItemCommand", BindingMode.Default);

            gridMain.Children.Add(lbQtyInPackage = new Label()
            {
                Text = PackagesResource.QtyPackage ?? string.Empty,
                FontSize = 17,
                VerticalOptions = LayoutOptions.Center,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            }, 0, 4);

            // Because IsEnabled is false, this entry only displays QtyInPackage and cannot take
            // focus from the user.
            gridMain.Children.Add(enQtyInPackage = new CustomEntry
            {
                FontSize = 17,
                TextColor = Color.FromHex("#898e91"),
                CornerRadius = 6,
                Keyboard = Keyboard.Default,
                IsCurvedCornersEnabled = true,
                BorderColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
                HeightRequest = 38,
                PlaceholderColor = Color.Gray,
                FontAttributes = FontAttributes.Bold,
                IsEnabled = false
            }, 1, 4);

            enQtyInPackage.SetBinding(CustomEntry.TextProperty, "QtyInPackage", BindingMode.Default);

            gridMain.Children.Add(lbQty = new Label()
            {
                Text = PackagesResource.Qty ?? string.Empty,
                FontSize = 17,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            }, 2, 4);

            // The quantity entry has no return command, so its value reaches the view model only
            // through the two-way Qty binding. ReturnType.Next only sets the key shown on the
            // keyboard.
            gridMain.Children.Add(enQty = new CustomEntry
            {
                FontSize = 17,
                TextColor = Color.FromHex("#898e91"),
                CornerRadius = 6,
                Keyboard = Keyboard.Default,
                IsCurvedCornersEnabled = true,
                BorderColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
                HeightRequest = 38,
                PlaceholderColor = Color.Gray,
                FontAttributes = FontAttributes.Bold,
                TabIndex = 2,
                ReturnType = ReturnType.Next,
            }, 3, 4);

            enQty.SetBinding(CustomEntry.TextProperty, "Qty", BindingMode.TwoWay);

            gridMain.Children.Add(lbToBox = new Label()
            {
                Text = PackagesResource.ToBox + ":",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            }, 0, 5);
            
            Grid.SetColumnSpan(lbToBox, 2);

            gridMain.Children.Add(lbToBoxV = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["ColorAccentLightBlue"],
            }, 2, 5);

            Grid.SetColumnSpan(lbToBoxV, 2);

            lbToBoxV.SetBinding(Label.TextProperty, "ToBoxNo", BindingMode.TwoWay);

            // The to-box entry is the last in the tab order. Its Done key runs ToBoxCommand after
            // ToBoxValue has been pushed through the two-way binding.
            gridMain.Children.Add(enToBox = new CustomEntry
            {
                FontSize = 17,
                TextColor = Color.FromHex("#898e91"),
                CornerRadius = 6,
                Keyboard = Keyboard.Default,
                IsCurvedCornersEnabled = true,
                BorderColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
                HeightRequest = 38,
                PlaceholderColor = Color.Gray,
                FontAttributes = FontAttributes.Bold,
                TabIndex = 3,
                Placeholder = PackagesResource.SearchByBoxNo,
                ReturnType = ReturnType.Done
            }, 0, 6);

            Grid.SetColumnSpan(enToBox, 4);

            enToBox.SetBinding(CustomEntry.TextProperty, "ToBoxValue", BindingMode.TwoWay);

            enToBox.SetBinding(CustomEntry.ReturnCommandProperty, "ToBoxCommand", BindingMode.Default);

            // This wraps the grid with the shared content style and primary background, so the
            // form shows as one rounded card below the banner.
            var layoutMain = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],  
                Children = { gridMain }
            };

            RoundCornersEffect.SetCornerRadius(layoutMain, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            // The button and its StackLayout both use EndAndExpand, which pushes the button toward
            // the bottom of the page. The 15-unit bottom margin keeps it off the edge.
            var btnEdit = new Button()
            {
                Text = PackagesResource.TransferPackage,
                TextTransform = TextTransform.Uppercase,
                FontSize = 14,
                Margin = new Thickness { Bottom = 15 },
                Padding = new Thickness { Top = 5, Left = 5, Right = 5, Bottom = 5 },
                BackgroundColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
                TextColor = Color.White,
                CornerRadius = 6,
                HeightRequest = 38,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.EndAndExpand
            };

            // The transfer button runs the view model's edit command. The view model shows the
            // button through IsVisibleBtnTransfer.
            btnEdit.SetBinding(Button.CommandProperty, "EditCommand", BindingMode.Default);
            btnEdit.SetBinding(Button.IsVisibleProperty, "IsVisibleBtnTransfer", BindingMode.Default);

            var layoutButton = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Children = { btnEdit }
            };

            // The children stack top to bottom in this order: banner, form card, button area.
            var layout = new StackLayout
            {
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                Children = { gridInfo, layoutMain, layoutButton }
            };

            Content = layout;
        }

        #endregion

        #region Events

        void LoadEvents()
        {
            
        }

        /// <summary>
        /// A false argument does nothing. A true argument posts work to the UI thread and returns
        /// at once. The work waits 250 ms and then focuses the from-box entry, so the view model
        /// may raise the event from any thread.
        /// </summary>
        void FocusFromBoxEntry(bool obj)
        {
            if (obj)
            {
                Device.BeginInvokeOnMainThread(async () => {
                    await System.Threading.Tasks.Task.Delay(250);
                    enFromBox.Focus();
                });
            }
        }

        /// <summary>
        /// This is the same pattern for the to-box entry: posted to the UI thread, delayed 250 ms,
        /// and skipped when the flag is false.
        /// </summary>
        void FocusToBoxEntry(bool obj)
        {
            if (obj)
            {
                Device.BeginInvokeOnMainThread(async () => {
                    await System.Threading.Tasks.Task.Delay(250);
                    enToBox.Focus();
                });
            }
        }

        /// <summary>
        /// This is the same pattern for the item entry. It lets the view model move focus to the
        /// article field after a box is handled.
        /// </summary>
        void FocusItemEntry(bool obj)
        {
            if (obj)
            {
                Device.BeginInvokeOnMainThread(async () => {
                    await System.Threading.Tasks.Task.Delay(250);
                    enItem.Focus();
                });
            }
        }

        /// <summary>
        /// This is the same pattern for the editable quantity entry, not the disabled
        /// quantity-in-package entry.
        /// </summary>
        void FocusQtyEntry(bool obj)
        {
            if (obj)
            {
                Device.BeginInvokeOnMainThread(async () => {
                    await System.Threading.Tasks.Task.Delay(250);
                    enQty.Focus();
                });
            }
        }

        #endregion
    }
}
