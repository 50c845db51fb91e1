/*
 * Shows one item's serial numbers on one shelf, read-only. The constructor takes the
 * shelf-and-item model and copies each serial number's Id and SerialNo into the observable list
 * the page binds to. It then fills ItemId, Description and ShelfCode from the model's ItemLocation
 * and Shelf. Nothing refreshes these values after construction.
 */
using SelveVik.Models.Documents.Locations;
using SelveVik.Services.Models.Documents;
using SelveVik.ViewModels.Base;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace SelveVik.ViewModels.DocumentPage.LocationAndRelocationPage
{
    public class LocationSerialNumbersViewModel : BaseViewModel
    {
        private ItemSerialNumbersForShelfModel currentItemSerialNumbersForShelf;
        /// <summary>
        /// Holds the serial numbers exactly as received, while ItemSerialNumbersCollection holds
        /// the copies that are shown.
        /// </summary>
        private List<SerialNumber> itemSerialNumberSource;
        private string itemId;
        private string description;
        private string shelfCode;

        public LocationSerialNumbersViewModel(INavigation navigation, ItemSerialNumbersForShelfModel currentItemSerialNumbersForShelf)
        {
            Navigation = navigation;
            this.currentItemSerialNumbersForShelf = currentItemSerialNumbersForShelf;

            // Both lists must exist before CreateItemSerialNumbersCollection runs, because it
            // appends to them instead of assigning them.
            itemSerialNumberSource = new List<SerialNumber>();
            ItemSerialNumbersCollection = new ObservableCollection<SerialNumber>();

            CreateItemSerialNumbersCollection(currentItemSerialNumbersForShelf.SerialNumbers);

            UpdateContent();
        }

        private void UpdateContent()
        {
            // A null ItemLocation or Shelf on the model makes these reads throw, which fails the
            // constructor.
            ItemId = currentItemSerialNumbersForShelf.ItemLocation.ItemId;
            Description = currentItemSerialNumbersForShelf.ItemLocation.Description;
            ShelfCode = currentItemSerialNumbersForShelf.Shelf.ShelfCode;
        }

        public ObservableCollection<SerialNumber> ItemSerialNumbersCollection { get; set; }

        private void CreateItemSerialNumbersCollection(Services.Models.Documents.ResultModels.GetSerialNumbersResultModel serialNumbers)
        {
            // AddRange throws ArgumentNullException when ItemSerialNumbers is null.
            itemSerialNumberSource.AddRange(serialNumbers.ItemSerialNumbers);

            foreach (SerialNumber serialNo in itemSerialNumberSource)
            {
                // New instances carry only Id and SerialNo, so every other SerialNumber property
                // keeps its default and edits to shown items leave the source objects unchanged.
                ItemSerialNumbersCollection.Add(new SerialNumber
                {
                    Id = serialNo.Id,
                    SerialNo = serialNo.SerialNo
                });
            }
        }

        public string ItemId
        {
            get => itemId;
            set => SetProperty(ref itemId, value);
        }

        public string Description
        {
            get => description;
            set => SetProperty(ref description, value);
        }

        public string ShelfCode
        {
            get => shelfCode;
            set => SetProperty(ref shelfCode, value);
        }
    }
}
