/*
 * Asks the user to scan a shelf code, checks it locally and with the server, and returns the
 * accepted code to the caller through a TaskCompletionSource. The caller gets the task from
 * ReturnSetTempShelfCodePageResult and awaits it. When the entry's Completed event fires, the
 * handler strips a leading "^", requires a leading "#", and calls DocumentService.CheckShelfCode.
 * It completes the task only when the server answers with Code 1. Any failure shows an alert,
 * clears the entry and refocuses it so the user can scan again, and the task stays pending.
 */
using Acr.UserDialogs;
using SelveVik.CustomControls;
using SelveVik.CustomControls.Effects;
using SelveVik.Models;
using SelveVik.Services.Models;
using SelveVik.Services.Models.Documents.RequestModels;
using SelveVik.Services.Services;
using SelveVik.Views.Base;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SelveVik.Views.Documents.BasePage
{
    public class BaseSetTempShelfCodePage : BaseContentPage
    {
        /// <summary>
        /// Label that shows the prompt on the page.
        /// </summary>
        Label qtyText = new Label()
        {
            Text = "Сканирай баркод на количка:",
            FontSize = 15,
            TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            HorizontalTextAlignment = TextAlignment.Center,
            Padding = new Thickness { Top = 5, Left = 5, Right = 5, Bottom = 5 },
            TextTransform = TextTransform.Uppercase,
            FontAttributes = FontAttributes.Bold
        };

        /// <summary>
        /// Entry field for scanning the shelf code.
        /// </summary>
        CustomEntry enMarkQty = new CustomEntry()
        {
            FontSize = 17,
            TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            CornerRadius = 6,
            Keyboard = Keyboard.Default,
            IsCurvedCornersEnabled = true,
            BorderColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
            HorizontalTextAlignment = TextAlignment.Center,
            HeightRequest = 38,
            PlaceholderColor = Color.Gray,
            FontAttributes = FontAttributes.Bold,
            Margin = new Thickness { Top = 0, Left = 10, Right = 10, Bottom = 5 }
        };


        /// <summary>
        /// A local private var that saves the taken shelf code and becomes a result for the task.
        /// </summary>
        private TaskCompletionSource<string> _taskCompletionSource;

        /// <summary>
        /// string that contains the API URL
        /// </summary>
        protected string ApiUrlAddress;

        /// <summary>
        /// DocumentService
        /// </summary>
        DocumentService documentService;

        public BaseSetTempShelfCodePage()
        {
            Title = "Избор на количка";

            // The URL is read once per page instance and used to build the DocumentService below.
            ApiUrlAddress = AWMSData.GetApiURL();

            // The service must exist before LoadEvents wires the handler that calls it.
            documentService = new DocumentService(ApiUrlAddress);

            LoadMainControls();

            LoadEvents();
        }

        protected override void OnAppearing()
        {
            // Give Entry some time
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Queued on the main thread with a 250 ms delay, so the focus lands after
                // base.OnAppearing has run and the entry is on screen.
                await Task.Delay(250);

                this.enMarkQty.Focus();
            });

            base.OnAppearing();
        }

        /// <summary>
        /// Returns an awaitable task that is a result of the PopUp.
        /// </summary>
        /// <returns>Returns an awaitable shelf code.</returns>
        public Task<string> ReturnSetTempShelfCodePageResult()
        {
            // Each call replaces the source, so only the most recently returned task receives the
            // accepted code.
            _taskCompletionSource = new TaskCompletionSource<string>();

            return _taskCompletionSource.Task;
        }

        /// <summary>
        /// Method that sets the result for the TaskCompletion and closes the PopUp.
        /// </summary>
        /// <param name="itemShelf">A shelf code scanned by the user.</param>
        private void ShelfCodeTaken(string itemShelf)
        {
            // The field is null if no task was requested or one was already completed, which
            // prevents a second SetResult on the same source.
            if (_taskCompletionSource != null)
            {
                _taskCompletionSource.SetResult(itemShelf);

                _taskCompletionSource = null;
            }
        }

        private void LoadMainControls()
        {

            var contentLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                Children =
                {
                    this.qtyText,
                    this.enMarkQty
                }
            };

            RoundCornersEffect.SetCornerRadius(contentLayout, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            this.Content = contentLayout;
        }

        protected virtual void LoadEvents()
        {
            enMarkQty.Completed += async (sender, e) =>
            {
                // The handler awaits the server and the alert, so Completed can fire again
                // meanwhile. This guard drops those extra submissions until the finally block
                // resets IsBusy.
                if (IsBusy)
                {
                    return;
                }

                try
                {
                    IsBusy = true;

                    UserDialogs.Instance.ShowLoading(SelveVik.Resources.Resx.SharedResources.PleaseWait);

                    string shelfCode = ((Entry)sender).Text;

                    if (string.IsNullOrWhiteSpace(shelfCode))
                    {
                        throw new Exception("Сканирайте баркод на количка!");
                    }

                    // The "^" fast-scan prefix is removed before the "#" check. For example, "^
                    // #A1" becomes " #A1" after TrimStart and "#A1" after Trim.
                    if (shelfCode.StartsWith("^"))
                    {
                        shelfCode = shelfCode.TrimStart('^').Trim();
                    }

                    // Codes without the "#" prefix are rejected locally with no server call. For
                    // example, "A1" fails here.
                    if (!shelfCode.StartsWith("#"))
                    {
                        throw new Exception("Сканирайте баркод на количка!");
                    }

                    // The server check is scoped to the business group and user held in local
                    // data.
                    BaseResultModel resultModel = await documentService.CheckShelfCode(new CheckShelfCodeRequestModel
                    {
                        BusinessGroup_Id = AWMSData.LocalData.BusinessGroup.Id,
                        User_Id = AWMSData.LocalData.User.Id,
                        ShelfCode = shelfCode
                    });

                    // Only Code 1 is accepted. Any other code throws, and the catch block alerts
                    // the server's message.
                    if (resultModel.Code != 1)
                    {
                        throw new Exception(resultModel.Message);
                    }

                    // On success the entry text is left as scanned.
                    this.ShelfCodeTaken(shelfCode);
                }
                catch (Exception exc)
                {
                    await UserDialogs.Instance.AlertAsync(exc.Message ?? "", "Грешка", "Продължи");

                    // Clear entry
                    ((Entry)sender).Text = null;

                    // The same delayed refocus as in OnAppearing, so the user can scan again right
                    // away.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Task.Delay(250);

                        this.enMarkQty.Focus();
                    });
                }
                finally
                {
                    // This runs on both paths, hiding the loader and clearing IsBusy so the next
                    // Completed event is processed.
                    UserDialogs.Instance.HideLoading();

                    IsBusy = false;
                }
            };
        }
    }
}
