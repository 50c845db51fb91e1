/*
 * Wraps a set of remote box, packing-list, receiver and document-line routes as typed async calls,
 * one method per route. Each method runs the same three steps: it awaits the POST of its request
 * model, treats a negative helper code as an error, and otherwise parses the reply text as JSON
 * into the method's own result type. The class keeps no fields of its own, so the methods share
 * only the base URL held by BaseService. No method depends on another having run first. Callers
 * read Code on the returned model, where -1 marks a failure caught in this class.
 */
using SelveVik.Services.Helpers;
using SelveVik.Services.Models;
using SelveVik.Services.Models.Custom.VelvaLix.RequestModels;
using SelveVik.Services.Models.Custom.VelvaLix.ResultModels;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace SelveVik.Services.Services.Custom.VelvaLix
{
    /// <summary>
    /// Client for the VelvaLix endpoints. Every method posts its request model to a route under
    /// "VelvaLix/" built by GetApiRequestUrl, then turns the reply into a result model. Failures
    /// are reported through Code and Message instead of being thrown, with one exception: the
    /// HttpPost call sits before the try, so anything it throws reaches the caller unchanged.
    /// </summary>
    public class VelvaLixService : BaseService
    {
        /// <summary>
        /// Nothing is stored here; apiUrl is handed to BaseService, and GetApiRequestUrl, which
        /// every method below calls, builds each full route from it.
        /// </summary>
        public VelvaLixService(string apiUrl)
                   : base(apiUrl)
        { }

        /// <summary>
        /// Sends a GetBoxByCodeRequestModel and returns the reply parsed as
        /// GetBoxByCodeResultModel. Its body is the pattern every later method copies, differing
        /// only in route, request type and result type.
        /// </summary>
        public async Task<GetBoxByCodeResultModel> GetBoxByCode(GetBoxByCodeRequestModel req)
        {
            // Created before the call so the catch block has an object to stamp with -1 and the
            // error text. When parsing succeeds, this instance is discarded and replaced by the
            // parsed one.
            var result = new GetBoxByCodeResultModel();

            // The route string is relative and GetApiRequestUrl joins it to the base URL. req is
            // passed on unchanged; nothing here validates or null-checks it before sending.
            var resultHttp = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("VelvaLix/GetBoxByCode"),
                req);

            try
            {
                // Codes of zero or above count as success, and their Message is parsed as the JSON
                // body. A negative code is rethrown so it lands in the same catch as a parse
                // error. For example, Code -2 with Message "Timeout" yields a result with Code -1
                // and Message "Timeout", because an ArgumentException built from a message alone
                // has no inner exception.
                if (resultHttp.Code < 0)
                    throw new ArgumentException(resultHttp.Message);

                // On success, whatever Code and Message the JSON carries are returned as parsed
                // and nothing here overwrites them. A reply the server itself marks as failed
                // therefore reaches the caller untouched. Malformed JSON throws inside Json.NET
                // and is caught below.
                result = JsonConvert.DeserializeObject<GetBoxByCodeResultModel>(resultHttp.Message);
            }
            catch (Exception exc)
            {
                // -1 is the only failure value set here, whatever went wrong. Callers cannot tell
                // a rejected request from an unparsable reply by Code alone; only the Message text
                // differs.
                result.Code = -1;
                result.Message = exc.Message;
                // Only one level of inner exception is appended, joined by a single space: an
                // outer "Bad JSON" with inner "Unexpected end" gives "Bad JSON Unexpected end".
                // Null, empty or whitespace inner messages are skipped, so no stray trailing space
                // is added.
                if (exc.InnerException != null && !string.IsNullOrWhiteSpace(exc.InnerException.Message))
                    result.Message += " " + exc.InnerException.Message;
            }

            // Anything raised after the HTTP call has already been folded into result by this
            // point, so this return is reached on both paths.
            return result;
        }

        /// <summary>
        /// Takes the same GetBoxByCodeRequestModel type as GetBoxByCode but posts it to the
        /// GetBoxContragent route. One request object can therefore feed both calls. The reply is
        /// parsed into GetBoxContragentResultModel.
        /// </summary>
        public async Task<GetBoxContragentResultModel> GetBoxContragent(GetBoxByCodeRequestModel req)
        {
            var result = new GetBoxContragentResultModel();

            var resultHttp = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("VelvaLix/GetBoxContragent"),
                req);

            try
            {
                if (resultHttp.Code < 0)
                    throw new ArgumentException(resultHttp.Message);

                // JSON properties the result model lacks are ignored under Json.NET's default
                // settings, and model properties absent from the JSON keep their default values.
                result = JsonConvert.DeserializeObject<GetBoxContragentResultModel>(resultHttp.Message);
            }
            catch (Exception exc)
            {
                result.Code = -1;
                result.Message = exc.Message;
                if (exc.InnerException != null && !string.IsNullOrWhiteSpace(exc.InnerException.Message))
                    result.Message += " " + exc.InnerException.Message;
            }

            return result;
        }

        /// <summary>
        /// Posts a CreateBoxRequestModel and parses the reply only into BaseResultModel. Any extra
        /// data the server returns is dropped unless that model declares it, so the caller learns
        /// the outcome from Code and Message.
        /// </summary>
        public async Task<BaseResultModel> CreateBox(CreateBoxRequestModel req)
        {
            var result = new BaseResultModel();

            var resultHttp = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("VelvaLix/CreateBox"),
                req);

            try
            {
                if (resultHttp.Code < 0)
                    throw new ArgumentException(resultHttp.Message);

                result = JsonConvert.DeserializeObject<BaseResultModel>(resultHttp.Message);
            }
            catch (Exception exc)
            {
                result.Code = -1;
                result.Message = exc.Message;
                if (exc.InnerException != null && !string.IsNullOrWhiteSpace(exc.InnerException.Message))
                    result.Message += " " + exc.InnerException.Message;
            }

            return result;
        }

        /// <summary>
        /// Same flow as CreateBox, with EditBoxRequestModel. Nothing here records what was already
        /// sent, so calling it twice posts the edit twice.
        /// </summary>
        public async Task<BaseResultModel> EditBox(EditBoxRequestModel req)
        {
            var result = new BaseResultModel();

            var resultHttp = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("VelvaLix/EditBox"),
                req);

            try
            {
                if (resultHttp.Code < 0)
                    throw new ArgumentException(resultHttp.Message);

                result = JsonConvert.DeserializeObject<BaseResultModel>(resultHttp.Message);
            }
            catch (Exception exc)
            {
                result.Code = -1;
                result.Message = exc.Message;
                if (exc.InnerException != null && !string.IsNullOrWhiteSpace(exc.InnerException.Message))
                    result.Message += " " + exc.InnerException.Message;
            }

            return result;
        }

        /// <summary>
        /// Sends the whole MergeBoxesRequestModel in one POST. The caller learns whether the merge
        /// went through only from the parsed Code, or from the -1 set in the catch.
        /// </summary>
        public async Task<BaseResultModel> MergeBoxes(MergeBoxesRequestModel req)
        {
            var result = new BaseResultModel();

            var resultHttp = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("VelvaLix/MergeBoxes"),
                req);

            try
            {
                if (resultHttp.Code < 0)
                    throw new ArgumentException(resultHttp.Message);

                result = JsonConvert.DeserializeObject<BaseResultModel>(resultHttp.Message);
            }
            catch (Exception exc)
            {
                result.Code = -1;
                result.Message = exc.Message;
                if (exc.InnerException != null && !string.IsNullOrWhiteSpace(exc.InnerException.Message))
                    result.Message += " " + exc.InnerException.Message;
            }

            return result;
        }

        /// <summary>
        /// Returns a GetArticleFromBoxResultModel. On failure the caller still receives a non-null
        /// model, but only Code and Message are set; every other property keeps its default value.
        /// </summary>
        public async Task<GetArticleFromBoxResultModel> GetArticleFromBox(GetArticleFromBoxRequestModel req)
        {
            var result = new GetArticleFromBoxResultModel();

            var resultHttp = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("VelvaLix/GetArticleFromBox"),
                req);

            try
            {
                if (resultHttp.Code < 0)
                    throw new ArgumentException(resultHttp.Message);

                result = JsonConvert.DeserializeObject<GetArticleFromBoxResultModel>(resultHttp.Message);
            }
            catch (Exception exc)
            {
                result.Code = -1;
                result.Message = exc.Message;
                if (exc.InnerException != null && !string.IsNullOrWhiteSpace(exc.InnerException.Message))
                    result.Message += " " + exc.InnerException.Message;
            }

            return result;
        }

        /// <summary>
        /// A single POST carries the whole transfer request and no second call is made. Any partial
        /// outcome can therefore only reach the caller through the Code and Message the server puts
        /// in its reply.
        /// </summary>
        public async Task<BaseResultModel> TransferArticleBetweenBoxes(TransferArticleBetweenBoxesRequestModel req)
        {
            var result = new BaseResultModel();

            var resultHttp = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("VelvaLix/TransferArticleBetweenBoxes"),
                req);

            try
            {
                if (resultHttp.Code < 0)
                    throw new ArgumentException(resultHttp.Message);

                result = JsonConvert.DeserializeObject<BaseResultModel>(resultHttp.Message);
            }
            catch (Exception exc)
            {
                result.Code = -1;
                result.Message = exc.Message;
                if (exc.InnerException != null && !string.IsNullOrWhiteSpace(exc.InnerException.Message))
                    result.Message += " " + exc.InnerException.Message;
            }

            return result;
        }

        /// <summary>
        /// Parses into GetAvailItemsInBoxesResultModel. As with the other query methods, a
        /// transport error and an empty answer look different: the first gives Code -1, the second
        /// gives whatever the server's JSON says.
        /// </summary>
        public async Task<GetAvailItemsInBoxesResultModel> GetAvailItemsInBoxes(GetAvailItemsInBoxesRequestModel req)
        {
            var result = new GetAvailItemsInBoxesResultModel();

            var resultHttp = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("VelvaLix/GetAvailItemsInBoxes"),
                req);

            try
            {
                if (resultHttp.Code < 0)
                    throw new ArgumentException(resultHttp.Message);

                result = JsonConvert.DeserializeObject<GetAvailItemsInBoxesResultModel>(resultHttp.Message);
            }
            catch (Exception exc)
            {
                result.Code = -1;
                result.Message = exc.Message;
                if (exc.InnerException != null && !string.IsNullOrWhiteSpace(exc.InnerException.Message))
                    result.Message += " " + exc.InnerException.Message;
            }

            return result;
        }

        /// <summary>
        /// Posts a GetItemsInBoxRequestModel and parses into GetItemsInBoxResultModel. It differs
        /// from GetAvailItemsInBoxes only by route and model types; the client applies no filtering
        /// of its own.
        /// </summary>
        public async Task<GetItemsInBoxResultModel> GetItemsInBox(GetItemsInBoxRequestModel req)
        {
            var result = new GetItemsInBoxResultModel();

            var resultHttp = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("VelvaLix/GetItemsInBox"),
                req);

            try
            {
                if (resultHttp.Code < 0)
                    throw new ArgumentException(resultHttp.Message);

                // The parsed object replaces the pre-built result entirely, so no default set on
                // the earlier instance survives a successful call.
                result = JsonConvert.DeserializeObject<GetItemsInBoxResultModel>(resultHttp.Message);
            }
            catch (Exception exc)
            {
                result.Code = -1;
                result.Message = exc.Message;
                if (exc.InnerException != null && !string.IsNullOrWhiteSpace(exc.InnerException.Message))
                    result.Message += " " + exc.InnerException.Message;
            }

            return result;
        }

        /// <summary>
        /// Posts an EndRevisionPackageRequestModel and returns only BaseResultModel; the outcome is
        /// carried solely in Code and Message.
        /// </summary>
        public async Task<BaseResultModel> EndRevisionPackage(EndRevisionPackageRequestModel req)
        {
            var result = new BaseResultModel();

            var resultHttp = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("VelvaLix/EndRevisionPackage"),
                req);

            try
            {
                if (resultHttp.Code < 0)
                    throw new ArgumentException(resultHttp.Message);

                result = JsonConvert.DeserializeObject<BaseResultModel>(resultHttp.Message);
            }
            catch (Exception exc)
            {
                result.Code = -1;
                result.Message = exc.Message;
                if (exc.InnerException != null && !string.IsNullOrWhiteSpace(exc.InnerException.Message))
                    result.Message += " " + exc.InnerException.Message;
            }

            return result;
        }

        /// <summary>
        /// Returns GetPackageListForLoadingResultModel parsed straight from the reply text; the
        /// client does no sorting, paging or caching.
        /// </summary>
        public async Task<GetPackageListForLoadingResultModel> GetPackageListForLoading(GetPackageListForLoadingRequestModel req)
        {
            var result = new GetPackageListForLoadingResultModel();

            var resultHttp = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("VelvaLix/GetPackageListForLoading"),
                req);

            try
            {
                if (resultHttp.Code < 0)
                    throw new ArgumentException(resultHttp.Message);

                result = JsonConvert.DeserializeObject<GetPackageListForLoadingResultModel>(resultHttp.Message);
            }
            catch (Exception exc)
            {
                result.Code = -1;
                result.Message = exc.Message;
                if (exc.InnerException != null && !string.IsNullOrWhiteSpace(exc.InnerException.Message))
                    result.Message += " " + exc.InnerException.Message;
            }

            return result;
        }

        /// <summary>
        /// One generic route for package-list operations. Which operation runs is decided entirely
        /// by the fields of PackageListOperationRequestModel, not by anything in this method.
        /// </summary>
        public async Task<BaseResultModel> PackageListOperation(PackageListOperationRequestModel req)
        {
            var result = new BaseResultModel();

            var resultHttp = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("VelvaLix/PackageListOperation"),
                req);

            try
            {
                if (resultHttp.Code < 0)
                    throw new ArgumentException(resultHttp.Message);

                result = JsonConvert.DeserializeObject<BaseResultModel>(resultHttp.Message);
            }
            catch (Exception exc)
            {
                result.Code = -1;
                result.Message = exc.Message;
                if (exc.InnerException != null && !string.IsNullOrWhiteSpace(exc.InnerException.Message))
                    result.Message += " " + exc.InnerException.Message;
            }

            return result;
        }

        /// <summary>
        /// Fetches receivers into GetReceiversResultModel, with error handling identical to
        /// GetBoxByCode.
        /// </summary>
        public async Task<GetReceiversResultModel> GetReceivers(GetReceiversRequestModel req)
        {
            var result = new GetReceiversResultModel();

            var resultHttp = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("VelvaLix/GetReceivers"),
                req);

            try
            {
                if (resultHttp.Code < 0)
                    throw new ArgumentException(resultHttp.Message);

                result = JsonConvert.DeserializeObject<GetReceiversResultModel>(resultHttp.Message);
            }
            catch (Exception exc)
            {
                result.Code = -1;
                result.Message = exc.Message;
                if (exc.InnerException != null && !string.IsNullOrWhiteSpace(exc.InnerException.Message))
                    result.Message += " " + exc.InnerException.Message;
            }

            return result;
        }

        /// <summary>
        /// Like GetReceivers, but with its own request and result types and the
        /// GetReceiversForPackage route.
        /// </summary>
        public async Task<GetReceiversForPackageResultModel> GetReceiversForPackage(GetReceiversForPackageRequestModel req)
        {
            var result = new GetReceiversForPackageResultModel();

            var resultHttp = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("VelvaLix/GetReceiversForPackage"),
                req);

            try
            {
                if (resultHttp.Code < 0)
                    throw new ArgumentException(resultHttp.Message);

                result = JsonConvert.DeserializeObject<GetReceiversForPackageResultModel>(resultHttp.Message);
            }
            catch (Exception exc)
            {
                result.Code = -1;
                result.Message = exc.Message;
                if (exc.InnerException != null && !string.IsNullOrWhiteSpace(exc.InnerException.Message))
                    result.Message += " " + exc.InnerException.Message;
            }

            return result;
        }

        /// <summary>
        /// Returns GetDocumentPackageStatResultModel; every value in it comes from the server's
        /// JSON, and nothing is computed on the client.
        /// </summary>
        public async Task<GetDocumentPackageStatResultModel> GetDocumentPackageStat(GetDocumentPackageStatRequestModel req)
        {
            var result = new GetDocumentPackageStatResultModel();

            var resultHttp = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("VelvaLix/GetDocumentPackageStat"),
                req);

            try
            {
                if (resultHttp.Code < 0)
                    throw new ArgumentException(resultHttp.Message);

                result = JsonConvert.DeserializeObject<GetDocumentPackageStatResultModel>(resultHttp.Message);
            }
            catch (Exception exc)
            {
                result.Code = -1;
                result.Message = exc.Message;
                if (exc.InnerException != null && !string.IsNullOrWhiteSpace(exc.InnerException.Message))
                    result.Message += " " + exc.InnerException.Message;
            }

            return result;
        }

        /// <summary>
        /// Posts an AddReceiverRequestModel and returns BaseResultModel. A failed call leaves the
        /// caller's request object untouched, so it can be sent again.
        /// </summary>
        public async Task<BaseResultModel> AddReceiver(AddReceiverRequestModel req)
        {
            var result = new BaseResultModel();

            var resultHttp = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("VelvaLix/AddReceiver"),
                req);

            try
            {
                if (resultHttp.Code < 0)
                    throw new ArgumentException(resultHttp.Message);

                result = JsonConvert.DeserializeObject<BaseResultModel>(resultHttp.Message);
            }
            catch (Exception exc)
            {
                result.Code = -1;
                result.Message = exc.Message;
                if (exc.InnerException != null && !string.IsNullOrWhiteSpace(exc.InnerException.Message))
                    result.Message += " " + exc.InnerException.Message;
            }

            return result;
        }

        /// <summary>
        /// Counterpart of AddReceiver, taking DeleteReceiverRequestModel. It is independent of it
        /// and needs no prior call from this class.
        /// </summary>
        public async Task<BaseResultModel> DeleteReceiver(DeleteReceiverRequestModel req)
        {
            var result = new BaseResultModel();

            var resultHttp = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("VelvaLix/DeleteReceiver"),
                req);

            try
            {
                if (resultHttp.Code < 0)
                    throw new ArgumentException(resultHttp.Message);

                result = JsonConvert.DeserializeObject<BaseResultModel>(resultHttp.Message);
            }
            catch (Exception exc)
            {
                result.Code = -1;
                result.Message = exc.Message;
                if (exc.InnerException != null && !string.IsNullOrWhiteSpace(exc.InnerException.Message))
                    result.Message += " " + exc.InnerException.Message;
            }

            return result;
        }

        /// <summary>
        /// Sends a ValidateBoxRequestModel. The verdict is read from Code and Message, and a -1
        /// here may mean the request failed rather than that the box was judged invalid.
        /// </summary>
        public async Task<BaseResultModel> ValidateBox(ValidateBoxRequestModel req)
        {
            var result = new BaseResultModel();

            var resultHttp = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("VelvaLix/ValidateBox"),
                req);

            try
            {
                if (resultHttp.Code < 0)
                    throw new ArgumentException(resultHttp.Message);

                result = JsonConvert.DeserializeObject<BaseResultModel>(resultHttp.Message);
            }
            catch (Exception exc)
            {
                result.Code = -1;
                result.Message = exc.Message;
                if (exc.InnerException != null && !string.IsNullOrWhiteSpace(exc.InnerException.Message))
                    result.Message += " " + exc.InnerException.Message;
            }

            return result;
        }

        /// <summary>
        /// Posts an AddBoxToPackingListRequestModel to the AddBoxToPackingList route and returns
        /// BaseResultModel.
        /// </summary>
        public async Task<BaseResultModel> AddBoxToPackingList(AddBoxToPackingListRequestModel req)
        {
            var result = new BaseResultModel();

            var resultHttp = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("VelvaLix/AddBoxToPackingList"),
                req);

            try
            {
                if (resultHttp.Code < 0)
                    throw new ArgumentException(resultHttp.Message);

                result = JsonConvert.DeserializeObject<BaseResultModel>(resultHttp.Message);
            }
            catch (Exception exc)
            {
                result.Code = -1;
                result.Message = exc.Message;
                if (exc.InnerException != null && !string.IsNullOrWhiteSpace(exc.InnerException.Message))
                    result.Message += " " + exc.InnerException.Message;
            }

            return result;
        }

        /// <summary>
        /// Returns GetPackingBoxesResultModel parsed from the reply. Failures give a non-null model
        /// with Code -1.
        /// </summary>
        public async Task<GetPackingBoxesResultModel> GetPackingBoxes(GetPackingBoxesRequestModel req)
        {
            var result = new GetPackingBoxesResultModel();

            var resultHttp = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("VelvaLix/GetPackingBoxes"),
                req);

            try
            {
                if (resultHttp.Code < 0)
                    throw new ArgumentException(resultHttp.Message);

                result = JsonConvert.DeserializeObject<GetPackingBoxesResultModel>(resultHttp.Message);
            }
            catch (Exception exc)
            {
                result.Code = -1;
                result.Message = exc.Message;
                if (exc.InnerException != null && !string.IsNullOrWhiteSpace(exc.InnerException.Message))
                    result.Message += " " + exc.InnerException.Message;
            }

            return result;
        }

        /// <summary>
        /// Posts a DeletePackingBoxRequestModel; same single-call, no-retry behaviour as the other
        /// write methods.
        /// </summary>
        public async Task<BaseResultModel> DeletePackingBox(DeletePackingBoxRequestModel req)
        {
            var result = new BaseResultModel();

            var resultHttp = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("VelvaLix/DeletePackingBox"),
                req);

            try
            {
                if (resultHttp.Code < 0)
                    throw new ArgumentException(resultHttp.Message);

                result = JsonConvert.DeserializeObject<BaseResultModel>(resultHttp.Message);
            }
            catch (Exception exc)
            {
                result.Code = -1;
                result.Message = exc.Message;
                if (exc.InnerException != null && !string.IsNullOrWhiteSpace(exc.InnerException.Message))
                    result.Message += " " + exc.InnerException.Message;
            }

            return result;
        }

        /// <summary>
        /// Uses the route "VelvaLix/FinishPackagingList" exactly as written, which must match the
        /// server's route name, and returns BaseResultModel.
        /// </summary>
        public async Task<BaseResultModel> FinishPackagingList(FinishPackagingListRequestModel req)
        {
            var result = new BaseResultModel();

            var resultHttp = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("VelvaLix/FinishPackagingList"),
                req);

            try
            {
                if (resultHttp.Code < 0)
                    throw new ArgumentException(resultHttp.Message);

                result = JsonConvert.DeserializeObject<BaseResultModel>(resultHttp.Message);
            }
            catch (Exception exc)
            {
                result.Code = -1;
                result.Message = exc.Message;
                if (exc.InnerException != null && !string.IsNullOrWhiteSpace(exc.InnerException.Message))
                    result.Message += " " + exc.InnerException.Message;
            }

            return result;
        }

        /// <summary>
        /// Returns GetItemDistributionResultModel parsed straight from the JSON reply.
        /// </summary>
        public async Task<GetItemDistributionResultModel> GetItemDistribution(GetItemDistributionRequestModel req)
        {
            var result = new GetItemDistributionResultModel();

            var resultHttp = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("VelvaLix/GetItemDistribution"),
                req);

            try
            {
                if (resultHttp.Code < 0)
                    throw new ArgumentException(resultHttp.Message);

                result = JsonConvert.DeserializeObject<GetItemDistributionResultModel>(resultHttp.Message);
            }
            catch (Exception exc)
            {
                result.Code = -1;
                result.Message = exc.Message;
                if (exc.InnerException != null && !string.IsNullOrWhiteSpace(exc.InnerException.Message))
                    result.Message += " " + exc.InnerException.Message;
            }

            return result;
        }

        /// <summary>
        /// Takes UntrackableInsertVelvaLixRequest, whose name does not follow the RequestModel
        /// suffix used elsewhere, and posts it to InsertUntrackableDocumentLine.
        /// </summary>
        public async Task<BaseResultModel> InsertUntrackableDocumentLine(UntrackableInsertVelvaLixRequest req)
        {
            var result = new BaseResultModel();

            var resultHttp = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("VelvaLix/InsertUntrackableDocumentLine"),
                req);

            try
            {
                if (resultHttp.Code < 0)
                    throw new ArgumentException(resultHttp.Message);

                result = JsonConvert.DeserializeObject<BaseResultModel>(resultHttp.Message);
            }
            catch (Exception exc)
            {
                result.Code = -1;
                result.Message = exc.Message;
                if (exc.InnerException != null && !string.IsNullOrWhiteSpace(exc.InnerException.Message))
                    result.Message += " " + exc.InnerException.Message;
            }

            return result;
        }

        /// <summary>
        /// Parses the reply only into BaseResultModel, so the answer must be carried in that
        /// model's own fields, such as Code and Message. No separate flag is read here.
        /// </summary>
        public async Task<BaseResultModel> IsContragentForeign(IsContragentForeignRequestModel req)
        {
            var result = new BaseResultModel();

            var resultHttp = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("VelvaLix/IsContragentForeign"),
                req);

            try
            {
                if (resultHttp.Code < 0)
                    throw new ArgumentException(resultHttp.Message);

                // Any yes-or-no field the JSON might include is discarded unless BaseResultModel
                // declares it.
                result = JsonConvert.DeserializeObject<BaseResultModel>(resultHttp.Message);
            }
            catch (Exception exc)
            {
                result.Code = -1;
                result.Message = exc.Message;
                if (exc.InnerException != null && !string.IsNullOrWhiteSpace(exc.InnerException.Message))
                    result.Message += " " + exc.InnerException.Message;
            }

            return result;
        }

        /// <summary>
        /// Returns GetPendingLinesForStatisticResultModel; on failure its list-like properties keep
        /// whatever defaults the model's constructor gives them.
        /// </summary>
        public async Task<GetPendingLinesForStatisticResultModel> GetPendingLinesForStatistic(GetPendingLinesForStatisticRequestModel req)
        {
            var result = new GetPendingLinesForStatisticResultModel();

            var resultHttp = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("VelvaLix/GetPendingLinesForStatistic"),
                req);

            try
            {
                if (resultHttp.Code < 0)
                    throw new ArgumentException(resultHttp.Message);

                result = JsonConvert.DeserializeObject<GetPendingLinesForStatisticResultModel>(resultHttp.Message);
            }
            catch (Exception exc)
            {
                result.Code = -1;
                result.Message = exc.Message;
                if (exc.InnerException != null && !string.IsNullOrWhiteSpace(exc.InnerException.Message))
                    result.Message += " " + exc.InnerException.Message;
            }

            return result;
        }

        /// <summary>
        /// Posts an InsertMissingItemsRequestModel and returns BaseResultModel, with error text
        /// built exactly as in GetBoxByCode.
        /// </summary>
        public async Task<BaseResultModel> InsertMissingItems(InsertMissingItemsRequestModel req)
        {
            var result = new BaseResultModel();

            var resultHttp = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("VelvaLix/InsertMissingItems"),
                req);

            try
            {
                if (resultHttp.Code < 0)
                    throw new ArgumentException(resultHttp.Message);

                result = JsonConvert.DeserializeObject<BaseResultModel>(resultHttp.Message);
            }
            catch (Exception exc)
            {
                result.Code = -1;
                result.Message = exc.Message;
                if (exc.InnerException != null && !string.IsNullOrWhiteSpace(exc.InnerException.Message))
                    result.Message += " " + exc.InnerException.Message;
            }

            return result;
        }

        /// <summary>
        /// Posts an InsertChosenOptionRequestModel; the outcome is carried only in the parsed Code
        /// and Message.
        /// </summary>
        public async Task<BaseResultModel> InsertChosenOption(InsertChosenOptionRequestModel req)
        {
            var result = new BaseResultModel();

            var resultHttp = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("VelvaLix/InsertChosenOption"),
                req);
            
            try
            {
                if (resultHttp.Code < 0)
                    throw new ArgumentException(resultHttp.Message);
                
                result = JsonConvert.DeserializeObject<BaseResultModel>(resultHttp.Message);
            }
            catch (Exception exc)
            {
                result.Code = -1;
                result.Message = exc.Message;
                if (exc.InnerException != null && !string.IsNullOrWhiteSpace(exc.InnerException.Message))
                    result.Message += " " + exc.InnerException.Message;
            }

            return result;
        }

        /// <summary>
        /// Returns LoadCountryOfOriginResultModel parsed from the reply, using the same
        /// negative-code check and -1 failure stamping as every other method.
        /// </summary>
        public async Task<LoadCountryOfOriginResultModel> LoadCountryOfOrigin(LoadCountryOfOriginRequestModel req)
        {
            var result = new LoadCountryOfOriginResultModel();

            var resultHttp = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("VelvaLix/LoadCountryOfOrigin"),
                req);

            try
            {
                if (resultHttp.Code < 0)
                    throw new ArgumentException(resultHttp.Message);

                result = JsonConvert.DeserializeObject<LoadCountryOfOriginResultModel>(resultHttp.Message);
            }
            catch (Exception exc)
            {
                result.Code = -1;
                result.Message = exc.Message;
                if (exc.InnerException != null && !string.IsNullOrWhiteSpace(exc.InnerException.Message))
                    result.Message += " " + exc.InnerException.Message;
            }

            // As in every method, the caller always gets a model back unless HttpPost itself
            // threw.
            return result;
        }
    }
}
