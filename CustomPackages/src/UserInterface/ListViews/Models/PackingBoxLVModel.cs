/*
 * Pairs a record identifier with a box identifier for list display.
 */
namespace CustomPackages.UserInterface.ListViews.Models
{
    public class PackingBoxLVModel
    {
        public string Id { get; set; }
        public string BoxId { get; set; }
    }
}
