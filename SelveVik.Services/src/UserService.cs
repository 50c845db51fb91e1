/*
 * Logs a user in against the API and, separately, against a second server whose address the caller
 * supplies. Like RevisionService it keeps the API address in _apiUrl and appends paths itself
 * instead of deriving from BaseService. Both methods post a request model and turn a negative
 * helper Code or a JSON error into Code -1 with the exception text. Otherwise they return the
 * deserialized body.
 */
using SelveVik.Services.Helpers;
using SelveVik.Services.Models;
using SelveVik.Services.Models.User.ResultModel;
using SelveVik.Services.Models.User.RequestModels;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace SelveVik.Services.Services
{
    public class UserService
    {
        private string _apiUrl;

        public UserService(string apiUrl)
        {
            _apiUrl = apiUrl;
        }

        public async Task<LoginResultModel> Login(LoginRequestModel req)
        {
            LoginResultModel result = new LoginResultModel();

            // The path ends in "?", which starts an empty query string; _apiUrl must end with a
            // slash for the path to join correctly.
            var whr = await WebRequestHelper.HttpPost(string.Format(_apiUrl + $"api/User/Login?"), req);

            try
            {
                if (whr.Code < 0)
                {
                    throw new ArgumentException(whr.Message);
                }

                result = JsonConvert.DeserializeObject<LoginResultModel>(whr.Message);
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
        /// Unlike Login, the POST sits inside an outer try, so an exception from HttpPost or from
        /// building the URL also comes back as Code -1 instead of reaching the caller.
        /// </summary>
        public async Task<BaseResultModel> LoginInnovasys(LoginInnovasysRequestModel request, string innovasysUrl)
        {
            BaseResultModel result = new BaseResultModel();
            try
            {
                // innovasysUrl should not end with a slash, since "/Home/Login?" supplies its own.
                var whr = await WebRequestHelper.HttpPost(string.Format(innovasysUrl + $"/Home/Login?"), request);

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
            }
            catch(Exception exp)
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
