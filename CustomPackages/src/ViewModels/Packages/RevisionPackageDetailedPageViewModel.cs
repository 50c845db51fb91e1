/*
 * Shows one item of a package during revision and lets the user add a marked quantity to the
 * item's scanned count. The constructor takes the item and the box, reads the item list from
 * VelvaLixData.LocalData.AllBoxItems and fills the display fields through UpdateContent.
 * MarkQuantity checks the entered amount against the item's document quantity and adds it to
 * ScannedQty of the matching entry in that list. It then makes that entry the current item and
 * refreshes the display.
 */
using SelveVik.Helpers;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models.Custom.VelvaLix;
using SelveVik.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CustomPackages.ViewModels.Packages
{
    public class RevisionPackageDetailedPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Assigned by the view and invoked with true when marking fails, so the quantity entry can
        /// take focus again.
        /// </summary>
        public Action<bool> FocusEntryQty;

        List<ItemInBox> allBoxItems;
        ItemInBox currentItem;
        BoxVelvaLix currentBox;

        string itemId;
        string description;
        string boxNo;
        string documentQuantityFormatted;
        string collectedQuantityFormatted;
        string markQuantity;

        public RevisionPackageDetailedPageViewModel(INavigation navigation, ItemInBox currentItem, BoxVelvaLix currentBox)
        {
            Navigation = navigation;

            this.currentItem = currentItem;
            this.currentBox = currentBox;

            // Marking looks the item up in this list by Item_Id instead of changing the item
            // passed in.
            allBoxItems = VelvaLixData.LocalData.AllBoxItems;

            MarkQuantityCommand = new Command(async () => await MarkQuantity(), () => true);

            UpdateContent();
        }

        public Command MarkQuantityCommand { get; set; }


        #region SetContent
        public string ItemId
        {
            get => itemId;
            set => SetProperty(ref itemId, value);
        }
        public string Description
        {
            get => description;
            set
            {
                SetProperty(ref description, value);
                // IsVisibleDescription is computed from Description, so its change notification
                // has to be raised here.
                OnPropertyChanged("IsVisibleDescription");
            }
        }
        public string BoxNo
        {
            get => boxNo;
            set => SetProperty(ref boxNo, value);
        }
        public string DocumentQuantityFormatted
        {
            get => documentQuantityFormatted;
            set => SetProperty(ref documentQuantityFormatted, value);
        }
        public string CollectedQuantityFormatted
        {
            get => collectedQuantityFormatted;
            set => SetProperty(ref collectedQuantityFormatted, value);
        }
        public string MarkedQuantity
        {
            get => markQuantity;
            set
            {
                // Text containing a caret is ignored, and the previous value is kept.
                if (value.Contains("^")) return;
                SetProperty(ref markQuantity, value);
            }
        }
        #region Visibility
        public bool IsVisibleDescription => !string.IsNullOrEmpty(Description);
        #endregion
        #endregion

        /// <summary>
        /// Example: with Quantity 5 and ScannedQty 3, a mark of 2 is accepted and gives 5, but a
        /// mark of 3 is rejected because 5 &lt; 6. A mark of -2 lowers the count to 1, while -4 is
        /// rejected because it would give -1.
        /// </summary>
        public async Task MarkQuantity()
        {
            if (IsBusy) return;

            try
            {
                IsBusy = true;

                ShowLoading(SharedResources.PleaseWait);

                // This parse only rejects empty or non-numeric input and zero; like the amount
                // actually added below, it reads the text with bg-BG rules after turning '.' into ','.
                if (!decimal.TryParse(MarkedQuantity?.Replace('.', ','), NumberStyles.Number, new CultureInfo("bg-BG"), out decimal parsedQuantity))
                {
                    throw new Exception("Не сте въвели количество!");
                }

                // A zero mark is refused; negative values pass this check and reduce the count.
                if (parsedQuantity == 0)
                {
                    throw new Exception("Маркираното количество трябва да е различно от 0!");
                }

                decimal markedQuantity = Convert.ToDecimal(MarkedQuantity.Replace('.', ','), new CultureInfo("bg-BG"));               

                ItemInBox currentItemFromAllItems = allBoxItems.FirstOrDefault(e => e.Item_Id == currentItem.Item_Id);

                // Проверяваме дали завишим количество         
                if (currentItemFromAllItems.Quantity < currentItemFromAllItems.ScannedQty + (markedQuantity))
                {
                    throw new Exception("Не може да надписвате количество. Моля, преместете артикула!");
                }

                if (currentItemFromAllItems.ScannedQty + markedQuantity < 0)
                {
                    throw new Exception("Маркираното количество не може да е по-малко от 0!");
                }

                currentItemFromAllItems.ScannedQty += Convert.ToDecimal(MarkedQuantity.Replace('.', ','), new CultureInfo("bg-BG"));


                currentItem = currentItemFromAllItems;
                // Refreshing shows the new collected quantity and resets MarkedQuantity to "1".
                UpdateContent();
            }
            catch (Exception ex)
            {
                // On any failure, focus goes back to the quantity entry so the user can correct
                // the amount.
                RaiseEventToCall_FocusEntryQty(true);
                await ShowAlertAsync(ex.Message ?? "", "Грешка", "Ok");
            }
            finally
            {
                HideLoading();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Fills every display field from currentItem and currentBox and sets the mark amount to
        /// its default of 1; any exception from the conversions is shown as an alert.
        /// </summary>
        void UpdateContent()
        {
            try
            {
                ItemId = currentItem.Item_Id;
                Description = currentItem.Item_Desc;
                BoxNo = $"Пакет: {currentBox.BoxNo}";
                DocumentQuantityFormatted = $"{currentItem.Quantity.ConvertDecimalToString()} бр";
                CollectedQuantityFormatted = $"{currentItem.ScannedQty.ConvertDecimalToString()} бр";
                MarkedQuantity = "1";
            }
            catch (Exception ex)
            {
                ShowAlert(ex.Message ?? "", "Грешка", "Ok");
            }
        }

        /// <summary>
        /// Does nothing when the view has not assigned FocusEntryQty.
        /// </summary>
        void RaiseEventToCall_FocusEntryQty(bool result)
        {
            if (FocusEntryQty != null)
                FocusEntryQty(result);
        }
    }
}
