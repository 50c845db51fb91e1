/*
 * Exposes remote document, shelf, box and package operations as async methods that each return a
 * typed result model. Every method builds its address by passing a relative endpoint to
 * GetApiRequestUrl from BaseService and then calls WebRequestHelper. A negative Code in the
 * helper's reply counts as failure; otherwise the reply's Message is deserialized as JSON with
 * Newtonsoft.Json. All but one method post the request model, while GetDocumentsForCheckCount
 * builds a GET query from its fields. The class declares no fields, so no method reads state left
 * behind by another.
 */
using SelveVik.Services.Models;
using SelveVik.Services.Helpers;
using System;
using System.Threading.Tasks;
using SelveVik.Services.Models.Documents.ResultModels;
using Newtonsoft.Json;
using SelveVik.Services.Models.Documents.RequestModels;

namespace SelveVik.Services.Services
{
    /// <summary>
    /// Each call posts or gets through WebRequestHelper and returns a result model instead of
    /// throwing, with Code set to -1 and the exception text in Message on any failure.
    /// </summary>
    public class DocumentService : BaseService
    {
        /// <summary>
        /// The address given here is kept by BaseService. Each method below reaches the server only
        /// through GetApiRequestUrl with a fixed relative endpoint.
        /// </summary>
        public DocumentService(string apiUrl) : base(apiUrl) { }
        public async Task<GetDocumentsByTypeResultModel> GetDocumentsByType(Models.Documents.RequestModels.GetDocumentsByTypeRequestModel req)
        {
            // Created before the call so the catch has an object to mark with Code -1 when the
            // parse throws before the assignment completes. On a successful parse this instance is
            // discarded in favor of the deserialized one.
            var result = new GetDocumentsByTypeResultModel();
            // This await sits outside the try, so an exception thrown by HttpPost reaches the
            // caller instead of becoming a Code of -1 result.
            var serviceResult = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("Documents/GetDocumentsByType"), req);

            // One catch covers both the Code check and the parse. If HttpPost returned null
            // instead of a reply, reading serviceResult.Code would throw NullReferenceException
            // inside this try, and that would also come back as Code -1.
            try
            {
                // A negative transport code means Message holds error text, not JSON. Throwing
                // here routes it into the same catch as a deserialization failure.
                if (serviceResult.Code < 0)
                {
                    // An ArgumentException made from one string has no inner exception, so on a
                    // transport failure the returned Message equals the helper's text exactly. For
                    // example, a helper Message of "Connection refused" comes back unchanged with
                    // Code -1.
                    throw new ArgumentException(serviceResult.Message);
                }
                // On success Message carries the JSON body. If the body is the literal "null", the
                // result becomes null and is returned as is.
                result = JsonConvert.DeserializeObject<GetDocumentsByTypeResultModel>(serviceResult.Message);
            }
            catch (Exception exp)
            {
                // Code and Message are set on the model created before the call, because the
                // assignment above never completed.
                result.Code = -1;
                result.Message = exp.Message;
                // Only one level of inner exception is added, separated by a space, e.g. "Error
                // converting value" plus " Input string was not in a correct format.".
                if (exp.InnerException != null
                    && !string.IsNullOrWhiteSpace(exp.InnerException.Message))
                {
                    result.Message += " " + exp.InnerException.Message;
                }
            }
            // A server body that itself contains Code -1 reaches the caller looking the same as a
            // local failure, since both paths return a model with Code -1 and some Message.
            return result;
        }
        public async Task<GetDocumentLinesResultModel> GetDocumentLines(GetDocumentLinesRequestModel req)
        {
            // Here the URL build, the post and the parse all sit inside the try. Exceptions from
            // any of them come back as this model marked -1 rather than as a faulted task.
            var result = new GetDocumentLinesResultModel();
            // Unlike the other calls, the request is inside the try, so a thrown transport
            // exception is also turned into Code -1.
            try
            {
                var serviceResult = await WebRequestHelper.HttpPost(
                    GetApiRequestUrl("Documents/GetDocumentLines"), req);
                if (serviceResult.Code < 0)
                {
                    throw new ArgumentException(serviceResult.Message);
                }
                // With Newtonsoft's default settings, properties missing from the JSON keep their
                // default values and JSON properties the model lacks are ignored. A mismatch
                // between server and model shapes therefore yields empty fields rather than an
                // error.
                result = JsonConvert.DeserializeObject<GetDocumentLinesResultModel>(serviceResult.Message);

            }
            catch (Exception exp)
            {
                // When the failure came from HttpPost or the Code check, result is still the blank
                // model created above, so every member except Code and Message holds its default.
                result.Code = -1;
                result.Message = exp.Message;
                if (exp.InnerException != null
                    && !string.IsNullOrWhiteSpace(exp.InnerException.Message))
                {
                    // The inner message is joined with a single space. A null or whitespace-only
                    // inner message is skipped, and Message then holds only the outer text.
                    result.Message += " " + exp.InnerException.Message;
                }
            }
            return result;
        }

        /// <summary>
        /// The method name differs from the endpoint, which is
        /// Documents/GetAllocateOfReceivedGoods.
        /// </summary>
        public async Task<GetAllocateOfReceivedGoodsResultModel> GetAllocateOfReceivedGoodsToCustomers(GetAllocateOfReceivedGoodsRequestModel req)
        {
            // The route string below, not the method name, decides what is called, so renaming
            // this method leaves the request unchanged.
            var result = new GetAllocateOfReceivedGoodsResultModel();
            var serviceResult = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("Documents/GetAllocateOfReceivedGoods"), req);

            try
            {
                if (serviceResult.Code < 0)
                {
                    throw new ArgumentException(serviceResult.Message);
                }
                // On a good body the returned object's Code and Message are whatever the server
                // put in the JSON. Nothing here checks them, so a server-reported error passes
                // through as a normal result.
                result = JsonConvert.DeserializeObject<GetAllocateOfReceivedGoodsResultModel>(serviceResult.Message);
            }
            catch (Exception exp)
            {
                result.Code = -1;
                result.Message = exp.Message;
                if (exp.InnerException != null
                    && !string.IsNullOrWhiteSpace(exp.InnerException.Message))
                {
                    result.Message += " " + exp.InnerException.Message;
                }
            }
            return result;
        }
        /// <summary>
        /// Unlike the POST methods, only the five req fields written into the query reach the
        /// server, and other properties of req are not sent. A null req throws when its first field
        /// is read, before the try, so the caller sees that exception.
        /// </summary>
        public async Task<GetDocumentsForCheckCountResultModel> GetDocumentsForCheckCount(Models.Documents.RequestModels.GetDocumentsForCheckCountRequestModel req)
        {
            // For BusinessGroup_Id 5, Lang_Id 1 and User_Id 7, the appended text starts
            // &BusinessGroup_Id=5&Lang_Id=1&User_Id=7. The DocumentType and IsPreCollectionChecked
            // pairs follow, each as produced by that value's ToString.
            var result = new GetDocumentsForCheckCountResultModel();

            // The query begins "?&", so the first parameter follows an empty pair. Values are not
            // URL-encoded, so they must not contain '&', '#' or spaces. The 20000 passed here is
            // the only per-call value given to the helper in this file.
            var serviceResult = await WebRequestHelper.HttpGet(
                  GetApiRequestUrl("Documents/GetDocumentsForCheckCount?") +
                  $"&BusinessGroup_Id={req.BusinessGroup_Id}" +
                  $"&Lang_Id={req.Lang_Id}" +
                  $"&User_Id={req.User_Id}" +
                  $"&DocumentType={req.DocumentType.ToString()}" +
                  $"&IsPreCollectionChecked={req.IsPreCollectionChecked.ToString()}"
                  , 20000);
            // From here the GET path uses the same Code check and parse as the POST methods, so
            // its failures reach callers in the same shape.
            try
            {
                if (serviceResult.Code < 0)
                {
                    throw new ArgumentException(serviceResult.Message);
                }
                result = JsonConvert.DeserializeObject<GetDocumentsForCheckCountResultModel>(serviceResult.Message);
            }
            catch (Exception exp)
            {
                result.Code = -1;
                result.Message = exp.Message;
                if (exp.InnerException != null
                    && !string.IsNullOrWhiteSpace(exp.InnerException.Message))
                {
                    result.Message += " " + exp.InnerException.Message;
                }
            }
            return result;
        }
        public async Task<Models.BaseResultModel> EndingWithDifferences(EndingWithDifferencesRequestModel req)
        {
            // This call returns only Code and Message, so a successful run gives the caller no
            // data beyond those two members.
            var result = new Models.BaseResultModel();
            var serviceResult = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("Documents/EndingWithDifferences"), req);

            try
            {
                if (serviceResult.Code < 0)
                {
                    throw new ArgumentException(serviceResult.Message);
                }
                result = JsonConvert.DeserializeObject<Models.BaseResultModel>(serviceResult.Message);
            }
            catch (Exception exp)
            {
                result.Code = -1;
                result.Message = exp.Message;
                if (exp.InnerException != null
                    && !string.IsNullOrWhiteSpace(exp.InnerException.Message))
                {
                    result.Message += " " + exp.InnerException.Message;
                }
            }
            return result;
        }

        public async Task<GetItemShelfLocationResultModel> GetItemShelfLocation(GetItemShelfLocationRequestModel req)
        {
            var result = new GetItemShelfLocationResultModel();
            var serviceResult = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("Documents/GetItemShelfLocation"), req);

            try
            {
                if (serviceResult.Code < 0)
                {
                    throw new ArgumentException(serviceResult.Message);
                }
                // A null Message with a non-negative Code makes DeserializeObject throw
                // ArgumentNullException. The catch turns that into Code -1 with that exception's
                // text.
                result = JsonConvert.DeserializeObject<GetItemShelfLocationResultModel>(serviceResult.Message);
            }
            catch (Exception exp)
            {
                result.Code = -1;
                result.Message = exp.Message;
                if (exp.InnerException != null
                    && !string.IsNullOrWhiteSpace(exp.InnerException.Message))
                {
                    result.Message += " " + exp.InnerException.Message;
                }
            }
            return result;
        }

        public async Task<GetShelfResultModel> GetShelf(GetShelfRequestModel req)
        {
            // This model is only the failure fallback. On success the caller receives the instance
            // produced by the parse instead, so any values set on this one would not survive a
            // good reply.
            var result = new GetShelfResultModel();
            var serviceResult = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("Documents/GetShelf"), req);

            try
            {
                if (serviceResult.Code < 0)
                {
                    throw new ArgumentException(serviceResult.Message);
                }
                result = JsonConvert.DeserializeObject<GetShelfResultModel>(serviceResult.Message);
            }
            catch (Exception exp)
            {
                result.Code = -1;
                result.Message = exp.Message;
                if (exp.InnerException != null
                    && !string.IsNullOrWhiteSpace(exp.InnerException.Message))
                {
                    result.Message += " " + exp.InnerException.Message;
                }
            }
            return result;
        }

        public async Task<Models.BaseResultModel> PublishCheckedQty(PublishCheckedQtyRequestModel req)
        {
            // A Code of -1 from a failed parse does not mean the post was refused. The server has
            // already answered by then, so whatever the call changed there may already be in
            // place.
            var result = new Models.BaseResultModel();
            var serviceResult = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("Documents/PublishCheckedQty"), req);

            try
            {
                if (serviceResult.Code < 0)
                {
                    throw new ArgumentException(serviceResult.Message);
                }
                result = JsonConvert.DeserializeObject<Models.BaseResultModel>(serviceResult.Message);
            }
            catch (Exception exp)
            {
                result.Code = -1;
                result.Message = exp.Message;
                if (exp.InnerException != null
                    && !string.IsNullOrWhiteSpace(exp.InnerException.Message))
                {
                    result.Message += " " + exp.InnerException.Message;
                }
            }
            return result;
        }

        public async Task<Models.BaseResultModel> CheckShelfCode(CheckShelfCodeRequestModel req)
        {
            var result = new Models.BaseResultModel();
            var serviceResult = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("Documents/CheckShelfCode"), req);

            try
            {
                if (serviceResult.Code < 0)
                {
                    throw new ArgumentException(serviceResult.Message);
                }
                result = JsonConvert.DeserializeObject<Models.BaseResultModel>(serviceResult.Message);
            }
            catch (Exception exp)
            {
                result.Code = -1;
                result.Message = exp.Message;
                if (exp.InnerException != null
                    && !string.IsNullOrWhiteSpace(exp.InnerException.Message))
                {
                    result.Message += " " + exp.InnerException.Message;
                }
            }
            return result;
        }

        public async Task<GetSerialNumbersResultModel> GetSerialNumbers(GetSerialNumbersRequestModel req)
        {
            // The data comes back in the members of the parsed model. On failure those members
            // keep the defaults of this freshly constructed instance, which look the same as an
            // empty answer.
            var result = new GetSerialNumbersResultModel();
            var serviceResult = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("Documents/GetSerialNumbers"), req);

            try
            {
                if (serviceResult.Code < 0)
                {
                    throw new ArgumentException(serviceResult.Message);
                }
                result = JsonConvert.DeserializeObject<GetSerialNumbersResultModel>(serviceResult.Message);
            }
            catch (Exception exp)
            {
                result.Code = -1;
                result.Message = exp.Message;
                if (exp.InnerException != null
                    && !string.IsNullOrWhiteSpace(exp.InnerException.Message))
                {
                    result.Message += " " + exp.InnerException.Message;
                }
            }
            return result;
        }

        public async Task<Models.BaseResultModel> AddDocumentForPrint(AddForPrintRequestModel req)
        {
            // After a completed HttpPost, Code -1 means only that the reply carried a negative
            // transport code or could not be read, not that the server did nothing.
            var result = new Models.BaseResultModel();
            var serviceResult = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("Documents/AddDocumentForPrint"), req);

            try
            {
                if (serviceResult.Code < 0)
                {
                    throw new ArgumentException(serviceResult.Message);
                }
                result = JsonConvert.DeserializeObject<Models.BaseResultModel>(serviceResult.Message);
            }
            catch (Exception exp)
            {
                result.Code = -1;
                result.Message = exp.Message;
                if (exp.InnerException != null
                    && !string.IsNullOrWhiteSpace(exp.InnerException.Message))
                {
                    result.Message += " " + exp.InnerException.Message;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the same model as GetDocumentLines, so callers can handle both kinds of line
        /// lists the same way.
        /// </summary>
        public async Task<GetDocumentLinesResultModel> GetItemNotInDocument(GetItemNotInDocumentRequestModel req)
        {
            // Read into the same model type as GetDocumentLines, so the JSON from this endpoint
            // must match that model's members or they stay at their defaults.
            var result = new GetDocumentLinesResultModel();
            var serviceResult = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("Documents/GetItemNotInDocument"), req);

            try
            {
                if (serviceResult.Code < 0)
                {
                    throw new ArgumentException(serviceResult.Message);
                }
                result = JsonConvert.DeserializeObject<GetDocumentLinesResultModel>(serviceResult.Message);
            }
            catch (Exception exp)
            {
                result.Code = -1;
                result.Message = exp.Message;
                if (exp.InnerException != null
                    && !string.IsNullOrWhiteSpace(exp.InnerException.Message))
                {
                    result.Message += " " + exp.InnerException.Message;
                }
            }
            return result;
        }

        /// <summary>
        /// The base request model is sent with no extra fields.
        /// </summary>
        public async Task<Models.Documents.Boxes.ResultModels.GetBoxesResultModel> GetBoxes(Models.BaseRequestModel req)
        {
            var result = new Models.Documents.Boxes.ResultModels.GetBoxesResultModel();
            // GetBoxes accepts any BaseRequestModel, so a caller may pass a derived request
            // object, and HttpPost is handed that object as is.
            var serviceResult = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("Documents/GetBoxes"), req);

            try
            {
                if (serviceResult.Code < 0)
                {
                    throw new ArgumentException(serviceResult.Message);
                }
                result = JsonConvert.DeserializeObject<Models.Documents.Boxes.ResultModels.GetBoxesResultModel>(serviceResult.Message);
            }
            catch (Exception exp)
            {
                result.Code = -1;
                result.Message = exp.Message;
                if (exp.InnerException != null
                    && !string.IsNullOrWhiteSpace(exp.InnerException.Message))
                {
                    result.Message += " " + exp.InnerException.Message;
                }
            }
            return result;
        }

        public async Task<Models.BaseResultModel> SaveBoxesToDocumentForCheck(Models.Documents.Boxes.RequestModels.SaveBoxesToDocumentForCheckRequestModel req)
        {
            // Only Code and Message come back from this post, so the result does not tell the
            // caller what was stored.
            var result = new Models.BaseResultModel();
            var serviceResult = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("Documents/SaveBoxesToDocumentForCheck"), req);

            try
            {
                if (serviceResult.Code < 0)
                {
                    throw new ArgumentException(serviceResult.Message);
                }
                result = JsonConvert.DeserializeObject<Models.BaseResultModel>(serviceResult.Message);
            }
            catch (Exception exp)
            {
                result.Code = -1;
                result.Message = exp.Message;
                if (exp.InnerException != null
                    && !string.IsNullOrWhiteSpace(exp.InnerException.Message))
                {
                    result.Message += " " + exp.InnerException.Message;
                }
            }
            return result;
        }

        public async Task<Models.Documents.Boxes.ResultModels.GetActiveDetailedPackageResultModel> GetActiveDetailedPackage(Models.Documents.Boxes.RequestModels.GetActiveDetailedPackageRequestModel req)
        {
            // On any failure caught below, the caller gets an otherwise empty model. Checking Code
            // before reading its members is the only way to tell an empty answer from a failed
            // call.
            var result = new Models.Documents.Boxes.ResultModels.GetActiveDetailedPackageResultModel();
            var serviceResult = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("Documents/GetActiveDetailedPackage"), req);

            try
            {
                if (serviceResult.Code < 0)
                {
                    throw new ArgumentException(serviceResult.Message);
                }
                result = JsonConvert.DeserializeObject<Models.Documents.Boxes.ResultModels.GetActiveDetailedPackageResultModel>(serviceResult.Message);
            }
            catch (Exception exp)
            {
                result.Code = -1;
                result.Message = exp.Message;
                if (exp.InnerException != null
                    && !string.IsNullOrWhiteSpace(exp.InnerException.Message))
                {
                    result.Message += " " + exp.InnerException.Message;
                }
            }
            return result;
        }

        public async Task<Models.Documents.Boxes.ResultModels.CRUDDetailedPackageResultModel> CRUDDetailedPackage(Models.Documents.Boxes.RequestModels.CRUDDetailedPackageRequestModel req)
        {
            // This method does not inspect req. The outcome depends entirely on the request
            // contents and the single route below.
            var result = new Models.Documents.Boxes.ResultModels.CRUDDetailedPackageResultModel();
            var serviceResult = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("Documents/CRUDDetailedPackage"), req);

            try
            {
                if (serviceResult.Code < 0)
                {
                    throw new ArgumentException(serviceResult.Message);
                }
                result = JsonConvert.DeserializeObject<Models.Documents.Boxes.ResultModels.CRUDDetailedPackageResultModel>(serviceResult.Message);
            }
            catch (Exception exp)
            {
                result.Code = -1;
                result.Message = exp.Message;
                if (exp.InnerException != null
                    && !string.IsNullOrWhiteSpace(exp.InnerException.Message))
                {
                    result.Message += " " + exp.InnerException.Message;
                }
            }
            return result;
        }

        public async Task<GetShelfMovementsResultModel> GetShelfMovements(GetShelfMovementsRequestModel req)
        {
            var result = new GetShelfMovementsResultModel();
            var serviceResult = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("Documents/GetShelfMovements"), req);

            try
            {
                if (serviceResult.Code < 0)
                {
                    throw new ArgumentException(serviceResult.Message);
                }
                result = JsonConvert.DeserializeObject<GetShelfMovementsResultModel>(serviceResult.Message);
            }
            catch (Exception exp)
            {
                result.Code = -1;
                result.Message = exp.Message;
                if (exp.InnerException != null
                    && !string.IsNullOrWhiteSpace(exp.InnerException.Message))
                {
                    result.Message += " " + exp.InnerException.Message;
                }
            }
            return result;
        }

        public async Task<Models.BaseResultModel> RemovePreCollection(RemovePreCollectedRequestModel req)
        {
            // A failure returns this plain BaseResultModel, while a good reply returns a
            // GetShelfMovementsResultModel typed as its base. A runtime type check by a caller
            // therefore gives different answers for the two cases.
            var result = new Models.BaseResultModel();
            var serviceResult = await WebRequestHelper.HttpPost(
                GetApiRequestUrl("Documents/RemovePreCollection"), req);

            try
            {
                if (serviceResult.Code < 0)
                {
                    throw new ArgumentException(serviceResult.Message);
                }
                // The body is read as GetShelfMovementsResultModel and assigned to a
                // BaseResultModel, so only the base members are visible to callers.
                result = JsonConvert.DeserializeObject<GetShelfMovementsResultModel>(serviceResult.Message);
            }
            catch (Exception exp)
            {
                result.Code = -1;
                result.Message = exp.Message;
                if (exp.InnerException != null
                    && !string.IsNullOrWhiteSpace(exp.InnerException.Message))
                {
                    result.Message += " " + exp.InnerException.Message;
                }
            }
            // As in the other methods that await before the try, the task completes with a result
            // for failures inside the try. It faults only for exceptions raised before the try,
            // such as from the HttpPost call above.
            return result;
        }
    }
}
