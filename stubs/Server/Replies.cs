// Part of the stand-in for the WMS API server (stubs/Server): refusals and paging shared by the endpoints.
using SelveVik.Services.Models;

namespace SelveVik.Stubs.Server
{
    public static class Paging
    {
        /// <summary>
        /// One page (numbered from 1) of a list, the item count and the page count.
        /// </summary>
        public static (List<T> Page, int Total, int Pages) Take<T>(List<T> all, int page, int pageSize)
        {
            if (pageSize <= 0)
            {
                pageSize = Math.Max(all.Count, 1);
            }
            page = Math.Max(page, 1);
            var pages = (all.Count + pageSize - 1) / pageSize;
            return (all.Skip((page - 1) * pageSize).Take(pageSize).ToList(), all.Count, pages);
        }
    }

    /// <summary>
    /// A refused request, in the result model the endpoint answers with: Code -1 and the reason.
    /// The reasons several endpoints give are here too.
    /// </summary>
    public static class Refusal
    {
        public const string DocumentNotOpen = "Документът не е намерен или е приключен.";

        public static T Of<T>(string message) where T : BaseResultModel, new() => new T { Code = -1, Message = message };

        public static BaseResultModel Of(string message) => Of<BaseResultModel>(message);

        public static string NoItem(string itemId) => $"Няма артикул {itemId}.";

        public static string NotInDocument(string itemId) => $"Артикул {itemId} не е в документа.";

        public static string NoShelf(string code) => $"Няма рафт с код {code}.";

        public static string NoPackage(string boxNo) => $"Няма пакет {boxNo}.";
    }
}
