/*
 * Fetches business groups, the users of a business group, and countries from the server's
 * Nomenclature endpoints, each by an awaited POST of a request model. Each method makes a default
 * result and posts through WebRequestHelper to a URL built by the inherited GetApiRequestUrl. It
 * throws on a negative helper Code so that the catch records it, and otherwise deserializes the
 * JSON body into its result type. Failures in handling the response reach the caller as Code -1
 * with the exception text, plus the inner exception text when there is one.
 */
using SelveVik.Services.Helpers;
using SelveVik.Services.Models;
using SelveVik.Services.Models.Nomenclature.ResultModels;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace SelveVik.Services.Services
{
    public class NomenclatureService : BaseService
    {
        public NomenclatureService(string apiUrl) : base(apiUrl)
        {
        }

        /// <summary>
        /// Takes the plain BaseRequestModel, so nothing is sent beyond the fields that base model
        /// holds.
        /// </summary>
        public async Task<GetBusinessGroupsResultModel> GetBusinessGroups(BaseRequestModel req)
        {
            GetBusinessGroupsResultModel result = new GetBusinessGroupsResultModel();

            // If HttpPost throws, the exception escapes to the caller, since the call comes before
            // the try.
            var whr = await WebRequestHelper.HttpPost(GetApiRequestUrl("Nomenclature/GetBusinessGroups"), req);

            try
            {
                if (whr.Code < 0)
                {
                    throw new ArgumentException(whr.Message);
                }


                result = JsonConvert.DeserializeObject<GetBusinessGroupsResultModel>(whr.Message);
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
        /// Posts the same plain BaseRequestModel type as GetBusinessGroups, only to a different
        /// endpoint.
        /// </summary>
        public async Task<GetUsersByBusinessGroupResultModel> GetUsersByBusinessGroup(BaseRequestModel req)
        {
            GetUsersByBusinessGroupResultModel result = new GetUsersByBusinessGroupResultModel();

            var whr = await WebRequestHelper.HttpPost(GetApiRequestUrl("Nomenclature/GetUsersByBusinessGroup"), req);

            try
            {
                if (whr.Code < 0)
                {
                    throw new ArgumentException(whr.Message);
                }


                result = JsonConvert.DeserializeObject<GetUsersByBusinessGroupResultModel>(whr.Message);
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
        /// The request type is fully qualified because the Nomenclature RequestModels namespace is
        /// not imported here.
        /// </summary>
        public async Task<GetCountriesResultModel> GetCountries(Models.Nomenclature.RequestModels.GetCountriesRequestModel req)
        {
            GetCountriesResultModel result = new GetCountriesResultModel();

            var whr = await WebRequestHelper.HttpPost(GetApiRequestUrl("Nomenclature/GetCountries"), req);

            try
            {
                if (whr.Code < 0)
                {
                    throw new ArgumentException(whr.Message);
                }

                result = JsonConvert.DeserializeObject<GetCountriesResultModel>(whr.Message);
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
