/*
 * Calls the server's Location endpoints for item locations, shelf existence, item relocation,
 * relocation serial numbers per shelf and shelf availability, each as an awaited POST of the
 * caller's request model. Every method follows the same path. It builds a fresh result model and
 * posts through WebRequestHelper to a URL made by the inherited GetApiRequestUrl. It then either
 * deserializes the reply body as JSON into the result type or turns the failure into Code -1 with
 * the error text. The class declares no fields of its own; the API address goes straight to the
 * base constructor.
 */
using SelveVik.Services.Helpers;
using SelveVik.Services.Models;
using SelveVik.Services.Models.Locations.RequestModels;
using SelveVik.Services.Models.Locations.ResultModels;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace SelveVik.Services.Services
{
    public class LoctionService : BaseService
    {
        /// <summary>
        /// The address is handed to BaseService, whose GetApiRequestUrl is later given each
        /// relative endpoint path used below.
        /// </summary>
        public LoctionService(string apiUrl) : base(apiUrl)
        {
        }

        public async Task<GetItemLocationsResultModel> GetItemLocations(GetItemLocationsRequestModel req)
        {
            // The default instance is created before the call so the catch block has an object to
            // write Code and Message into when deserialization never assigns one.
            GetItemLocationsResultModel result = new GetItemLocationsResultModel();

            // The request sits outside the try, so if HttpPost itself throws, the exception
            // reaches the caller instead of becoming a Code -1 result.
            var whr = await WebRequestHelper.HttpPost(GetApiRequestUrl("Location/GetItemLocations"), req);

            try
            {
                // A negative helper Code marks a failed request; throwing here routes it into the
                // same catch as JSON errors, so Code -2 with Message "timeout" ends as result Code
                // -1, Message "timeout".
                if (whr.Code < 0)
                {
                    throw new ArgumentException(whr.Message);
                }

                // On success whr.Message holds the raw response body, which replaces the default
                // result entirely; a body of JSON null makes the method return null.
                result = JsonConvert.DeserializeObject<GetItemLocationsResultModel>(whr.Message);
            }
            catch (Exception exp)
            {
                // Code -1 is the failure marker callers see, whatever negative code the helper
                // produced.
                result.Code = -1;
                result.Message = exp.Message;
                // Inner exception text is appended after one space only when it has visible
                // characters, so outer text "Error reading" with inner "bad token" gives "Error
                // reading bad token".
                if (exp.InnerException != null && !string.IsNullOrWhiteSpace(exp.InnerException.Message))
                {
                    result.Message += " " + exp.InnerException.Message;
                }
            }

            // Errors in handling the response come back as data in the model rather than as
            // exceptions.
            return result;
        }

        /// <summary>
        /// Same flow as GetItemLocations, reading a GetShelfIdResultModel from the shelf existence
        /// endpoint.
        /// </summary>
        public async Task<GetShelfIdResultModel> CheckIfShelfExists(CheckIfShelfExistsRequestModel req)
        {
            GetShelfIdResultModel result = new GetShelfIdResultModel();

            var whr = await WebRequestHelper.HttpPost(GetApiRequestUrl("Location/CheckIfShelfExists"), req);

            try
            {
                if (whr.Code < 0)
                {
                    throw new ArgumentException(whr.Message);
                }

                result = JsonConvert.DeserializeObject<GetShelfIdResultModel>(whr.Message);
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
        /// Only the base Code and Message come back, so a relocation reply carries nothing beyond
        /// success or error text.
        /// </summary>
        public async Task<BaseResultModel> ItemRelocation(RelocationRequestModel req)
        {
            BaseResultModel result = new BaseResultModel();

            var whr = await WebRequestHelper.HttpPost(GetApiRequestUrl("Location/ItemRelocation"), req);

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
        /// The method, request type and endpoint use the plural "Shelfs" while the result type is
        /// the singular GetRelocationItemSerialNoForShelfResultModel.
        /// </summary>
        public async Task<GetRelocationItemSerialNoForShelfResultModel> GetRelocationItemSerialNoForShelfs(GetRelocationItemSerialNoForShelfsRequestModel req)
        {
            GetRelocationItemSerialNoForShelfResultModel result = new GetRelocationItemSerialNoForShelfResultModel();

            var whr = await WebRequestHelper.HttpPost(GetApiRequestUrl("Location/GetRelocationItemSerialNoForShelfs"), req);

            try
            {
                if (whr.Code < 0)
                {
                    throw new ArgumentException(whr.Message);
                }

                result = JsonConvert.DeserializeObject<GetRelocationItemSerialNoForShelfResultModel>(whr.Message);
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
        /// Same post, check, deserialize and error handling, reading a
        /// GetShelfAvailabilityResultModel.
        /// </summary>
        public async Task<GetShelfAvailabilityResultModel> GetShelfAvailability(GetShelfAvailabilityRequestModel req)
        {
            GetShelfAvailabilityResultModel result = new GetShelfAvailabilityResultModel();

            var whr = await WebRequestHelper.HttpPost(GetApiRequestUrl("Location/GetShelfAvailability"), req);

            try
            {
                if (whr.Code < 0)
                {
                    throw new ArgumentException(whr.Message);
                }

                result = JsonConvert.DeserializeObject<GetShelfAvailabilityResultModel>(whr.Message);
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
