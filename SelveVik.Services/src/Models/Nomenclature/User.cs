namespace SelveVik.Services.Models.Nomenclature
{
    public class User
    {
        public string Id { get; set; }
        public string Lang_Id { get; set; }
    }
}
