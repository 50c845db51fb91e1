/*
 * Drives the login screen by loading business groups from the nomenclature service, choosing the
 * saved or first group, and then loading and choosing that group's users. The chosen user and the
 * password decide whether the login command is enabled. LogIn checks the app version first, and
 * may push an update page and wait for its result. It then authenticates, registers the device
 * with a second endpoint whose URL the login result supplies, stores local data, fetches page
 * forms and opens the main menu. The class never calls PopulateBusinessGroups itself, so a caller
 * must invoke it to fill the pickers, and IsBusy keeps LogIn and Settings from running twice at
 * once.
 */
using SelveVik.Managers;
using SelveVik.Services.Services;
using SelveVik.Services.Models;
using SelveVik.Services.Models.Nomenclature;
using SelveVik.ViewModels.Base;
using SelveVik.Resources.Resx;
using SelveVik.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using SelveVik.Views.Login;
using SelveVik.XamarinServices.Messages;
using SelveVik.Services.Models.User.ResultModel;
using SelveVik.Services.Models.User.RequestModels;
using SelveVik.Models.Base;

namespace SelveVik.ViewModels.LoginPage
{
    public class LoginPageViewModel : Base.BaseViewModel
    {
        private List<BusinessGroup> businessGroups;
        private BusinessGroup businessGroup;
        private List<User> users;
        private User user;
        private ImageSource contragentImage;

        private NomenclatureService nomService;
        private UserService userService;
        private SettingsService settingsService;
        private string password;
        private string appVersion;

        private MobileDeviceService mobileDeviceService;

        public LoginPageViewModel(INavigation navigation)
        {
            Navigation = navigation;
            // The services are first built with the inherited apiUrlAddress; UpdateServices
            // replaces these instances once the URL is read again.
            nomService = new NomenclatureService(apiUrlAddress);
            userService = new UserService(apiUrlAddress);
            settingsService = new SettingsService(apiUrlAddress);
            mobileDeviceService = new MobileDeviceService();

            // The can-execute delegate reads LoginAllowed, so the User and Password setters must
            // call ChangeCanExecute or the button would keep a stale state.
            LoginCommand = new Command(async () => await LogIn(), () => LoginAllowed);
            SettingsCommand = new Command(async () => await Settings(), () => true);
            // UpdateContent reads mobileDeviceService, so it has to run after that service is
            // created above.
            UpdateContent();
        }

        public Command LoginCommand { get; }
        public Command SettingsCommand { get; }

        public List<BusinessGroup> BusinessGroups
        {
            get { return businessGroups; }
            set { SetProperty(ref businessGroups, value); }
        }

        public BusinessGroup BusinessGroup
        {
            get { return businessGroup; }
            set
            {
                SetProperty(ref businessGroup, value);
                // Setting a group starts loading its users; PopulateUsers is async void, so this
                // setter returns before Users is filled.
                PopulateUsers();
            }
        }

        public List<User> Users
        {
            get { return users; }
            set { SetProperty(ref users, value); }
        }

        public User User
        {
            get { return user; }
            set
            {
                SetProperty(ref user, value);
                // Selecting a user can enable or disable login, so the command's state is
                // re-evaluated here.
                LoginCommand.ChangeCanExecute();
            }
        }

        public string Password
        {
            get { return password; }
            set
            {
                SetProperty(ref password, value);
                LoginCommand.ChangeCanExecute();
            }
        }

        public string AppVersion
        {
            get { return appVersion; }
            set { SetProperty(ref appVersion, value); }
        }

        public ImageSource ContragentImage
        {
            get { return contragentImage; }
            set { SetProperty(ref contragentImage, value); }
        }

        /// <summary>
        /// Both parts must be non-empty; for example, a user with Id "5" and an empty password
        /// gives false, and a null user gives false through the null-conditional.
        /// </summary>
        public bool LoginAllowed => !string.IsNullOrEmpty(user?.Id) && !string.IsNullOrEmpty(password);

        /// <summary>
        /// Reads the API URL again and rebuilds the three URL-bound services, then waits 500 ms
        /// before completing; mobileDeviceService takes no URL and is kept.
        /// </summary>
        public async Task UpdateServices()
        {
            apiUrlAddress = AWMSData.GetApiURL();
            nomService = new NomenclatureService(apiUrlAddress);
            userService = new UserService(apiUrlAddress);
            settingsService = new SettingsService(apiUrlAddress);
            await Task.Delay(500);
        }

        public async Task PopulateBusinessGroups()
        {
            try
            {
                ShowLoading();

                var nomenclatureResult = await nomService.GetBusinessGroups(new BaseRequestModel());
                if (nomenclatureResult.Code == 1) //Sucessful
                {
                    BusinessGroups = nomenclatureResult.BusinessGroups;
                    LoadBusinessGroup();
                }
                else
                {
                    // A failed result is turned into an exception so the catch below shows it, and
                    // the finally block hides the loader on every path.
                    throw new Exception(LoginResources.BGLoadingError + " " + nomenclatureResult.Message);
                }
            }
            catch (Exception e)
            {
                await ShowAlertAsync(e.Message, SharedResources.Error, SharedResources.Close);
            }
            finally
            {
                HideLoading();
            }
        }

        private void LoadBusinessGroup()
        {
            // An empty list leaves BusinessGroup untouched, so no users are loaded, and a null
            // list throws into PopulateBusinessGroups' catch.
            if (BusinessGroups.Count > 0)
            {
                // The group saved in settings is preferred; if no Id matches, the first group is
                // taken instead.
                var savedBusinessGroup = BusinessGroups.Find(e => e.Id == AWMSData.Settings.BussinesGroupId);
                if (savedBusinessGroup != null)
                {
                    BusinessGroup = savedBusinessGroup;
                }
                else
                {
                    BusinessGroup = BusinessGroups.First();
                }
            }
        }

        /// <summary>
        /// Because this is async void, callers cannot await it, and every error must be caught here
        /// and shown as an alert; nothing is done when the group or its Id is null or empty.
        /// </summary>
        private async void PopulateUsers()
        {
            try
            {
                if (BusinessGroup != null && !string.IsNullOrEmpty(BusinessGroup.Id))
                {
                    var nomenclatureResult = await nomService.GetUsersByBusinessGroup(new BaseRequestModel { BusinessGroup_Id = BusinessGroup.Id });
                    if (nomenclatureResult.Code == 1) //Sucessful
                    {
                        Users = nomenclatureResult.Users;
                        LoadUsers();
                    }
                    else //Error
                    {
                        await ShowAlertAsync(nomenclatureResult.Message, LoginResources.UsersLoadingError, SharedResources.Close);
                    }
                }
            }
            catch (Exception e)
            {
                await ShowAlertAsync(e.Message, LoginResources.UsersLoadingError, SharedResources.Close);
            }
        }

        private void LoadUsers()
        {
            if (Users.Count > 0)
            {
                // This uses the same rule as LoadBusinessGroup: the user whose Id matches the
                // saved UserId, otherwise the first user; setting User also refreshes the login
                // command.
                var user = Users.Find(e => e.Id == AWMSData.Settings.UserId);
                if (user != null)
                {
                    User = user;
                }
                else
                {
                    User = Users.First();
                }
            }
        }

        public async Task LogIn()
        {
            // An early return while busy stops a second tap from starting a parallel login.
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;
                ShowLoading();

                // The backing fields are read here; user is non-null when LoginCommand triggers
                // this, because LoginAllowed requires user.Id, and any null reference lands in the
                // catch as an alert.
                var versionResult = await settingsService.CheckApplicationVersion(new Services.Models.Settings.RequestModels.CheckApplicationVersionRequestModel()
                {
                    User_Id = user.Id,
                    BusinessGroup_Id = businessGroup.Id,
                    CurrentVersion = mobileDeviceService.GetAppVersion()
                });
                if (versionResult.HasNewVersion)
                {
                    // The loader and busy flag are cleared before the update page opens so that
                    // page can be used while this method awaits it; the finally block resets them
                    // again.
                    HideLoading();
                    IsBusy = false;

                    UpdatePage newPage = new UpdatePage(versionResult);
                    await Navigation.PushAsync(newPage);
                    var resultFromUpdatePage = await newPage.ReturnResultFromUpdatePage();
                    await Navigation.PopAsync(); //Remove the Update page

                    // Any code other than 1 from the update page aborts the login through the
                    // catch; with code 1 the login continues.
                    if (resultFromUpdatePage.Code != 1)
                    {
                        throw new Exception(resultFromUpdatePage.Message);
                    }
                }

                var userResult = await userService.Login(new LoginRequestModel()
                {
                    BusinessGroup_Id = BusinessGroup.Id,
                    User_Id = User.Id,
                    Password = Password
                });
                if (userResult.IsLogin)
                {
                    // This message goes out before the second registration, so it is sent even if
                    // that registration fails afterwards.
                    MessagingCenter.Send(new StartServiceMessage(), "ServiceStarted");
                    #region UserService
                    //Send user login request to bribevia
                    var bribeviaSignalRResult = await userService.LoginInnovasys(
                         new Services.Models.User.RequestModels.LoginInnovasysRequestModel()
                         {
                             User_Id = user.Id,
                             Contragent_Id = AWMSData.LocalData.Constants.GetClient().ContragentId,
                             Application_Id = "SelveVik",
                             DeviceUnique_Id = mobileDeviceService.GetDeviceUniqueId(),
                             Description = mobileDeviceService.GetDescription()
                         }, userResult.BribeviaURL);
                    if (bribeviaSignalRResult.Code != 1)
                    {
                        // A null message becomes an empty string, so the alert then shows no text.
                        throw new Exception(bribeviaSignalRResult.Message ?? "");
                    }
                    #endregion

                    // Local data is stored only after both logins succeed; if the form list then
                    // fails, the data stays saved while the user remains on this page.
                    AWMSData.LocalData.SaveLocalData(user, businessGroup, userResult.SerialNumbersTypeCheck, userResult.FillQtyFromDocCheck, userResult.BoxesTypeCheck, userResult.ShowQtyInRevisionDetailsPage, userResult.BGMachinesSettings);
                    await GetAndSetFormList();
                    // The main menu is pushed on top of the login page, so the login page stays in
                    // the navigation stack.
                    await Navigation.PushAsync(new MainMenuPage(MainPagesTypes.SaleDocumentListPage));
                    ShowToast(LoginResources.WelcomeToAWMS);
                }
                else
                {
                    // Rejected credentials produce an error toast rather than an alert, and the
                    // fields are left as they are.
                    ShowToast(LoginResources.LogInError + " " + LoginResources.PleaseEnterCorrectAccessData, 5, ToastMessageType.Error);
                }
            }
            catch (Exception e)
            {
                await ShowAlertAsync(e.Message, SharedResources.Error, SharedResources.Close);
            }
            finally
            {
                HideLoading();
                IsBusy = false;
            }
        }

        public async Task Settings()
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;
                ShowLoading();
                // The loader stays visible until the push completes and is then hidden in the
                // finally block.
                await Navigation.PushAsync(new SettingsPage());
            }
            catch (Exception e)
            {
                await ShowAlertAsync(e.Message, SharedResources.Error, SharedResources.Close);
            }
            finally
            {
                HideLoading();
                IsBusy = false;
            }
        }

        /// <summary>
        /// This throws on a non-success code, so LogIn's catch reports the error and skips
        /// navigation to the main menu.
        /// </summary>
        private async Task GetAndSetFormList()
        {
            var formResult = await settingsService.GetFormsList(new BaseRequestModel() { User_Id = User.Id, BusinessGroup_Id = BusinessGroup.Id });
            if (formResult.Code == 1) //Sucessful
            {
                // Both form lists are written into shared local data for later pages to read.
                AWMSData.LocalData.AllPageForms.PageForms = formResult.PageForms;
                AWMSData.LocalData.AllPageForms.АdditionalМainPagesForms = formResult.АdditionalМainPagesForms;
            }
            else
            {
                throw new Exception(LoginResources.NoPagesFoundToLoad + " " + LoginResources.PleaseContactWithAdministrator + " " + formResult.Message);
            }
        }

        private void UpdateContent()
        {
            AppVersion = "v" + mobileDeviceService.GetAppVersion();
            // The logo comes from the client constants as a file path.
            ContragentImage = ImageSource.FromFile(AWMSData.LocalData.Constants.GetClient().ContragentImage);
        }
    }
}
