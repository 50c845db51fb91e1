using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using SelveVik.Managers;
using SelveVik.Models.Documents;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.Enums;
using SelveVik.Services.Models.Nomenclature;
using SelveVik.Services.Services;
using Xamarin.Forms;
using DocumentLine = SelveVik.Services.Models.Documents.DocumentLine;
using SelveVik.Services.Models.Pictures;
using SelveVik.Services.Models.Pictures.RequestModels;
using SelveVik.Services.Models.Pictures.ResultModels;
using System.ComponentModel;

namespace SelveVik.ViewModels.Base
{
    /// <summary>
    /// Shared base for the app's screen view models. The settings and user fields are read once,
    /// when the object is built.
    /// </summary>
    public class BaseViewModel: INotifyPropertyChanged
    {
        protected int pageSize;
        protected int pageSizeForList;
        protected int pageSizeReference;
        protected string apiUrlAddress;
        protected byte printerNumber;
        protected User localUser;
        protected BusinessGroup localBusinessGroup;
        protected bool useShelfs;
        protected readonly PictureService dex;

        public INavigation Navigation { get; set; }

        public BaseViewModel()
        {
            // Settings must be loaded before the fields below read the API address, user, printer
            // number and business group from them.
            AWMSData.LoadSettings();
            pageSize = AWMSData.LocalData.Constants.PageSize;
            pageSizeForList = AWMSData.LocalData.Constants.PageSizeForList;
            pageSizeReference = AWMSData.LocalData.Constants.PageSizeReference;
            apiUrlAddress = AWMSData.GetApiURL();
            localUser = AWMSData.LocalData.User;
            printerNumber = AWMSData.GetPrinterNo();
            localBusinessGroup = AWMSData.LocalData.BusinessGroup;
            // The picture service is bound to the API address read at construction, so a later
            // change to that address does not reach this instance.
            dex = new PictureService(apiUrlAddress);
            // With no business group loaded, shelves are treated as not used.
            useShelfs = AWMSData.LocalData.BusinessGroup?.UseShelfs ?? false;
        }

        // Busy
        bool isBusy;
        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            set
            {
                SetProperty(ref isBusy, value);
            }
        }

        /// <summary>
        /// Изключава от navigationStack главната страница
        /// </summary>
        public void ResetNavigationPageChildWithoutCurrentPage()
        {
            try
            {
                // Any exception is swallowed, including one from this cast or from a missing
                // Navigation. Pages removed before the failure stay removed.
                var root = Application.Current.MainPage as NavigationPage;

                var pages = Navigation.NavigationStack.ToList();
                // Every page in the stack except the root's current page is removed.
                pages.Remove(root.CurrentPage);

                foreach (var p in pages)
                    Navigation.RemovePage(p);
            }
            catch (Exception) { }//exception-ът се получава когато имаме само едно попълнение на навигацията
        }

        /// <summary>
        /// Премахва последните N страници от Stack-a на навигацията
        /// </summary>
        /// <param name="n">N</param>
        public void RemoveNPageFromNavigationStack(int n)
        {
            try
            {
                // Each pass removes whatever page is on top at that moment. An n of zero or less
                // removes nothing. If n is larger than the stack can give, the loop stops at the
                // first exception and earlier removals are kept.
                for (int i = 1; i <= n; i++)
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 1]);
            }
            catch (Exception) { }//exception-ът се получава когато имаме 0 попълнения в навигацията
        }

        /// <summary>
        /// Display defined message in center of screen
        /// </summary>
        /// <param name="message">Message to display</param>
        protected static void ShowLoading(string message = null)
        {
            UserDialogs.Instance.ShowLoading(message);
        }

        /// <summary>
        /// Hide message defined in method <see cref="ShowLoading(string)" />.
        /// </summary>
        protected static void HideLoading()
        {
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Display notifications that can be "transparantly" displayed to user.
        /// </summary>
        /// <param name="message">Message to display</param>
        /// <param name="title">Notification title</param>
        /// <param name="oKText">Button text</param>
        protected void ShowAlert(string message, string title, string oKText)
        {
            AudioPlayerManager.Play();
            UserDialogs.Instance.Alert(message, title, oKText);
        }

        /// <summary>
        /// Display notifications that can be "transparantly" displayed to user.
        /// Async variant of method <see cref="ShowAlert(string, string, string)"/>
        /// </summary>
        /// <param name="message">Message to display</param>
        /// <param name="title">Notification title</param>
        /// <param name="oKText">Button text</param>
        protected async Task ShowAlertAsync(string message, string title, string oKText)
        {
            AudioPlayerManager.Play();
            await UserDialogs.Instance.AlertAsync(message, title, oKText);
        }

        /// <summary>
        /// Display notifications that can be rapidly "swipe" away and do not cause any interupt with user flow.
        /// </summary>
        /// <param name="message">Message to display</param>
        /// <param name="duration">Shows up for desired amount of time</param>
        /// <param name="messageType">Toast message type</param>
        /// <param name="toastPosition">Gets where to display toast message</param>
        protected void ShowToast(string message, double duration = 3, ToastMessageType messageType = ToastMessageType.Success, ToastPosition toastPosition = ToastPosition.Bottom)
        {
            // ToastConfig defaults are static and shared by every toast. Only Error and Success
            // set colours, so any other message type keeps whatever colours the previous toast
            // left.
            switch (messageType)
            {
                case ToastMessageType.Error:
                    // The resource holds a boxed Xamarin.Forms.Color. It has to be unboxed to that
                    // exact type before it can be converted to System.Drawing.Color; a direct cast
                    // would throw InvalidCastException.
                    ToastConfig.DefaultBackgroundColor = (System.Drawing.Color)(Xamarin.Forms.Color)Application.Current.Resources["backgroundColorPrimary"];
                    ToastConfig.DefaultMessageTextColor = (System.Drawing.Color)(Xamarin.Forms.Color)Application.Current.Resources["textColorErrorMessage"];
                    break;
                case ToastMessageType.Success:
                    ToastConfig.DefaultBackgroundColor = (System.Drawing.Color)(Xamarin.Forms.Color)Application.Current.Resources["backgroundColorPrimary"];
                    ToastConfig.DefaultMessageTextColor = (System.Drawing.Color)(Xamarin.Forms.Color)Application.Current.Resources["colorAccentLightBlue"];
                    break;
            }

            // The sound plays before the toast appears, as it does for alerts.
            AudioPlayerManager.Play();
            ToastConfig.DefaultPosition = toastPosition;
            // The duration is in seconds, so 2.5 shows the toast for two and a half seconds.
            UserDialogs.Instance.Toast(message, TimeSpan.FromSeconds(duration));
        }

        /// <summary>
        /// Bind document line to documentLineModel
        /// </summary>
        /// <param name="documentLine">Document line to bound</param>
        /// <param name="documentForCheckType">Document for check type(Doc+Item|Doc)</param>
        /// <returns>DocumentLineModel</returns>
        protected DocumentLineModel BindDocumentLineModel(DocumentLine documentLine, DocumentForCheckTypes documentForCheckType)
        {
            // documentLine and its Item must not be null, or this throws NullReferenceException.
            return new DocumentLineModel
            {
                LineId = documentLine.Id,
                ItemId = documentLine.Item.Id,
                Quantity = documentLine.Quantity,
                PartNo = documentLine.PartNo,
                ExpiryDate = documentLine.ExpiryDate,
                DocumentForCheckType = documentForCheckType,
                Description = documentLine.Item.Description,
                Description2 = documentLine.Item.Description2,
                DocumentQuantity = documentLine.DocumentQuantity,
                CollectedQuantity = documentLine.CollectedQuantity,
                ItemTracking = documentLine.Item.ItemTracking,
                OrderMultiple = documentLine.Item.OrderMultiple,
                ItemLastShelfNo = documentLine.Item.ItemLastShelfNo,
                VendorItemNo = documentLine.Item.VendorItemNo,
                ProducerName = documentLine.Item.ProducerName,
                Priority = documentLine.Priority,
                CatalogNo = documentLine.Item.CatalogNo,
                PictureInfo = documentLine.PictureInfo
            };
        }

        /// <summary>
        /// Bind documentLineModel to document line
        /// </summary>
        /// <param name="documentLine">documentLineModel to bound</param>
        /// <returns>DocumentLine</returns>
        protected DocumentLine BindDocumentLine(DocumentLineModel documentLine, DocumentService documentService)
        {
            // PictureInfo and DocumentForCheckType are not copied back. A line rebuilt from a
            // model has neither, so a round trip through the model drops them.
            return new DocumentLine(documentService)
            {
                Id = documentLine.LineId,
                DocumentQuantity = documentLine.DocumentQuantity,
                CollectedQuantity = documentLine.CollectedQuantity,
                Quantity = documentLine.Quantity,
                PartNo = documentLine.PartNo,
                ExpiryDate = documentLine.ExpiryDate,
                Priority = documentLine.Priority,
                Item = new Item
                {
                    Id = documentLine.ItemId,
                    Description = documentLine.Description,
                    Description2 = documentLine.Description2,
                    ItemTracking = documentLine.ItemTracking,
                    OrderMultiple = documentLine.OrderMultiple,
                    ItemLastShelfNo = documentLine.ItemLastShelfNo,
                    VendorItemNo = documentLine.VendorItemNo,
                    ProducerName = documentLine.ProducerName,
                    CatalogNo = documentLine.CatalogNo
                }
            };
        }

        /// <summary>
        /// Sets the property.
        /// </summary>
        /// <returns><c>true</c>, if property was set, <c>false</c> otherwise.</returns>
        /// <param name="backingStore">Backing store.</param>
        /// <param name="value">Value.</param>
        /// <param name="propertyName">Property name.</param>
        /// <param name="onChanged">Action to execute when changed.</param>
        /// <typeparam name="T">The type param.</typeparam>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            // When the value is equal by the default comparer, nothing is stored, onChanged is not
            // run and no PropertyChanged is raised.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;

            // onChanged runs after the new value is stored and before listeners are notified.
            onChanged?.Invoke();

            OnPropertyChanged(propertyName);

            return true;
        }

        /// <summary>
        /// Връща колекция с списък от пиктограми към артикула
        /// </summary>
        /// <param name="itemId">Id на артикула</param>
        /// <param name="businessGroupId">Id на бизнес групата</param>
        /// <returns>GetPictureInfoResultModel</returns>
        protected async Task<GetPictureInfoResultModel> GetItemPicture(string itemId, string businessGroupId)
        {
            // Callers always get a model back, never an exception. If the request fails, including
            // when localUser is null, they receive this empty instance.
            GetPictureInfoResultModel picturesInfo = new GetPictureInfoResultModel();
            try
            {
                // A single item id is passed in ItemIds.
                picturesInfo = await dex.GetPictureInfo(new GetPictureInfoRequestModel()
                {
                    ItemIds = itemId,
                    BusinessGroup_Id = businessGroupId,
                    User_Id = localUser.Id
                });
                return picturesInfo;
            }
            catch (Exception)
            {
                return picturesInfo;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
