// Part of the stand-in for the WMS API server (stubs/Server): the calls from the start to the main menu.
using SelveVik.Services.Models;
using SelveVik.Services.Models.Documents.Boxes;
using SelveVik.Services.Models.Nomenclature;
using SelveVik.Services.Models.Nomenclature.RequestModels;
using SelveVik.Services.Models.Nomenclature.ResultModels;
using SelveVik.Services.Models.Pictures.RequestModels;
using SelveVik.Services.Models.Pictures.ResultModels;
using SelveVik.Services.Models.Settings.RequestModels;
using SelveVik.Services.Models.Settings.ResultModels;
using SelveVik.Services.Models.User.Enums;
using SelveVik.Services.Models.User.RequestModels;
using SelveVik.Services.Models.User.ResultModel;

namespace SelveVik.Stubs.Server
{
    /// <summary>
    /// What the app calls from its start to the main menu: connection test, business groups and
    /// users, login, version check, form list, countries and item pictures.
    /// </summary>
    public static class StartEndpoints
    {
        public static void Map(WebApplication app)
        {
            app.MapGet("/api/Nomenclature/TestApiConnection", () => new BaseResultModel { Code = 1, Message = "OK" });

            app.MapPost("/api/Nomenclature/GetBusinessGroups", (BaseRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    return new GetBusinessGroupsResultModel
                    {
                        Code = 1,
                        BusinessGroups = s.BusinessGroups.Select(b => new BusinessGroup { Id = b.Id, Name = b.Name, UseShelfs = b.UseShelfs }).ToList(),
                    };
                }
            });

            app.MapPost("/api/Nomenclature/GetUsersByBusinessGroup", (BaseRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    if (s.Group(req.BusinessGroup_Id) == null)
                    {
                        return Refusal.Of<GetUsersByBusinessGroupResultModel>($"Няма бизнес група {req.BusinessGroup_Id}.");
                    }
                    return new GetUsersByBusinessGroupResultModel
                    {
                        Code = 1,
                        Users = s.Users.Where(u => u.BusinessGroup_Id == req.BusinessGroup_Id)
                            .Select(u => new User { Id = u.Id, Lang_Id = u.Lang_Id }).ToList(),
                    };
                }
            });

            app.MapPost("/api/Nomenclature/GetCountries", (GetCountriesRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var found = s.Countries.Where(c => string.IsNullOrWhiteSpace(req.SearchString)
                        || (c.Name ?? "").Contains(req.SearchString, StringComparison.OrdinalIgnoreCase)
                        || c.Id.Equals(req.SearchString, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(c.EUCode, req.SearchString, StringComparison.OrdinalIgnoreCase)).ToList();
                    var (page, total, pages) = Paging.Take(found, req.Page, req.PageSize);
                    return new GetCountriesResultModel { Code = 1, Countries = page, TotalItems = total, TotalPages = pages };
                }
            });

            app.MapPost("/api/User/Login", (LoginRequestModel req, HttpRequest http, Store s) =>
            {
                lock (s.Lock)
                {
                    var user = s.Users.FirstOrDefault(u => u.Id == req.User_Id && u.BusinessGroup_Id == req.BusinessGroup_Id);
                    if (user == null || user.Password != req.Password)
                    {
                        return new LoginResultModel { Code = 1, IsLogin = false, Message = "Грешно потребителско име или парола." };
                    }
                    return new LoginResultModel
                    {
                        Code = 1,
                        IsLogin = true,
                        FillQtyFromDocCheck = user.FillQtyFromDocCheck,
                        ShowQtyInRevisionDetailsPage = user.ShowQtyInRevisionDetailsPage,
                        BoxesTypeCheck = (BoxesTypeCheck)user.BoxesTypeCheck,
                        SerialNumbersTypeCheck = (SerialNumbersTypeCheck)user.SerialNumbersTypeCheck,
                        BGMachinesSettings = new SelveVik.Models.Settings.BGMachinesSettings(),
                        BribeviaURL = ServerApp.BaseUrl(http) + "/vendor",
                    };
                }
            });

            app.MapPost("/api/Settings/CheckApplicationVersion", (CheckApplicationVersionRequestModel req, HttpRequest http, Store s) =>
            {
                lock (s.Lock)
                {
                    if (!Version.TryParse(req.CurrentVersion, out var current))
                    {
                        return Refusal.Of<CheckApplicationVersionResultModel>($"Невалидна версия '{req.CurrentVersion}'.");
                    }
                    return new CheckApplicationVersionResultModel
                    {
                        Code = 1,
                        CurrentVersion = req.CurrentVersion,
                        NewVersion = s.AppVersion.Version,
                        NewVersionReleaseDate = s.AppVersion.ReleaseDate,
                        HasNewVersion = Version.Parse(s.AppVersion.Version) > current,
                        UpdateURL = ServerApp.BaseUrl(http) + "/updates/" + s.AppVersion.File,
                    };
                }
            });

            app.MapPost("/api/Settings/GetFormsList", (BaseRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    return new GetFormListResultModel
                    {
                        Code = 1,
                        PageForms = s.PageForms,
                        АdditionalМainPagesForms = s.AdditionalPages.Where(p => p.BusinessGroup_Id == req.BusinessGroup_Id)
                            .Select(p => new PageFormList { Id = p.Id, Caption = p.Caption, PageTypeName = p.PageTypeName }).ToList(),
                    };
                }
            });

            app.MapPost("/api/Picture/GetPictureInfo", (GetPictureInfoRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var ids = (req.ItemIds ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                    return new GetPictureInfoResultModel { Code = 1, Pictures = s.Pictures.Where(p => ids.Contains(p.ItemId)).ToList() };
                }
            });
        }
    }
}
