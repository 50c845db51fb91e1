using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using SelveVik.Views.Base;
using SelveVik.CustomControls;
using SelveVik.CustomControls.Effects;
using SelveVik.Resources.Resx;

namespace SelveVik.Views.Documents.BasePage
{
    /// <summary>
    /// Page with one entry that returns the scanned or typed text through ReturnPageResult,
    /// optionally checking that it is a number.
    /// </summary>
    public class BaseScanBarcodePage : BaseContentPage
    {
        /// <summary>
        /// Label that shows the message on the page.
        /// </summary>
        Label qtyText = new Label()
        {
            Text = "",
            FontSize = 15,
            TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            HorizontalTextAlignment = TextAlignment.Center,
            Padding = new Thickness { Top = 5, Left = 5, Right = 5, Bottom = 5 },
            TextTransform = TextTransform.Uppercase,
            FontAttributes = FontAttributes.Bold
        };

        /// <summary>
        /// Entry field for entering qty or serial number.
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
            Margin = new Thickness { Top = 0, Left = 10, Right = 10, Bottom = 5 },
        };

        /// <summary>
        /// A local private var that saves the scanned value and becomes a result for the task.
        /// </summary>
        private TaskCompletionSource<string> _taskCompletionSource;

        /// <summary>
        /// Error that is shown when the barcode is empty
        /// </summary>
        protected string errorIfEmpty;

        /// <summary>
        /// Indicator if the entry result has to be a number or not
        /// </summary>
        protected bool hasToBeANumber;

        /// <summary>
        /// Base constructor for BaseScanBarcodePage
        /// </summary>
        /// <param name="title">Title of the page</param>
        /// <param name="message">Message of the page</param>
        /// <param name="errorIfEmpty">Error that is shown when the barcode is empty</param>
        /// <param name="hasToBeANumber">Indicator if the entry result has to be a number or not</param>
        public BaseScanBarcodePage(string title, string message, string errorIfEmpty, bool hasToBeANumber)
        {
            Title = title;

            qtyText.Text = message;

            this.errorIfEmpty = errorIfEmpty;

            this.hasToBeANumber = hasToBeANumber;

            LoadMainControls();

            LoadEvents();
        }
        protected override void OnAppearing()
        {
            // Focus is set on every appearance so a scanner can type straight into the entry.
            this.SetEntryFocus();

            base.OnAppearing();
        }

        /// <summary>
        /// Returns an awaitable task that is a result of the PopUp.
        /// </summary>
        /// <returns>An awaitable string.</returns>
        public Task<string> ReturnPageResult()
        {
            // Each call replaces the source; only the latest caller receives the scanned value.
            _taskCompletionSource = new TaskCompletionSource<string>();

            return _taskCompletionSource.Task;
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
                // Scanners can fire Completed again while a scan is being handled; IsBusy
                // drops those repeats.
                if (IsBusy)
                {
                    return;
                }

                try
                {
                    IsBusy = true;

                    UserDialogs.Instance.ShowLoading(SharedResources.PleaseWait);

                    // Get entry text
                    var scanData = ((Entry)sender).Text;

                    if (string.IsNullOrWhiteSpace(scanData))
                    {
                        throw new Exception(errorIfEmpty);
                    }

                    if (hasToBeANumber)
                    {
                        // The number check runs on the text without the fast-scan "^" prefix,
                        // so a value starting with "^" passes when a number follows.
                        if (!decimal.TryParse(scanData.TrimStart('^').Trim(), out _))
                        {
                            throw new Exception("Моля, въведете число!");
                        }
                    }

                    // Used for Fast Scan
                    if (scanData.StartsWith("^"))
                    {
                        // Removes every leading "^" and then surrounding spaces, e.g. "^^ 12 "
                        // becomes "12".
                        scanData = scanData.TrimStart('^').Trim();
                    }

                    // Once a result is set the source is cleared, so later scans only pass
                    // validation and set nothing.
                    if (_taskCompletionSource != null)
                    {
                        _taskCompletionSource.SetResult(scanData);

                        _taskCompletionSource = null;
                    }
                }
                catch (Exception exc)
                {
                    // Errors are shown, the entry is cleared and refocused so the user can scan
                    // again on the same page.
                    await UserDialogs.Instance.AlertAsync(exc.Message ?? "", "Грешка", "Продължи");

                    ((Entry)sender).Text = null;

                    this.SetEntryFocus();
                }
                finally
                {
                    UserDialogs.Instance.HideLoading();

                    // Reset in finally so one failed scan never blocks all later ones.
                    IsBusy = false;
                }
            };
        }

        private void SetEntryFocus()
        {
            // Give Entry some time
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The short delay gives the page time to lay out before Focus is called, so the
                // keyboard and scanner input land in the entry.
                await Task.Delay(250);

                this.enMarkQty.Focus();
            });
        }
    }
}
