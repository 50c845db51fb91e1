/*
 * Posts request models to Items endpoints under a base address and turns each reply into a
 * BaseResultModel. Every method follows one path: post through WebRequestHelper.HttpPost, check
 * the returned Code, then parse the returned Message text as JSON. Failures of the check or the
 * parse become a result with Code -1 instead of an exception.
 */
using SelveVik.Services.Helpers;
using SelveVik.Services.Models;
using SelveVik.Services.Models.Items;
using SelveVik.Services.Models.Items.RequestModels;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace SelveVik.Services.Services
{
    public class ItemService
    {
        private string _apiUrl;
        public ItemService(string apiUrl)
        {
            _apiUrl = apiUrl;
        }
        /// <summary>
        /// Sends a barcode insert request and returns the server's decoded result or a Code -1
        /// failure.
        /// </summary>
        public async Task<BaseResultModel> InsertBarcode(InsertBarcodeRequestModel req)
        {
            var result = new BaseResultModel();
            // The post sits outside the try, so an exception thrown by HttpPost itself reaches the
            // caller.
            var serviceResult = await WebRequestHelper.HttpPost(
                string.Format($"{_apiUrl}api/Items/InsertBarcode"), req);

            try
            {
                // A negative Code is rethrown so transport errors share the catch below with parse
                // errors.
                if (serviceResult.Code < 0)
                {
                    throw new ArgumentException(serviceResult.Message);
                }
                result = JsonConvert.DeserializeObject<BaseResultModel>(serviceResult.Message);
            }
            catch (Exception exp)
            {
                // result is still the empty model created at the start, because a failed parse
                // never assigns it.
                result.Code = -1;
                result.Message = exp.Message;
                if (exp.InnerException != null
                    && !string.IsNullOrWhiteSpace(exp.InnerException.Message))
                {
                    // Outer and inner messages are joined with one space, e.g. "A" and "B" give "A
                    // B".
                    result.Message += " " + exp.InnerException.Message;
                }
            }
            return result;
        }
        /// <summary>
        /// Posts to AddCheckForPrint with the same error handling as InsertBarcode.
        /// </summary>
        public async Task<BaseResultModel> AddCheckForPrint(AddForPrintRequestModel req)
        {
            var result = new BaseResultModel();
            var serviceResult = await WebRequestHelper.HttpPost(
                string.Format($"{_apiUrl}api/Items/AddCheckForPrint"), req);

            try
            {
                if (serviceResult.Code < 0)
                {
                    throw new ArgumentException(serviceResult.Message);
                }
                result = JsonConvert.DeserializeObject<BaseResultModel>(serviceResult.Message);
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
        /// Posts to DeleteItemSerialNoAndUpdateDocQtyLine with the same error handling as
        /// InsertBarcode.
        /// </summary>
        public async Task<BaseResultModel> DeleteItemSerialNoAndUpdateDocQtyLine(DeleteItemSerialNoAndUpdateDocQtyLineRequestModel req)
        {
            var result = new BaseResultModel();
            var serviceResult = await WebRequestHelper.HttpPost(
                string.Format($"{_apiUrl}api/Items/DeleteItemSerialNoAndUpdateDocQtyLine"), req);

            try
            {
                if (serviceResult.Code < 0)
                {
                    throw new ArgumentException(serviceResult.Message);
                }
                result = JsonConvert.DeserializeObject<BaseResultModel>(serviceResult.Message);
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
    }
}
