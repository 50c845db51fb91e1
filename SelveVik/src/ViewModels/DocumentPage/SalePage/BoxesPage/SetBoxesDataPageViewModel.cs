/*
 * Collects the size and weight of each box for a sale document before it is ended.
 * CreatePageCollection loads the box types into BoxesCollection. SetCountOfBoxes then turns the
 * typed count into that many empty boxes and switches the page from the count entry to the
 * dimension entries. The user moves through the boxes with previous and next, picking a type
 * through UpdateSelectedBoxData and typing the dimensions as strings. currentBox and
 * currentBoxIndex are the state all these methods share, and AddCurrentBox copies the entries back
 * into allBoxes before each move or before OpenReference pushes the summary page with the full
 * list.
 */
using SelveVik.Helpers;
using SelveVik.Managers.PageOperations;
using SelveVik.Models.Base;
using SelveVik.Models.Documents;
using SelveVik.Models.Documents.Enums;
using SelveVik.Models.DocumentsPages.Internal;
using SelveVik.Services.Models;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.Boxes;
using SelveVik.Services.Models.Documents.RequestModels;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.Services.Services;
using SelveVik.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SelveVik.ViewModels.DocumentPage.SalePage.BoxesPage
{
    public class SetBoxesDataPageViewModel : SelveVik.ViewModels.Base.BaseViewModel
    {
        #region Variables
        readonly DocumentService documentService;

        Document documentHeader;
        /// <summary>
        /// Not read here; it is only passed on to the summary page.
        /// </summary>
        GetDocumentLinesResultModel documentLines;
        public EndingWithDifferencesTypes endingWithDifferencesType;
        List<Box> allBoxes;
        /// <summary>
        /// The box being edited. Typed values reach allBoxes only when AddCurrentBox writes this
        /// box into slot currentBoxIndex.
        /// </summary>
        Box currentBox;

        /// <summary>
        /// Bound to text entries as strings and parsed only when a count is set or a box is saved.
        /// </summary>
        string countOfBoxes;
        string height, width, length, weight;
        string itemsCount;

        bool isVisibleStackLayoutCountOfBoxes;
        bool isVisibleScrollViewDimensions;
        bool isEnabledBtnArrowNext;
        bool isEnabledBtnArrowPrevious;
        bool isVisibleBtnReference;

        /// <summary>
        /// Zero-based position of currentBox in allBoxes, changed only by PreviousNextOperations.
        /// </summary>
        int currentBoxIndex;
        int selectedIndexOfBox;
        #endregion

        /// <summary>
        /// Raised after the count is accepted and after an automatic move to the next box, so the
        /// view can put focus back on the weight entry.
        /// </summary>
        public Action<bool> FocusEntryWeight;
        #region Constructors
        public SetBoxesDataPageViewModel(INavigation navigation, Document documentHeader, GetDocumentLinesResultModel documentLines, EndingWithDifferencesTypes endingWithDifferencesType)
        {
            Navigation = navigation;
            documentService = new DocumentService(apiUrlAddress);

            OpenReferenceCommand = new Command(async () => await OpenReference(), () => true);
            // Can-execute reads the IsEnabled properties, whose setters call ChangeCanExecute so
            // the buttons follow the current position.
            BtnArrowNextCommand = new Command(async () => await PreviousNextOperations("BtnArrowNext"), () => IsEnabledBtnArrowNext);
            BtnArrowPreviousCommand = new Command(async () => await PreviousNextOperations("BtnArrowPrevious"), () => IsEnabledBtnArrowPrevious);

            BoxesCollection = new ObservableCollection<Box>();
            allBoxes = new List<Box>();
            currentBox = new Box();

            this.documentHeader = documentHeader;
            this.documentLines = documentLines;
            this.endingWithDifferencesType = endingWithDifferencesType;

            // The page starts on the count step with "1" filled in; dimensions and the reference
            // button stay hidden until SetCountOfBoxes succeeds.
            IsVisibleStackLayoutCountOfBoxes = true;
            IsVisibleScrollViewDimensions = false;
            IsVisibleBtnReference = false;
            CountOfBoxes = "1";
        }
        void RaiseEventToCall_FocusEntryWeight(bool result)
        {
            if (FocusEntryWeight != null)
            {
                FocusEntryWeight(result);
            }
        }
        #endregion

        #region Commands
        public Command OpenReferenceCommand { get; set; }
        public Command BtnArrowNextCommand { get; set; }
        public Command BtnArrowPreviousCommand { get; set; }
        #endregion

        #region Objects
        //Collection view items source
        public ObservableCollection<Box> BoxesCollection { get; set; }
        #endregion

        #region Properties
        public bool IsVisibleElement { get { return AWMSData.LocalData.BoxesTypeCheck == Services.Models.Documents.Boxes.BoxesTypeCheck.PalletCheck; } }
        /// <summary>
        /// This is computed and has no setter, so UpdatePrevNextBtnState raises its change notice
        /// whenever the box count may have changed.
        /// </summary>
        public bool IsVisiblePrevNextButtons { get { return allBoxes.Count > 1; } }

        public bool IsEnabledBtnArrowNext
        {
            get => isEnabledBtnArrowNext;
            set
            {
                SetProperty(ref isEnabledBtnArrowNext, value);
                BtnArrowNextCommand?.ChangeCanExecute();
            }
        }
        public bool IsEnabledBtnArrowPrevious
        {
            get => isEnabledBtnArrowPrevious;
            set
            {
                SetProperty(ref isEnabledBtnArrowPrevious, value);
                BtnArrowPreviousCommand?.ChangeCanExecute();
            }
        }
        public string ItemsCount
        {
            get => itemsCount;
            set => SetProperty(ref itemsCount, value);
        }
        public string CountOfBoxes
        {
            get => countOfBoxes;
            set => SetProperty(ref countOfBoxes, value);
        }
        public bool IsVisibleStackLayoutCountOfBoxes
        {
            get => isVisibleStackLayoutCountOfBoxes;
            set => SetProperty(ref isVisibleStackLayoutCountOfBoxes, value);
        }
        public bool IsVisibleScrollViewDimensions
        {
            get => isVisibleScrollViewDimensions;
            set => SetProperty(ref isVisibleScrollViewDimensions, value);
        }
        public bool IsVisibleBtnReference
        {
            get => isVisibleBtnReference;
            set => SetProperty(ref isVisibleBtnReference, value);
        }
        public string Height
        {
            get => height;
            set => SetProperty(ref height, value);
        }
        public string Width
        {
            get => width;
            set => SetProperty(ref width, value);
        }
        public string Length
        {
            get => length;
            set => SetProperty(ref length, value);
        }
        public string Weight
        {
            get => weight;
            set => SetProperty(ref weight, value);
        }
        /// <summary>
        /// Index into BoxesCollection for the type picker; -1 means no type is selected.
        /// </summary>
        public int SelectedIndexOfBox
        {
            get { return selectedIndexOfBox; }
            set { SetProperty(ref selectedIndexOfBox, value); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// "abc" fails the parse, "0" fails the range check, and "3" replaces any earlier list with
        /// three empty boxes. Errors are shown as alerts and the page stays on the count step.
        /// </summary>
        public async Task SetCountOfBoxes()
        {
            try
            {
                if (!int.TryParse(CountOfBoxes, out int s)) { throw new Exception(Resources.Resx.BoxesResources.NotEnteredCorrectQuantity); }
                if (s < 1) { throw new Exception(string.Format(Resources.Resx.BoxesResources.QuantityMustBeGreaterThan, 0)); }

                allBoxes = new List<Box>();
                for (int i = 0; i < s; i++)
                {
                    allBoxes.Add(new Box());
                }

                IsVisibleStackLayoutCountOfBoxes = false;
                IsVisibleScrollViewDimensions = true;
                IsVisibleBtnReference = true;
                SelectedIndexOfBox = 0;

                UpdatePrevNextBtnState();
                RaiseEventToCall_FocusEntryWeight(true);
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, Resources.Resx.SharedResources.Error, Resources.Resx.SharedResources.Close);
            }
        }
        public async Task UpdateSelectedBoxData(Box selectedBox)
        {
            // A newly chosen type is copied, so boxes of one type keep their own data. Reselecting
            // the current box's type (on going back to it) keeps the box as it is.
            if (currentBox.Id != selectedBox.Id)
                currentBox = new Box { Id = selectedBox.Id, Description = selectedBox.Description, Height = selectedBox.Height, Length = selectedBox.Length, Weight = selectedBox.Weight, Width = selectedBox.Width };
            await Task.Delay(1);
            UpdateContent();
        }

        /// <summary>
        /// If loading the box types fails, the user sees the error and the page is popped.
        /// </summary>
        public async Task CreatePageCollection()
        {
            try
            {
                ShowLoading(Resources.Resx.SharedResources.PleaseWait);

                #region Step 0 - GetBoxes
                var boxes = await documentService.GetBoxes(new BaseRequestModel());
                if (boxes.Code != 1) { throw new Exception(boxes.Message); }

                BoxesCollection.Clear();
                // Replaces the previous items, so a second call does not duplicate the picker
                // entries.
                foreach (var item in boxes.Boxes)
                {
                    BoxesCollection.Add(item);
                }
                #endregion
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, Resources.Resx.SharedResources.Error, Resources.Resx.SharedResources.Ok);
                await Navigation.PopAsync(true);
            }
            finally
            {
                HideLoading();
            }
        }

        /// <summary>
        /// With three boxes, finishing the weight at index 1 moves to index 2 and refocuses the
        /// weight entry; finishing at index 2, or on a single box, opens the summary page.
        /// </summary>
        public async Task EntryWeightCompleted()
        {
            if (allBoxes.Count == 1)
            {
                await OpenReference();
            }
            else
            {
                if (currentBoxIndex + 1 == allBoxes.Count)
                    await OpenReference();
                else if (currentBoxIndex + 1 < allBoxes.Count)
                {
                    await PreviousNextOperations("BtnArrowNext");
                    RaiseEventToCall_FocusEntryWeight(true);
                }
            }
        }

        /// <summary>
        /// Saves the current entries first so the last box edited is in the list that is passed on.
        /// </summary>
        public async Task OpenReference()
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;
                ShowLoading(Resources.Resx.SharedResources.PleaseWait);

                #region Save Current Box
                AddCurrentBox();
                #endregion

                // The array's order matches the constructor parameters of
                // ReferenceSetBoxesDataPageViewModel that follow the navigation argument.
                object[] pageParameters = { documentHeader, allBoxes, documentLines, endingWithDifferencesType };
                var page = CreatePage.CreateContentPage(40140, pageParameters);

                await Navigation.PushAsync(page, true);
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, Resources.Resx.SharedResources.Error, Resources.Resx.SharedResources.Ok);
            }
            finally
            {
                HideLoading();
                IsBusy = false;
            }
        }
        #endregion

        #region Metot
        /// <summary>
        /// Converts each string entry to a nullable decimal and puts currentBox itself into the
        /// current slot, replacing whatever object was there.
        /// </summary>
        private void AddCurrentBox()
        {
            currentBox.Height = StringHelper.ConvertStringToDecimalNULL(Height);
            currentBox.Width = StringHelper.ConvertStringToDecimalNULL(Width);
            currentBox.Length = StringHelper.ConvertStringToDecimalNULL(Length);
            currentBox.Weight = StringHelper.ConvertStringToDecimalNULL(Weight);
            allBoxes[currentBoxIndex] = currentBox;
        }

        /// <summary>
        /// Saves the current box, then moves one step in the requested direction. With three boxes
        /// at index 0, next picks allBoxes[1] and sets the index to 1. The modulo keeps both
        /// neighbour lookups inside the list; at index 0 the previous lookup is (0 - 1 + 3) % 3 =
        /// 2.
        /// </summary>
        async Task PreviousNextOperations(string param)
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;
                ShowLoading(Resources.Resx.SharedResources.PleaseWait);

                #region Save Current Box
                AddCurrentBox();
                #endregion

                #region Previous And Next Calculation
                Box nextBox = allBoxes[(currentBoxIndex + 1) % allBoxes.Count];
                Box previousBox = allBoxes[(currentBoxIndex - 1 + allBoxes.Count) % allBoxes.Count];

                currentBox = (param == "BtnArrowPrevious" ? previousBox : nextBox);
                // The index moves one step in the same direction as the box chosen above.
                currentBoxIndex = (param == "BtnArrowPrevious" ? currentBoxIndex -= 1 : currentBoxIndex += 1);

                // A box without an Id clears the selection (-1); otherwise the picker selects the
                // box type with the same Id.
                if (currentBox.Id == null)
                    SelectedIndexOfBox = -1;
                else
                    SelectedIndexOfBox = BoxesCollection.ToList().FindIndex(b => b.Id == currentBox.Id);
                #endregion

                #region UpdateContent and UpdatePrevNextBtnState
                UpdateContent();
                UpdatePrevNextBtnState();
                #endregion
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, Resources.Resx.SharedResources.Error, Resources.Resx.SharedResources.Ok);
            }
            finally
            {
                HideLoading();
                IsBusy = false;
            }
        }

        private void UpdateContent()
        {
            try
            {
                // Overwrites the entries with the stored values, so anything typed but not yet
                // saved by AddCurrentBox is replaced.
                Height = currentBox.Height.ConvertNullableDecimalToString();
                Width = currentBox.Width.ConvertNullableDecimalToString();
                Length = currentBox.Length.ConvertNullableDecimalToString();
                Weight = currentBox.Weight.ConvertNullableDecimalToString();
            }
            catch (Exception ex)
            {
                // An empty string stands in when the exception has no message.
                ShowAlert(ex.Message ?? "", Resources.Resx.SharedResources.Error, Resources.Resx.SharedResources.Ok);
            }
        }

        /// <summary>
        /// With three boxes at index 0, this shows "Box: 1 / 3", disables previous and enables
        /// next. With fewer than two boxes both buttons are disabled and ItemsCount is left
        /// unchanged.
        /// </summary>
        private void UpdatePrevNextBtnState()
        {
            OnPropertyChanged(nameof(IsVisiblePrevNextButtons));
            if (allBoxes.Count < 2)
            {
                IsEnabledBtnArrowPrevious = false;
                IsEnabledBtnArrowNext = false;
            }
            else
            {
                ItemsCount = $"{Resources.Resx.BoxesResources.Box}: {currentBoxIndex + 1} / {allBoxes.Count}";
                IsEnabledBtnArrowPrevious = !(currentBoxIndex == 0);
                IsEnabledBtnArrowNext = !(currentBoxIndex == allBoxes.Count - 1);
            }
        }
        #endregion
    }
}
