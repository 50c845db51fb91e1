/*
 * Builds a page that shows the lines of one document and, over the shared SignalR user hub, tells
 * the user when others have the same document open. The constructor stores the header and mode
 * values, creates the view model, builds the layout, binds the controls, adds toolbar items, then
 * registers with the hub and announces itself. OnAppearing and OnDisappearing pair up: one adds
 * the barcode-scanner subscription and the hub handler and reloads the first page of lines, the
 * other removes both. The list view fetches further pages when its last item appears, and tapped
 * rows go to the view model.
 */
using FFImageLoading.Forms;
using SelveVik.CustomControls.Effects;
using SelveVik.Helpers.Fonts;
using SelveVik.ViewModels.DocumentPage;
using SelveVik.Models.Documents;
using Microsoft.AspNetCore.SignalR.Client;
using SelveVik.Services.Models;
using SelveVik.Services.Models.Documents;
using SelveVik.Models.Documents.Enums;
using SelveVik.UserInterface.ListViews;
using SelveVik.ViewModels.Base;
using SelveVik.Services.Models.Documents.Enums;
using SelveVik.Views.Login;
using SelveVik.Managers;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using System.Collections.Generic;

namespace SelveVik.Views.Base
{
    public class BaseDocumentLinesPage : BaseContentPage
    {
        #region Controls

        // Bindable and Visual Controls 
        private SearchBar _sbSearchBar;
        /// <summary>
        /// Only _slListView and _slGrid are placed in Content; their visibility comes from view
        /// model bindings, so both start hidden until the view model sets those flags.
        /// </summary>
        protected StackLayout _slButtons, _slListView, _slGrid;

        /// <summary>
        /// Each item is created in LoadToolBarItems, but some are added to ToolbarItems only when
        /// their condition holds, so an assigned field does not mean the item is shown.
        /// </summary>
        ToolbarItem tbAddDocumentForPrint, tbExit, tbReference, tbEndingWithDifferences, tbDetailedPackages, tbChangeCartShelf, tbRemovePreCollection;
        /// <summary>
        /// lblShelfCart is placed only when a shelf/cart code is given and lblPackage only when it
        /// is not, so only one of the two is in the layout.
        /// </summary>
        private Label lblShelfCart, lblPackage;
        private DocumentLinesListView _lvDocumentLines;

        #endregion

        #region Global Variables

        /// <summary>
        /// View Model
        /// </summary>
        protected DocumentLinesPageViewModel vm;

        /// <summary>
        /// Document Header, parameter passing from parent view
        /// </summary>
        protected Document documentHeader;

        /// <summary>
        /// Document check type
        /// </summary>
        protected DocumentForCheckTypes documentForCheckType;

        /// <summary>
        /// Document Type                                             
        /// </summary>
        protected DocumentForCheckSendReceiveTypes documentForCheckSendReceiveType;

        /// <summary>
        /// Shelf Cart for trading document
        /// </summary>
        protected string currentShelfCodeCollection;

        /// <summary>
        /// Registration of the "ReceiveUpdatedUsers" handler on the shared connection
        /// </summary>
        private IDisposable _receiveUpdatedUsersHandler;

        #endregion

        #region Constructor

        /// <summary>
        /// The header must not be null, because the view model, toolbar setup and title all read
        /// it. A null currentShelfCodeCollection selects the package layout and the
        /// ending-with-differences menu item; any non-null value selects the shelf/cart layout and
        /// the change-cart item.
        /// </summary>
        public BaseDocumentLinesPage(DocumentForCheckTypes documentForCheckType, DocumentForCheckSendReceiveTypes documentForCheckSendReceiveType, string currentShelfCodeCollection, Document documentHeader)
        {
            #region Controls with full design
            // Controls are created before any Load method runs, because those methods add them to
            // layouts and bind them.
            _sbSearchBar = new SearchBar
            {
                Placeholder = "Търсене по код",
                BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["BackgroundColorPrimary"]
            };

            _slButtons = new StackLayout { Orientation = StackOrientation.Horizontal };
            _slListView = new StackLayout { IsVisible = false, Orientation = StackOrientation.Horizontal };
            _slGrid = new StackLayout { IsVisible = false, Orientation = StackOrientation.Horizontal };

            lblShelfCart = new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextTransform = TextTransform.Uppercase,
                TextColor = (Color)Xamarin.Forms.Application.Current.Resources["textColorPrimary"],
                FontSize = 14
            };

            lblPackage = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                FontAttributes = FontAttributes.Bold,
                TextTransform = TextTransform.Uppercase,
                TextColor = (Color)Xamarin.Forms.Application.Current.Resources["colorAccentLightBlue"],
                FontSize = 14
            };
            _lvDocumentLines = new DocumentLinesListView();

            #endregion

            // These assignments must come before LoadViewModel, which passes all four values to
            // the view model constructor.
            this.documentHeader = documentHeader;
            this.documentForCheckType = documentForCheckType;
            this.documentForCheckSendReceiveType = documentForCheckSendReceiveType;
            this.currentShelfCodeCollection = currentShelfCodeCollection;

            // The view model must exist first: LoadMainControls reads vm.DocumentLinesCollection
            // for the list source and LoadToolBarItems calls vm.UsePackages().
            LoadViewModel();
            LoadMainControls();
            LoadEvents();
            LoadToolBarItems();

            // With DocumentNo "125" and ContragentName "Alpha", for example, the title reads
            // "125-Alpha".
            this.Title = $"{documentHeader.DocumentNo}-{documentHeader.ContragentName}";

            #region SignalR Logic for document
            try
            {
                // An empty ConnectionId on either hub connection causes both connections to be
                // stopped and SignalR to be set up again before this page uses them.
                if (string.IsNullOrEmpty(AWMSData.UserHubConnection.ConnectionId) || string.IsNullOrEmpty(AWMSData.NotificationHubConnection.ConnectionId))
                {
                    // .Wait() blocks the constructor until the restart finishes, so the handler
                    // below is registered on the reinitialised connection.
                    Task.Run(async () =>
                    {
                        await AWMSData.UserHubConnection.StopAsync();
                        await AWMSData.NotificationHubConnection.StopAsync();
                        AWMSData.InitializeSignalR();
                    }).Wait();
                }
                #region recieve broadcast, everyone that works with the same document recieves broadcast
                // Each page instance adds a handler for "ReceiveUpdatedUsers" on the shared
                // connection. It is removed in OnDisappearing and added again in OnAppearing.
                _receiveUpdatedUsersHandler = AWMSData.UserHubConnection.On<HashSet<UserHubConnectionModel>, string>("ReceiveUpdatedUsers",
                    ((connectedUsers, idOfUserOpenedTheDocument) =>
                    {
                        // The hub sends the full set of users on this document together with the
                        // id of the user who just opened it.
                        OnIdConnected(connectedUsers, idOfUserOpenedTheDocument);
                    }));

                #endregion

                #region start process of connected users
                // Sends this user's id, the document number and the business group id. The hub is
                // then expected to broadcast ReceiveUpdatedUsers to everyone on the document. The
                // constructor blocks until the send completes; any exception in this block is
                // caught and dropped, so the page still opens.
                Task.Run(() => AWMSData.UserHubConnection.SendAsync("IncreaseCountOfConnectedUsers", AWMSData.Settings.UserId, this.documentHeader.DocumentNo, AWMSData.Settings.BussinesGroupId)).Wait();
                #endregion
            }
            catch (Exception ex)
            {
            }
            #endregion
        }


        /// <summary>
        /// Works in one of two ways. If the current user is the one who opened the document, it
        /// shows an alert naming the others already there. If someone else opened it, it forwards a
        /// NewUserInDocumentModel through MessagingCenter and plays a notification sound.
        /// </summary>
        void OnIdConnected(HashSet<UserHubConnectionModel> connectedUsers, string idOfUserOpenedTheDocument)
        {
            // The set includes the user who opened the document, so one is subtracted. With 3
            // users, countOfOtherUsers is 2. With 1 user it is 0 and nothing happens.
            int countOfOtherUsers = connectedUsers.Count - 1;
            // ReceiveNotifications goes through Convert.ToBoolean, so notifications also depend on
            // the setting and not only on the user count.
            if ((countOfOtherUsers > 0) && Convert.ToBoolean(AWMSData.Settings.ReceiveNotifications))
            {
                #region show message if there are other users in the document
                if (AWMSData.Settings.UserId == idOfUserOpenedTheDocument)
                {
                    if (connectedUsers.Any(u => u.UserId != AWMSData.Settings.UserId))
                    {
                        // The Bulgarian verb is singular for one other user and plural for more,
                        // so the phrase agrees with the count.
                        string isOrAre = countOfOtherUsers > 1 ? "събират" : "събира";
                        // Ids are joined with commas and the opener is left out. For users A, B
                        // and C, where A opened the document, the message starts "B,C" followed by
                        // the plural verb.
                        string message = string.Join(",", connectedUsers.Select(u => u.UserId).Where(u => u != idOfUserOpenedTheDocument)) + $" {isOrAre} този документ.";
                        UserDialogs.Instance.Alert(message, "Внимание", "Ok");
                        AudioPlayerManager.Play();
                    }
                }
                else if (AWMSData.Settings.UserId != idOfUserOpenedTheDocument)
                {
                    // Other parts of the app receive this through the
                    // "NewUserOpenedDocumentSubscription" message, with the page itself as the
                    // sender.
                    NewUserInDocumentModel newUser = new NewUserInDocumentModel
                    {
                        UserId = idOfUserOpenedTheDocument,
                        DocumentNo = documentHeader.DocumentNo
                    };
                    MessagingCenter.Send<object, NewUserInDocumentModel>(this, "NewUserOpenedDocumentSubscription", newUser);
                    AudioPlayerManager.PlayNotification();
                }
                #endregion
            }
        }

        #endregion

        #region Page Overrides
        /// <summary>
        /// async void lets the page lifecycle continue while CreatePageCollection is awaited, so
        /// base.OnAppearing runs only after the first page of lines has loaded.
        /// </summary>
        protected async override void OnAppearing()
        {
            // Scanned codes reach the view model only while the page is visible, because
            // OnDisappearing removes this subscription.
            MessagingCenter.Subscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner", async (obj, param) =>
            {
                await vm.ScannerBarcodeOperations(param);
            });

            // The null check stops a second handler from being added while the constructor's
            // registration is still in place. After OnDisappearing the field is null, so the
            // handler is added again here.
            if (_receiveUpdatedUsersHandler == null)
            {
                // With a null UserHubConnection the field stays null, and the page gets no user
                // updates until it appears again with a connection.
                _receiveUpdatedUsersHandler = AWMSData.UserHubConnection?.On<HashSet<UserHubConnectionModel>, string>("ReceiveUpdatedUsers",
                    (connectedUsers, idOfUserOpenedTheDocument) => OnIdConnected(connectedUsers, idOfUserOpenedTheDocument));
            }

            await vm.CreatePageCollection();

            // The search text is cleared on each appearance after the collection is rebuilt, so a
            // returning user sees the search box empty.
            _sbSearchBar.Text = null;

            base.OnAppearing();
        }

        /// <summary>
        /// Disposing the registration removes only this page's handler from the shared connection.
        /// Setting the field to null lets OnAppearing add it again later.
        /// </summary>
        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner");

            _receiveUpdatedUsersHandler?.Dispose();
            _receiveUpdatedUsersHandler = null;

            base.OnDisappearing();

        }
        #endregion

        #region Page Methods

        #region Load View Model Method.
        /// <summary>
        /// Self Explaining
        /// </summary>
        protected virtual void LoadViewModel()
        {
            // The page becomes the binding context, so child controls resolve their bindings
            // against this view model once they are placed in Content.
            BindingContext = vm = new DocumentLinesPageViewModel(Navigation, documentForCheckType, documentForCheckSendReceiveType, currentShelfCodeCollection, documentHeader);
        }
        #endregion

        #region Load Design Elements Methods

        // Load Main Page Design Elements Method
        private void LoadMainControls()
        {
            // Both helpers fill _slListView and _slGrid before they are added to Content below.
            LoadDocumentsListViewControls();
            LoadLinesFinishedMessage();

            // In shelf/cart mode the shelf/cart label sits above the search bar. Otherwise the
            // package label sits below the search bar, and its visibility comes from
            // IsVisiblePackageLabel.
            if (currentShelfCodeCollection != null)
            {
                Content = new StackLayout
                {
                    Style = (Style)Xamarin.Forms.Application.Current.Resources["mainContentStackLayout"],
                    Children = {
                    lblShelfCart,
                    _sbSearchBar,
                    _slListView,
                    _slGrid,
                }
                };
            }
            else
            {

                Content = new StackLayout
                {
                    Style = (Style)Xamarin.Forms.Application.Current.Resources["mainContentStackLayout"],
                    Children = {
                    _sbSearchBar,
                    lblPackage,
                    _slListView,
                    _slGrid,
                }
                };
            }

        }

        /// <summary>
        /// Self Explaining
        /// </summary>
        protected virtual void LoadEvents()
        {
            _sbSearchBar.SetBinding(SearchBar.TextProperty, nameof(vm.SearchText));
            _sbSearchBar.SetBinding(SearchBar.SearchCommandProperty, @"SearchCommand");
            // The search command receives the search bar's own current Text as its parameter, read
            // straight from the control instead of from the view model.
            _sbSearchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding { Source = _sbSearchBar, Path = "Text" });

            lblShelfCart.SetBinding(Label.TextProperty, nameof(vm.ShelfCartText));
            lblPackage.SetBinding(Label.TextProperty, nameof(vm.PackageText));
            lblPackage.SetBinding(Label.IsVisibleProperty, nameof(vm.IsVisiblePackageLabel));
        }

        private void LoadToolBarItems()
        {
            tbAddDocumentForPrint = new ToolbarItem
            {
                Text = @"Принтиране на документ",
                Order = ToolbarItemOrder.Secondary,
                Priority = 0,
                IsEnabled = true,
                IconImageSource = FAOperations.GetFontImageSource("\uF02F")
            };
            tbAddDocumentForPrint.SetBinding(MenuItem.CommandProperty, nameof(vm.AddDocumentForPrintCommand));
            ToolbarItems.Add(tbAddDocumentForPrint);

            tbReference = new ToolbarItem
            {
                Text = @"Справка",
                Order = ToolbarItemOrder.Secondary,
                Priority = 1,
                IsEnabled = true,
            };
            tbReference.SetBinding(MenuItem.CommandProperty, nameof(vm.OpenReferenceCommand));
            ToolbarItems.Add(tbReference);

            #region Package Logic

            // The packages item is added only when the view model reports that packages are used
            // for this document.
            if (vm.UsePackages())
            {
                tbDetailedPackages = new ToolbarItem
                {
                    Text = @"Пакети",
                    Order = ToolbarItemOrder.Secondary,
                    Priority = 2,
                    IsEnabled = true,
                };
                tbDetailedPackages.SetBinding(MenuItem.CommandProperty, nameof(vm.OpenDetailedPackagesCommand));
                ToolbarItems.Add(tbDetailedPackages);
            }

            #endregion

            // Change-cart and ending-with-differences share priority 3; exactly one of them is
            // added, according to whether a shelf/cart code was given.
            if (currentShelfCodeCollection != null)
            {
                tbChangeCartShelf = new ToolbarItem
                {
                    Text = @"Смени количка",
                    Order = ToolbarItemOrder.Secondary,
                    Priority = 3,
                    IsEnabled = true,
                };
                tbChangeCartShelf.SetBinding(MenuItem.CommandProperty, nameof(vm.ChangeCurrentShelfCartCommand));
                ToolbarItems.Add(tbChangeCartShelf);
            }
            else
            {
                tbEndingWithDifferences = new ToolbarItem
                {
                    Order = ToolbarItemOrder.Secondary,
                    Priority = 3,
                    IsEnabled = true,
                };
                // This item's label comes from the view model through a binding, so it can change
                // while the page is open.
                tbEndingWithDifferences.SetBinding(MenuItem.TextProperty, nameof(vm.EndingWithDifferenceText));
                tbEndingWithDifferences.SetBinding(MenuItem.CommandProperty, nameof(vm.EndingWithDifferenceCommand));
                ToolbarItems.Add(tbEndingWithDifferences);
            }

            tbRemovePreCollection = new ToolbarItem
            {
                Text = @"Премахни предварително събиране",
                Order = ToolbarItemOrder.Secondary,
                Priority = 4,
                IsEnabled = true,
            };
            tbRemovePreCollection.SetBinding(MenuItem.CommandProperty, nameof(vm.RemovePreCollectionCommand));
            // The item is always created and bound, but it appears in the menu only for header
            // DocumentType 10.
            if (documentHeader.DocumentType == 10)
            {
                ToolbarItems.Add(tbRemovePreCollection);
            }



            tbExit = new ToolbarItem
            {
                Text = @"Изход",
                Order = ToolbarItemOrder.Secondary,
                Priority = 5,
                IsEnabled = true,
            };

            ToolbarItems.Add(tbExit);
            // Exit pushes the GoToLogin page on top of the current navigation stack instead of
            // popping this page.
            tbExit.Clicked += async (sender, e) =>
            {
                await Navigation.PushAsync(new GoToLogin());
            };

        }

        // Load Page Controls Method
        private void LoadLinesFinishedMessage()
        {
            Grid grid = new Grid
            {
                Padding = new Thickness(5, 5),
                BackgroundColor = Color.White,
                ColumnDefinitions = {
                    new ColumnDefinition{ Width = GridLength.Auto }
                },
                RowDefinitions = {
                    new RowDefinition{ Height = GridLength.Auto },
            }
            };
            // The corner radius comes from the "mediumCornerRadius" application resource,
            // converted to an integer.
            RoundCornersEffect.SetCornerRadius(grid, System.Convert.ToInt32(Xamarin.Forms.Application.Current.Resources["mediumCornerRadius"]));

            Label label = new Label
            {
                Text = $"Всички редове в документа са маркирани.",
                FontSize = 15,
                TextColor = Color.FromHex("#898e91"),
                HorizontalOptions = LayoutOptions.Start
            };
            grid.Children.Add(label, 0, 0);

            // This message panel is shown or hidden by IsVisibleGridLinesFinished in the view
            // model.
            _slGrid.SetBinding(VisualElement.IsVisibleProperty, nameof(vm.IsVisibleGridLinesFinished));
            _slGrid.Children.Add(grid);
        }

        protected virtual void LoadDocumentsListViewControls()
        {
            // The list shares the view model's collection, so items the view model adds to or
            // removes from that collection change what the list shows.
            _lvDocumentLines.ItemsSource = vm.DocumentLinesCollection;
            _lvDocumentLines.ItemTapped += LvDocumentLines_ItemTapped;
            _lvDocumentLines.ItemAppearing += async (sender, e) =>
            {
                // Only an IList source with at least one item can have a last element, so any
                // other source and the empty case stop here.
                if (!(_lvDocumentLines.ItemsSource is System.Collections.IList collection) || collection.Count == 0) return;
                // Further loading starts only when the appearing item is the last one. With 20
                // loaded lines, only the item at index 19 triggers it.
                if (e.Item != collection[collection.Count - 1]) return;
                // vm.loadMorePages decides whether another page is fetched, so scrolling to the
                // end once all lines are loaded does nothing more.
                if (vm.loadMorePages)
                {
                    await vm.UpdatePageCollection();
                }

            };

            Frame frame = new Frame
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["frameListViewStyle"],
                Content = _lvDocumentLines
            };
            _slListView.Children.Add(frame);
            _slListView.SetBinding(VisualElement.IsVisibleProperty, nameof(vm.IsVisibleSlListView));
        }

        private async void LvDocumentLines_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps on anything other than a DocumentLineModel are ignored.
            if (!(e.Item is DocumentLineModel item))
                return;

            // The selection is cleared before the details open, so the row is not left highlighted
            // when the user returns.
            _lvDocumentLines.SelectedItem = null;
            await vm.OpenItemDetails(item);
        }
        #endregion

        #endregion
    }
}
