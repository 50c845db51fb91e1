/*
 * Checks that the API answers, asks the server about the application version, and fetches the
 * forms list, using the inherited GetApiRequestUrl for every URL. The connection test is a GET
 * with no request body, while the other two POST their request models. All three turn a negative
 * helper Code or a JSON error into Code -1 with the exception text, and otherwise return the
 * deserialized body. CheckApplicationVersion also copies the caller's current version into its
 * result after the call, so that field is set on both outcomes.
 */
using SelveVik.Services.Helpers;
using SelveVik.Services.Models;
using SelveVik.Services.Models.Settings.RequestModels;
using SelveVik.Services.Models.Settings.ResultModels;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace SelveVik.Services.Services
{
    public class SettingsService : BaseService
    {
        public SettingsService(string apiUrl) : base(apiUrl)
        {
        }

        public async Task<BaseResultModel> TestApiConnection()
        {
            var result = new BaseResultModel();

            // The connection test goes to a Nomenclature path even though it lives in this class,
            // and passes 3000 as the second HttpGet argument, which the POST calls do not.
            var whr = await WebRequestHelper.HttpGet(GetApiRequestUrl("Nomenclature/TestApiConnection"), 3000);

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

        public async Task<CheckApplicationVersionResultModel> CheckApplicationVersion(CheckApplicationVersionRequestModel req)
        {
            CheckApplicationVersionResultModel result = new CheckApplicationVersionResultModel();

            var whr = await WebRequestHelper.HttpPost(GetApiRequestUrl("Settings/CheckApplicationVersion"), req);

            try
            {
                if (whr.Code < 0)
                {
                    throw new ArgumentException(whr.Message);
                }

                result = JsonConvert.DeserializeObject<CheckApplicationVersionResultModel>(whr.Message);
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

            // Runs after the try and catch, so the caller's version is written on both success and
            // failure and overrides any CurrentVersion the server body carried.
            result.CurrentVersion = req.CurrentVersion;

            return result;
        }

        /// <summary>
        /// Returns a Nomenclature result model, fully qualified because that namespace is not
        /// imported here.
        /// </summary>
        public async Task<Models.Nomenclature.ResultModels.GetFormListResultModel> GetFormsList(BaseRequestModel req)
        {
            Models.Nomenclature.ResultModels.GetFormListResultModel result = new Models.Nomenclature.ResultModels.GetFormListResultModel();

            var whr = await WebRequestHelper.HttpPost(GetApiRequestUrl("Settings/GetFormsList"), req);

            try
            {
                if (whr.Code < 0)
                {
                    throw new ArgumentException(whr.Message);
                }

                result = JsonConvert.DeserializeObject<Models.Nomenclature.ResultModels.GetFormListResultModel>(whr.Message);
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
