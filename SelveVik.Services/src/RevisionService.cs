/*
 * Drives revision work against the server: listing revisions and their items, adding revision
 * lines and shelf line items, closing a revision check and reading revision statistics. It also
 * checks whether a shelf exists and whether it is in a revision. Unlike the Location and Settings
 * services it does not derive from BaseService; it keeps the API address in _apiUrl and builds
 * each URL by appending an "api/..." path directly. Every method posts a request model through
 * WebRequestHelper and throws on a negative helper Code so the catch records it. Otherwise it
 * deserializes the JSON body, and failures come back as Code -1 with the exception text.
 */
using SelveVik.Services.Helpers;
using SelveVik.Services.Models;
using SelveVik.Services.Models.Revisions.RequestModels;
using SelveVik.Services.Models.Revisions.ResultModels;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace SelveVik.Services.Services
{
    public class RevisionService
    {
        /// <summary>
        /// Used as a plain prefix, so it must end with "/" for the appended "api/..." path to form
        /// a separate segment; without it the last part of the address and "api" run together.
        /// </summary>
        private string _apiUrl;

        public RevisionService(string apiUrl)
        {
            _apiUrl = apiUrl;
        }

        public async Task<GetRevisionsResultModel> GetRevisions(GetRevisionRequestModel req)
        {
            GetRevisionsResultModel result = new GetRevisionsResultModel();

            // string.Format gets no format items here, so it returns the concatenated text
            // unchanged, and the $ prefix adds nothing to a literal without holes; a base address
            // containing "{" or "}" makes string.Format throw before the try is entered.
            var whr = await WebRequestHelper.HttpPost(string.Format(_apiUrl + $"api/Revision/GetRevisions"), req);

            try
            {
                // A negative helper Code is thrown as ArgumentException so it shares the catch
                // with deserialization errors; Code -3 with Message "refused" returns Code -1,
                // Message "refused".
                if (whr.Code < 0)
                {
                    throw new ArgumentException(whr.Message);
                }

                // The deserialized body replaces the default result entirely, including its Code
                // and Message.
                result = JsonConvert.DeserializeObject<GetRevisionsResultModel>(whr.Message);
            }
            catch (Exception exp)
            {
                // The default instance is still in place here because the assignment above never
                // ran; Code -1 replaces whatever negative code the helper gave.
                result.Code = -1;
                result.Message = exp.Message;
                if (exp.InnerException != null && !string.IsNullOrWhiteSpace(exp.InnerException.Message))
                {
                    result.Message += " " + exp.InnerException.Message;
                }
            }

            return result;
        }

        /// <summary>
        /// Same flow as GetRevisions, reading a GetItemsForRevisionResultModel.
        /// </summary>
        public async Task<GetItemsForRevisionResultModel> GetItemsForRevision(GetItemsForRevisionRequestModel req)
        {
            GetItemsForRevisionResultModel result = new GetItemsForRevisionResultModel();

            var whr = await WebRequestHelper.HttpPost(string.Format(_apiUrl + $"api/Revision/GetItemsForRevision"), req);

            try
            {
                if (whr.Code < 0)
                {
                    throw new ArgumentException(whr.Message);
                }


                result = JsonConvert.DeserializeObject<GetItemsForRevisionResultModel>(whr.Message);
            }
            catch (Exception exp)
            {
                result.Code = -1;
                result.Message = exp.Message;
                if (exp.InnerException != null && !string.IsNullOrWhiteSpace(exp.InnerException.Message))
                {
                    result.Message += " " + exp.InnerException.Message;
                }
            }

            return result;
        }

        /// <summary>
        /// Only Code and Message come back, in a BaseResultModel, so the caller learns just success
        /// or the error text.
        /// </summary>
        public async Task<BaseResultModel> AddRevisionLine(AddRevisionLineRequestModel req)
        {
            BaseResultModel result = new BaseResultModel();

            var whr = await WebRequestHelper.HttpPost(string.Format(_apiUrl + $"api/Revision/AddRevisionLine"), req);

            try
            {
                if (whr.Code < 0)
                {
                    throw new ArgumentException(whr.Message);
                }

                result = JsonConvert.DeserializeObject<BaseResultModel>(whr.Message);
            }
            catch (Exception exp)
            {
                result.Code = -1;
                result.Message = exp.Message;
                if (exp.InnerException != null && !string.IsNullOrWhiteSpace(exp.InnerException.Message))
                {
                    result.Message += " " + exp.InnerException.Message;
                }
            }

            return result;
        }

        /// <summary>
        /// Same shape as AddRevisionLine, posting to the endpoint that closes a revision check.
        /// </summary>
        public async Task<BaseResultModel> CloseRevisionCheck(CloseRevisionCheckRequestModel req)
        {
            BaseResultModel result = new BaseResultModel();

            var whr = await WebRequestHelper.HttpPost(string.Format(_apiUrl + $"api/Revision/CloseRevisionCheck"), req);

            try
            {
                if (whr.Code < 0)
                {
                    throw new ArgumentException(whr.Message);
                }

                result = JsonConvert.DeserializeObject<BaseResultModel>(whr.Message);
            }
            catch (Exception exp)
            {
                result.Code = -1;
                result.Message = exp.Message;
                if (exp.InnerException != null && !string.IsNullOrWhiteSpace(exp.InnerException.Message))
                {
                    result.Message += " " + exp.InnerException.Message;
                }
            }

            return result;
        }

        /// <summary>
        /// Same flow, reading a GetRevisionStatisticResultModel from the statistics endpoint.
        /// </summary>
        public async Task<GetRevisionStatisticResultModel> GetRevisionStatistic(GetRevisionStatisticRequestModel req)
        {
            GetRevisionStatisticResultModel result = new GetRevisionStatisticResultModel();

            var whr = await WebRequestHelper.HttpPost(string.Format(_apiUrl + $"api/Revision/GetRevisionStatistic"), req);

            try
            {
                if (whr.Code < 0)
                {
                    throw new ArgumentException(whr.Message);
                }

                result = JsonConvert.DeserializeObject<GetRevisionStatisticResultModel>(whr.Message);
            }
            catch (Exception exp)
            {
                result.Code = -1;
                result.Message = exp.Message;
                if (exp.InnerException != null && !string.IsNullOrWhiteSpace(exp.InnerException.Message))
                {
                    result.Message += " " + exp.InnerException.Message;
                }
            }

            return result;
        }

        /// <summary>
        /// Posts the shelf line items in one request and, like AddRevisionLine, gets back only Code
        /// and Message.
        /// </summary>
        public async Task<BaseResultModel> AddShelfRevisionLineItems(AddShelfRevisionLineItemsRequestModel req)
        {
            BaseResultModel result = new BaseResultModel();

            var whr = await WebRequestHelper.HttpPost(string.Format(_apiUrl + $"api/Revision/AddShelfRevisionLineItems"), req);

            try
            {
                if (whr.Code < 0)
                {
                    throw new ArgumentException(whr.Message);
                }

                result = JsonConvert.DeserializeObject<BaseResultModel>(whr.Message);
            }
            catch (Exception exp)
            {
                result.Code = -1;
                result.Message = exp.Message;
                if (exp.InnerException != null && !string.IsNullOrWhiteSpace(exp.InnerException.Message))
                {
                    result.Message += " " + exp.InnerException.Message;
                }
            }

            return result;
        }

        /// <summary>
        /// Posts to the Location controller path rather than Revision, with fully qualified
        /// Locations models since that namespace is not imported here; it reaches the same endpoint
        /// as LoctionService.CheckIfShelfExists but builds the URL from _apiUrl.
        /// </summary>
        public async Task<Models.Locations.ResultModels.GetShelfIdResultModel> CheckIfShelfExists(Models.Locations.RequestModels.CheckIfShelfExistsRequestModel req)
        {
            Models.Locations.ResultModels.GetShelfIdResultModel result = new Models.Locations.ResultModels.GetShelfIdResultModel();

            var whr = await WebRequestHelper.HttpPost(string.Format(_apiUrl + $"api/Location/CheckIfShelfExists"), req);

            try
            {
                if (whr.Code < 0)
                {
                    throw new ArgumentException(whr.Message);
                }

                result = JsonConvert.DeserializeObject<Models.Locations.ResultModels.GetShelfIdResultModel>(whr.Message);
            }
            catch (Exception exp)
            {
                result.Code = -1;
                result.Message = exp.Message;
                if (exp.InnerException != null && !string.IsNullOrWhiteSpace(exp.InnerException.Message))
                {
                    result.Message += " " + exp.InnerException.Message;
                }
            }

            return result;
        }

        /// <summary>
        /// Takes two raw strings instead of a request model and assembles the
        /// CheckIfShelfInRevisionRequestModel itself.
        /// </summary>
        public async Task<CheckIfShelfInRevisionResultModel> CheckIfShelfInRevision(string shelfId, string bg_id)
        {
            CheckIfShelfInRevisionResultModel result = new CheckIfShelfInRevisionResultModel();

            // The two strings are copied into the request as given, with bg_id going to
            // BusinessGroup_Id; no check is made on them.
            var req = new CheckIfShelfInRevisionRequestModel();
            req.ShelfId = shelfId;
            req.BusinessGroup_Id = bg_id;

            var whr = await WebRequestHelper.HttpPost(string.Format(_apiUrl + $"api/Revision/CheckIfShelfInRevision"), req);

            try
            {
                if (whr.Code < 0)
                {
                    throw new ArgumentException(whr.Message);
                }

                result = JsonConvert.DeserializeObject<CheckIfShelfInRevisionResultModel>(whr.Message);
            }
            catch (Exception exp)
            {
                result.Code = -1;
                result.Message = exp.Message;
                if (exp.InnerException != null && !string.IsNullOrWhiteSpace(exp.InnerException.Message))
                {
                    result.Message += " " + exp.InnerException.Message;
                }
            }

            return result;
        }
    }
}
