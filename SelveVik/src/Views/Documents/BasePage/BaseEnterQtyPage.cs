/*
 * Shows one numeric entry under a message, asks the user for a quantity and hands the accepted
 * value back as a decimal. A caller gets a task from ReturnEnterQtyPageResult, and the entry's
 * Completed handler validates the text and completes that task. Invalid input raises an alert,
 * clears the entry and refocuses it instead. Controls are created in the constructor before
 * LoadMainControls places them, and LoadEvents attaches the handler last.
 */
using Acr.UserDialogs;
using SelveVik.CustomControls;
using SelveVik.CustomControls.Effects;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.Services.Services;
using SelveVik.Views.Base;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SelveVik.Views.Documents.BasePage
{
    public class BaseEnterQtyPage : BaseContentPage
    {
        #region PageUI

        private Label qtyText;
        private CustomEntry enMarkQty;
        
        #endregion

        #region PageData

        /// <summary>
        /// Created by ReturnEnterQtyPageResult and cleared after the first accepted value, so a
        /// value is delivered at most once per call; while it is null, accepted input is still
        /// validated but is handed to no one.
        /// </summary>
        private TaskCompletionSource<decimal> _taskCompletionSource;

        private string errorMessage;

        #endregion

        #region Methods

        public BaseEnterQtyPage(string title, string message, string errorMessage, int defaultQty)
        {
            qtyText = new Label
            {
                Text = "",
                FontSize = 15,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                HorizontalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(5, 5),
                TextTransform = TextTransform.Uppercase,
                FontAttributes = FontAttributes.Bold,
            };

            enMarkQty = new CustomEntry
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                CornerRadius = 6,
                Keyboard = Keyboard.Numeric,
                IsCurvedCornersEnabled = true,
                BorderColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
                HorizontalTextAlignment = TextAlignment.Center,
                HeightRequest = 38,
                PlaceholderColor = Color.Gray,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(10, 0, 10, 5),
            };

            Title = title;
            qtyText.Text = message;
            this.errorMessage = errorMessage;

            // The default quantity is shown as an integer string, for example 1 becomes "1", and
            // the user edits it from there.
            enMarkQty.Text = defaultQty.ToString();

            LoadMainControls();

            // LoadEvents is virtual and runs from the constructor, so an override executes before
            // the derived class's constructor body has run.
            LoadEvents();
        }

        protected override void OnAppearing()
        {
            // Focus is requested 250 ms after appearing, dispatched to the main thread, so the
            // numeric keyboard opens on the entry without a tap.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(250);
                enMarkQty.Focus();
            });

            base.OnAppearing();
        }

        public Task<decimal> ReturnEnterQtyPageResult()
        {
            // Each call replaces the pending source, so only the task from the latest call is
            // completed by the Completed handler.
            _taskCompletionSource = new TaskCompletionSource<decimal>();
            return _taskCompletionSource.Task;
        }

        private void LoadMainControls()
        {
            var stackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                Children =
                {
                    qtyText,
                    enMarkQty                  
                }
            };

            RoundCornersEffect.SetCornerRadius(stackLayout, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            Content = stackLayout;
        }

        protected virtual void LoadEvents()
        {
            enMarkQty.Completed += async (sender, e) =>
            {
                // IsBusy drops repeated Completed events while one is still being handled,
                // including while the error alert is open.
                if (IsBusy)
                    return;

                try
                {
                    IsBusy = true;

                    UserDialogs.Instance.ShowLoading(SelveVik.Resources.Resx.SharedResources.PleaseWait);

                    string newValue = ((Entry)sender).Text;

                    // Empty text, text that does not parse as a decimal in the current culture,
                    // and a value of zero each end in the catch block as an alert.
                    if (string.IsNullOrWhiteSpace(newValue))
                        throw new Exception(errorMessage);

                    if (!decimal.TryParse(newValue, out decimal val))
                        throw new Exception(errorMessage);

                    if (val == 0)
                        throw new Exception("Стойността трябва да е по-голяма от 0!");

                    // The returned value is parsed again under Bulgarian culture after every '.'
                    // is turned into ','; for example "2.5" becomes "2,5", read as 2.5.
                    var convertedVal = Convert.ToDecimal(newValue.Replace('.', ','), new System.Globalization.CultureInfo("bg-BG"));

                    if (_taskCompletionSource != null)
                    {
                        // Nulling the source after SetResult keeps a later Completed event from
                        // completing the same task a second time, which would throw.
                        _taskCompletionSource.SetResult(convertedVal);
                        _taskCompletionSource = null;
                    }

                }
                catch (Exception exc)
                {
                    await UserDialogs.Instance.AlertAsync($"{exc.Message}", "Грешка", "Продължи");

                    // The rejected text is cleared and focus is returned after 250 ms, so the user
                    // can retype without tapping the entry again.
                    enMarkQty.Text = null;

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Task.Delay(250);

                        enMarkQty.Focus();
                    });

                }
                finally
                {
                    // Runs on success and failure alike, so the loading indicator is always hidden
                    // and IsBusy is always released.
                    UserDialogs.Instance.HideLoading();
                    IsBusy = false;
                }

            };
        }

        #endregion
    }
}
