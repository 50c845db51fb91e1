/*
 * Fetches picture information from the Picture/GetPictureInfo endpoint. It posts the request,
 * turns a negative helper Code or a JSON error into Code -1 with the error text, and otherwise
 * returns the deserialized GetPictureInfoResultModel.
 */
using SelveVik.Services.Helpers;
using SelveVik.Services.Models;
using SelveVik.Services.Models.Pictures.RequestModels;
using SelveVik.Services.Models.Pictures.ResultModels;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace SelveVik.Services.Services
{
    public class PictureService : BaseService
    {
        public PictureService(string apiUrl) : base(apiUrl)
        {
        }

        public async Task<GetPictureInfoResultModel> GetPictureInfo(GetPictureInfoRequestModel req)
        {
            GetPictureInfoResultModel result = new GetPictureInfoResultModel();

            // An exception thrown by HttpPost itself is not caught here and reaches the caller.
            var whr = await WebRequestHelper.HttpPost(GetApiRequestUrl("Picture/GetPictureInfo"), req);

            try
            {
                if (whr.Code < 0)
                {
                    throw new ArgumentException(whr.Message);
                }

                result = JsonConvert.DeserializeObject<GetPictureInfoResultModel>(whr.Message);
            }
            catch (Exception exp)
            {
                result.Code = -1;
                result.Message = exp.Message;
                // Inner exception text, when not blank, is appended after a single space.
                if (exp.InnerException != null && !string.IsNullOrWhiteSpace(exp.InnerException.Message))
                {
                    result.Message += " " + exp.InnerException.Message;
                }
            }

            return result;
        }
    }
}
