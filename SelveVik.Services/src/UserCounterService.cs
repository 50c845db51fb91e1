/*
 * Stores the result of GetApiRequestUrl for the hubs/userCounterHub path, computed once at
 * construction.
 */
namespace SelveVik.Services.Services
{
    public class UserCounterService:BaseService
    {
        string apiUrl = "";

        public UserCounterService(string apiUrl) : base(apiUrl)
        {
            this.apiUrl = this.GetApiRequestUrl("hubs/userCounterHub");
        }

    }
}
