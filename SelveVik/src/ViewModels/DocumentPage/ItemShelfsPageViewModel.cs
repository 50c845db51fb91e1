/*
 * Turns a shelf-location result into a bindable list of shelves for one item, and checks whether a
 * chosen shelf may be picked. The constructor copies every returned shelf into a private list,
 * then maps each one into an ItemShelfModel in ItemShelfsCollection. Callers then pass a selected
 * row to CheckIfShelfIsInRevision.
 */
using SelveVik.Models.Documents;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.ViewModels.Base;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SelveVik.ViewModels.DocumentPage
{
	public class ItemShelfsPageViewModel : BaseViewModel
	{
		private List<Shelf> itemShelfLocationsSource;

		public ItemShelfsPageViewModel(INavigation navigation, GetItemShelfLocationResultModel itemShelfLocations)
		{
			Navigation = navigation;
			itemShelfLocationsSource = new List<Shelf>();
			ItemShelfsCollection = new ObservableCollection<ItemShelfModel>();
			ItemShelfsCollection.Clear();

			CreateDocumentLinesCollection(itemShelfLocations);
		}

		public ObservableCollection<ItemShelfModel> ItemShelfsCollection { get; set; }

		/// <summary>
		/// Returns -1 after showing an alert when InRevision is exactly 1, and 0 for any other
		/// value. The caller decides what to do from that value.
		/// </summary>
		public async Task<int> CheckIfShelfIsInRevision(ItemShelfModel document)
		{
			if (document.InRevision == 1)
			{
				await ShowAlertAsync("Избраният рафт присъства в ревизия и не може да бъде избран.", "Грешка", "Ok");
				return -1;
			}
			else
			{
				return 0;
			}
		}

		private void CreateDocumentLinesCollection(GetItemShelfLocationResultModel itemShelfLocations)
		{
			// Only the constructor calls this, so the source list starts empty. Each Shelf becomes
			// one row with the same six values.
			itemShelfLocationsSource.AddRange(itemShelfLocations.ItemShelfsLocations);
			foreach (var itemShelf in itemShelfLocationsSource)
			{
				ItemShelfsCollection.Add(new ItemShelfModel
					{
						Id = itemShelf.Id,
						ShelfCode = itemShelf.ShelfCode,
						Description = itemShelf.Description,
						Priority = itemShelf.Priority,
						Quantity = itemShelf.Quantity,
						InRevision = itemShelf.InRevision
					}
				);
			}
		}
	}
}
