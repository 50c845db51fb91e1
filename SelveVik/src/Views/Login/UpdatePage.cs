/*
 * Shows the installed version, the available version and its release date beside an update button,
 * all bound to an UpdatePageViewModel built from the version data. A caller that needs the outcome
 * calls ReturnResultFromUpdatePage and awaits the returned task. The view model reports back
 * through a MessagingCenter message that this page listens for only while it is shown, and
 * SetUpdatePageResult then completes the waiting task once. The task must be requested before the
 * message arrives, otherwise the result is dropped.
 */
using SelveVik.Resources.Resx;
using SelveVik.Services.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using SelveVik.Services.Models.Settings.ResultModels;
using SelveVik.Views.Base;
using SelveVik.CustomControls.Effects;
using SelveVik.ViewModels.LoginPage;

namespace SelveVik.Views.Login
{
    public class UpdatePage : BaseContentPage
    {
        /// <summary>
        /// Pending handoff for the awaiting caller; null before ReturnResultFromUpdatePage is
        /// called and again once a result has been delivered.
        /// </summary>
        private TaskCompletionSource<BaseResultModel> taskCompletionSource;
        private CheckApplicationVersionResultModel appVersionData;
        private readonly UpdatePageViewModel vm;

        public UpdatePage(CheckApplicationVersionResultModel appVersionData)
        {
            Title = LoginResources.UpdateIxterelWMS;
            this.appVersionData = appVersionData;
            // The labels and button built in LoadMainControls bind by property name to this view
            // model through the BindingContext.
            BindingContext = vm = new UpdatePageViewModel(Navigation, appVersionData);
            LoadMainControls();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribed on each appearance and removed in OnDisappearing, so a result sent while
            // another page covers this one is not received here.
            MessagingCenter.Subscribe<UpdatePageViewModel, BaseResultModel>(this, "MessagingCallback_UpdateResult_UpdatePage", (sender, result) => SetUpdatePageResult(result));
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<UpdatePageViewModel, BaseResultModel>(this, "MessagingCallback_UpdateResult_UpdatePage");
            base.OnDisappearing();
        }

        private void LoadMainControls()
        {
            var lblNewVersionTitle = new Label
            {
                Text = LoginResources.NewVersionOfIxterelWMSIsAvailable,
                TextDecorations = TextDecorations.Underline,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 18,
                Margin = new Thickness(1, 5, 1, 5),
                TextColor = (Color)Application.Current.Resources[StaticResourceKeys.TextColorErrorMessage],
            };

            // Two columns split the width in a 0.6 to 0.4 star ratio, three to two, with titles on
            // the left and values on the right; five auto-height rows are declared and rows 0 to 3
            // are filled.
            var grdMain = new Grid
            {
                Padding = new Thickness(8, 8),
                Margin = new Thickness(5, 5, 5, 5),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.StartAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width=new GridLength(0.6,GridUnitType.Star) },
                    new ColumnDefinition { Width=new GridLength(0.4,GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height=GridLength.Auto },
                    new RowDefinition { Height=GridLength.Auto },
                    new RowDefinition { Height=GridLength.Auto },
                    new RowDefinition { Height=GridLength.Auto },
                    new RowDefinition { Height=GridLength.Auto }
                }
            };
            RoundCornersEffect.SetCornerRadius(grdMain, Convert.ToInt32(Application.Current.Resources[StaticResourceKeys.MediumCornerRadius]));

            var lblInstalledVersionText = new Label
            {
                Text = LoginResources.InstaledVersion,
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources[StaticResourceKeys.TextColorPrimary]
            };

            var lblInstalledVersionValue = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources[StaticResourceKeys.TextColorPrimary]
            };
            lblInstalledVersionValue.SetBinding(Label.TextProperty, nameof(UpdatePageViewModel.CurrentVersion));

            var lblNewVersionTitle1 = new Label
            {
                Text = LoginResources.NewVersion,
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources[StaticResourceKeys.TextColorPrimary]
            };

            // The new version and release date values share one fixed hex color, while the
            // installed version uses the primary text color resource.
            var lblNewVersionValue = new Label
            {
                FontSize = 17,
                TextColor = Color.FromHex("#898e91")
            };
            lblNewVersionValue.SetBinding(Label.TextProperty, nameof(UpdatePageViewModel.NewVersion));

            var lblReleaseDateTitle = new Label
            {
                Text = LoginResources.FromDate,
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources[StaticResourceKeys.TextColorPrimary]
            };

            var lblReleaseDateValue = new Label
            {
                FontSize = 17,
                TextColor = Color.FromHex("#898e91")
            };
            lblReleaseDateValue.SetBinding(Label.TextProperty, nameof(UpdatePageViewModel.NewVersionReleaseDate));

            var btnUpdate = new Button
            {
                Text = LoginResources.Updates,
                TextTransform = TextTransform.Uppercase,
                FontSize = 14,
                Padding = new Thickness { Top = 5, Left = 5, Right = 5, Bottom = 5 },
                BackgroundColor = (Color)Application.Current.Resources[StaticResourceKeys.ColorAccentLightBlue],
                TextColor = Color.White,
                CornerRadius = 6,
                HeightRequest = 38
            };

            // The button only triggers UpdateCommand; this page learns the outcome solely from the
            // message handled in OnAppearing.
            btnUpdate.SetBinding(Button.CommandProperty, nameof(UpdatePageViewModel.UpdateCommand));

            grdMain.Children.Add(lblInstalledVersionText, 0, 0);
            grdMain.Children.Add(lblInstalledVersionValue, 1, 0);
            grdMain.Children.Add(lblNewVersionTitle1, 0, 1);
            grdMain.Children.Add(lblNewVersionValue, 1, 1);
            grdMain.Children.Add(lblReleaseDateTitle, 0, 2);
            grdMain.Children.Add(lblReleaseDateValue, 1, 2);
            grdMain.Children.Add(btnUpdate, 1, 3);

            // The underlined heading sits above the rounded grid in a plain vertical stack.
            var stlMain = new StackLayout();
            stlMain.Children.Add(lblNewVersionTitle);
            stlMain.Children.Add(grdMain);
            Content = stlMain;
        }

        #region TaskCompleteSource

        /// <summary>
        /// Creates a fresh source on every call and replaces any earlier one, so only the most
        /// recent caller's task can be completed by SetUpdatePageResult.
        /// </summary>
        public Task<BaseResultModel> ReturnResultFromUpdatePage()
        {
            this.taskCompletionSource = new TaskCompletionSource<BaseResultModel>();
            return taskCompletionSource.Task;
        }

        private void SetUpdatePageResult(BaseResultModel result)
        {
            // Completes at most once per request: the field is cleared after SetResult, so a
            // repeated message is ignored rather than calling SetResult on an already finished
            // source, which would throw.
            if (taskCompletionSource != null)
            {
                taskCompletionSource.SetResult(result);
                taskCompletionSource = null;
            }
        }

        #endregion
    }
}
