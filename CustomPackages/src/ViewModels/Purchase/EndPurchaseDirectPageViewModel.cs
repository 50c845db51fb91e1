/*
 * Drives a page that walks the user through a document's differing lines one at a time and lets
 * them finish the check. CreateUpdatePageCollection removes lines already in
 * VelvaLixData.LocalData.CheckedItems, keeps the count of the rest and shows only the first. The
 * user can record the shown item as missing, add a barcode for it, or mark its barcode as missing.
 * Each of these sends the item and an option type to the VelvaLix service. When no differing lines
 * remain, EndDocumentForCheck asks for confirmation, closes the document with differences and
 * reports success through SetPageResult.
 */
using Acr.UserDialogs;
using CustomPackages.UserInterface.ListViews.Models;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models.Custom.VelvaLix;
using SelveVik.Services.Models.Custom.VelvaLix.RequestModels;
using SelveVik.Services.Models.Custom.VelvaLix.ResultModels;
using SelveVik.Services.Models.Documents;
using SelveVik.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CustomPackages.ViewModels.Purchase
{
	public class EndPurchaseDirectPageViewModel : BaseViewModel
	{
		protected readonly SelveVik.Services.Services.DocumentService documentService;
		protected readonly SelveVik.Services.Services.ItemService itemService;
		private readonly SelveVik.Services.Services.Custom.VelvaLix.VelvaLixService service;

		protected Document documentHeader;
		protected List<DocumentLineItem> missingItems;
		/// <summary>
		/// Until CreateUpdatePageCollection first runs, this positive start value keeps the main
		/// content visible and the end-document section hidden.
		/// </summary>
		protected int diffLineCount = 99;

		private string searchText;
		private string itemId;
		private string description;
		private bool isVisibleItemInfo;

		/// <summary>
		/// Invoked with true only after the document has been ended and the page popped.
		/// </summary>
		public Action<bool> SetPageResult;

		public EndPurchaseDirectPageViewModel(INavigation navigation, Document documentHeader, List<DocumentLineItem> documentLines)
		{
			Navigation = navigation;
			this.documentHeader = documentHeader;
			missingItems = documentLines;
			documentService = new SelveVik.Services.Services.DocumentService(apiUrlAddress);
			itemService = new SelveVik.Services.Services.ItemService(apiUrlAddress);
			service = new SelveVik.Services.Services.Custom.VelvaLix.VelvaLixService(apiUrlAddress);
			DocumentLinesCollection = new ObservableCollection<DocumentLineItemLVModel>();
			AddMissingItemCommand = new Command(async () => await AddMissingItem(), () => true);
			AddBarcodeCommand = new Command(async () => await AddBarcode(), () => true);
			MissingBarcodeCommand = new Command(async () => await MissingBarcode(), () => true);
			EndDocumentCommand = new Command(async () => await EndDocumentForCheck(), () => true);
		}

		#region SOURCE
		public Command AddMissingItemCommand { get; set; }
		public Command AddBarcodeCommand { get; set; }
		public Command MissingBarcodeCommand { get; set; }
		public Command EndDocumentCommand { get; set; }
		public ObservableCollection<DocumentLineItemLVModel> DocumentLinesCollection { get; set; }
		#endregion

		#region PROPERTIES
		public string SearchText
		{
			get { return searchText; }
			set { SetProperty(ref searchText, value); }
		}

		public string ItemId
		{
			get { return itemId; }
			set { SetProperty(ref itemId, value); }
		}

		public string Description
		{
			get { return description; }
			set { SetProperty(ref description, value); }
		}

		public bool IsVisibleItemInfo
		{
			get { return isVisibleItemInfo; }
			set { SetProperty(ref isVisibleItemInfo, value); }
		}


		/// <summary>
		/// These two flags are mutually exclusive, because the count is never negative, so exactly
		/// one section shows. The view learns of changes only through the explicit notifications in
		/// CreateUpdatePageCollection.
		/// </summary>
		public bool IsVisibleslContentMain { get { return diffLineCount > 0; } }
		public bool IsVisibleslEndDocument { get { return diffLineCount == 0; } }
		/// <summary>
		/// Uses the singular wording only for a count of 1; any other count, including 0, uses the
		/// plural format with the number.
		/// </summary>
		public string LabelInfoPage
		{
			get
			{
				return diffLineCount == 1
					? "В документ " + documentHeader.DocumentNo + " има : 1 ред с разлики."
					: string.Format("В документ {0} има : {1} реда с разлики.", documentHeader.DocumentNo, diffLineCount);
			}
		}
		#endregion

		#region METHODS
		public async Task CreateUpdatePageCollection()
		{
			try
			{
				ShowLoading(SharedResources.PleaseWait);

				// Except compares through DocumentLinesComparer, so any line whose ItemId matches
				// a checked item is dropped, and repeated ItemIds collapse to one. For example,
				// missing A, B, B with A checked leaves just B, so the count is 1.
				var docLinesItems = missingItems
				   .Except(VelvaLixData.LocalData.CheckedItems, new DocumentLinesComparer())
				   .ToList();

				diffLineCount = docLinesItems.Count();

				DocumentLinesCollection.Clear();

				// Only the first remaining line is shown, so each action works on that single
				// item. When nothing remains, the collection stays empty.
				if (docLinesItems.Any())
				{
					var docLnItem = docLinesItems.FirstOrDefault();

					CreateUpdateCollection(docLnItem);
				}

				OnPropertyChanged("LabelInfoPage");
				OnPropertyChanged("IsVisibleslContentMain");
				OnPropertyChanged("IsVisibleslEndDocument");

			}
			catch (Exception ex)
			{
				// A failed refresh shows the error and then leaves the page.
				await ShowAlertAsync(ex.Message, "Грешка", "Ok");
				await Navigation.PopAsync();
			}
			finally
			{
				HideLoading();
			}
		}

		private void CreateUpdateCollection(DocumentLineItem itm)
		{
			DocumentLinesCollection.Add(new DocumentLineItemLVModel
			{
				Id = itm.Id,
				ItemId = itm.ItemId,
				Description = itm.Description,
				Quantity = itm.Quantity,
				DocumentQuantity = itm.DocumentQuantity,
				CollectedQuantity = itm.CollectedQuantity
			});
		}

		public async Task EndDocumentForCheck()
		{
				// The IsBusy guard drops repeated taps while a confirmation or request is still
				// running.
				if (IsBusy) return;

			try
			{
				IsBusy = true;

				var answer = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
				{
					Title = SharedResources.Warning,
					Message = "Сигурни ли сте, че искате да приключите проверката на документ: " + documentHeader.DocumentNo + "!",
					OkText = SharedResources.Finished,
					CancelText = SharedResources.Rejection
				});

				if (!answer) return;
				ShowLoading(SharedResources.PleaseWait);

				var resEndDocument = await EndDocument();

				// A result Code other than 1 becomes an exception, so the alert in the catch block
				// shows the server message.
				if (resEndDocument.Code != 1)
					throw new Exception(resEndDocument.Message);

				ShowToast(DocumentResources.SuccessfullyCompletedDocument + " " + documentHeader.DocumentNo + "!", 2);

				// The page is popped before SetPageResult is raised, so the handler runs after
				// navigation has returned.
				await Navigation.PopAsync();
				RaiseEventToCall_SetPageResult(true);
			}
			catch (Exception ex)
			{
				await ShowAlertAsync(ex.Message, SharedResources.Error, SharedResources.Ok);
			}
			finally
			{
				HideLoading();
				IsBusy = false;
			}
		}

		public async Task AddMissingItem()
		{
				if (IsBusy) return;

			try
			{
				IsBusy = true;

				var currentItem = DocumentLinesCollection.FirstOrDefault();

				// The server insert comes first. If it throws, the item is not added to
				// CheckedItems and still shows on the next refresh.
				await InsertMissingItems(currentItem.ItemId);

				// Adding the item to the shared CheckedItems list is what makes the following
				// refresh skip it and show the next differing line.
				VelvaLixData.LocalData.CheckedItems.Add(new DocumentLineItem
				{
					Id = currentItem.Id,
					ItemId = currentItem.ItemId,
					Description = currentItem.Description,
					Quantity = currentItem.Quantity,
					DocumentQuantity = currentItem.DocumentQuantity,
					CollectedQuantity = currentItem.CollectedQuantity
				});

				// Option type 1 is sent after a missing-item insert. AddBarcode sends 0 and
				// MissingBarcode sends 2.
				await AddChosenOption(currentItem.ItemId, 1);
				await CreateUpdatePageCollection();
			}
			catch (Exception ex)
			{
				await ShowAlertAsync(ex.Message, SharedResources.Error, SharedResources.Ok);
			}
			finally
			{
				HideLoading();
				IsBusy = false;
			}
		}

		public async Task AddBarcode()
		{
			var currentItem = DocumentLinesCollection.FirstOrDefault();

			// The prompt accepts at most 51 characters. OnTextChanged marks the input valid only
			// when it has two or more characters.
			var result = await UserDialogs.Instance.PromptAsync(new PromptConfig
			{
				Title = "Добавяне на баркод",
				Message = "към артикул " + currentItem.ItemId + ". Моля сканирайте или въведете баркод номер?",
				InputType = InputType.Default,
				Placeholder = "въведи/сканирай баркод..",
				MaxLength = 51,
				OkText = "Запиши",
				CancelText = "Назад",
				OnTextChanged = args => args.IsValid = args.Value.Count() > 1
			});

			if (result.Ok && !string.IsNullOrEmpty(result.Text))
			{
				try
				{
					ShowLoading(SharedResources.PleaseWait);

					var barcode = result.Text;
					// TrimStart removes every leading caret, so "^^123" becomes "123"; carets
					// elsewhere in the text stay.
					barcode = barcode.StartsWith("^") ? barcode.TrimStart('^') : barcode;

					var resInsBarcode = await itemService.InsertBarcode(new SelveVik.Services.Models.Items.RequestModels.InsertBarcodeRequestModel()
					{
						BusinessGroup_Id = localBusinessGroup.Id,
						User_Id = localUser.Id,
						ItemId = currentItem.ItemId,
						Barcode = barcode
					});
					if (resInsBarcode.Code != 1)
						throw new Exception(resInsBarcode.Message);

					// The chosen option is recorded only after the barcode insert returns Code 1.
					// On success the page is popped instead of refreshed.
					await AddChosenOption(currentItem.ItemId, 0);

					ShowToast("Успешно добавихте баркод с № " + barcode + " към артикул " + currentItem.ItemId + " .", 3);
					await Navigation.PopAsync();

				}
				catch (Exception ex)
				{
					await ShowAlertAsync("Неуспешно добавяне на баркод! " + ex.Message, "Грешка", "Ok");
				}
				finally
				{
					HideLoading();
				}
			}
		}

		/// <summary>
		/// Unlike the other commands, this one has no IsBusy guard, so repeated taps can each send
		/// a request.
		/// </summary>
		public async Task MissingBarcode()
		{
			try
			{
				ShowLoading(SharedResources.PleaseWait);

				var currentItem = DocumentLinesCollection.FirstOrDefault();

				await AddChosenOption(currentItem.ItemId, 2);
				await Navigation.PopAsync();

			}
			catch (Exception ex)
			{
				await ShowAlertAsync(ex.Message, "Грешка", "Ok");
			}
			finally
			{
				HideLoading();
			}

		}
		#endregion

		#region ASYNC METHODS
		private async Task<GetPendingLinesForStatisticResultModel> GetPendingLinesForStatistic(byte getAll = 0, byte checkType = 0)
		{
			var res = await service.GetPendingLinesForStatistic(new GetPendingLinesForStatisticRequestModel
			{
				BusinessGroup_Id = localBusinessGroup.Id,
				User_Id = localUser.Id,
				DocumentForCheckHeaderId = documentHeader.Id,
				GetAll = getAll,
				CheckType = checkType
			});

			// The same Code 1 success rule applies to every VelvaLix call. Failures become
			// exceptions for the calling command to show.
			if (res.Code != 1)
				throw new Exception(res.Message);

			return res;
		}

		/// <summary>
		/// Sends the item to the VelvaLix service for the document under check, using
		/// documentHeader.Id.
		/// </summary>
		private async Task<SelveVik.Services.Models.BaseResultModel> InsertMissingItems(string itemId)
		{
			var res = await service.InsertMissingItems(new InsertMissingItemsRequestModel
			{
				BusinessGroup_Id = localBusinessGroup.Id,
				User_Id = localUser.Id,
				DocumentForCheckId = documentHeader.Id,
				ItemId = itemId
			});

			if (res.Code != 1)
				throw new Exception(res.Message);

			return res;
		}

		/// <summary>
		/// Type is passed through unchanged as the option value; the callers here use 0, 1 and 2.
		/// </summary>
		private async Task<SelveVik.Services.Models.BaseResultModel> AddChosenOption(string itemId, byte type)
		{
			var res = await service.InsertChosenOption(new InsertChosenOptionRequestModel
			{
				BusinessGroup_Id = localBusinessGroup.Id,
				User_Id = localUser.Id,
				DocumentForCheckHeaderId = documentHeader.Id,
				ItemId = itemId,
				Type = type
			});

			if (res.Code != 1)
				throw new Exception(res.Message);

			return res;
		}


		/// <summary>
		/// Unlike the helpers above, this returns the result without checking Code. It also takes
		/// BusinessGroup_Id from the document header, not from localBusinessGroup.
		/// </summary>
		protected async Task<SelveVik.Services.Models.BaseResultModel> EndDocument()
		{
			return await documentService.EndingWithDifferences(new SelveVik.Services.Models.Documents.RequestModels.EndingWithDifferencesRequestModel
			{
				BusinessGroup_Id = documentHeader.BusinessGroup_Id,
				User_Id = localUser.Id,
				DocumentId = documentHeader.DocumentId,
				DocumentType = documentHeader.DocumentType
			});
		}
		#endregion

		private void RaiseEventToCall_SetPageResult(bool result)
		{
			SetPageResult?.Invoke(result);
		}
	}

	/// <summary>
	/// Treats two lines as equal when their ItemId strings are equal, whatever their quantities or
	/// Id.
	/// </summary>
	public class DocumentLinesComparer : IEqualityComparer<DocumentLineItem>
	{
		public bool Equals(DocumentLineItem x, DocumentLineItem y)
		{
			return x.ItemId == y.ItemId;
		}
		/// <summary>
		/// Every line gets the same hash, so Except falls back to Equals for each comparison, and
		/// equality rests only on ItemId.
		/// </summary>
		public int GetHashCode(DocumentLineItem obj)
		{
			return 1;
		}
	}
}
