using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using SelveVik.Services.Models.Nomenclature;
using SelveVik.Views.Base;
using SelveVik.Views.Documents.Sale;
using Xamarin.Forms;

namespace SelveVik.Managers.PageOperations
{
    /// <summary>
    /// Builds pages by form id from the server's form list (Settings/GetFormsList, loaded at login
    /// into AWMSData.LocalData.AllPageForms). Each form names its page class, so the core app can
    /// open pages of an add-on assembly that it does not reference.
    /// </summary>
    public static class CreatePage
    {
        /// <summary>
        /// Creates the page of form <paramref name="formId"/> with <paramref name="args"/> as its
        /// constructor arguments, in the constructor's order. A null argument matches any reference
        /// type parameter.
        /// </summary>
        /// <param name="formId">Id of the form in the server's form list</param>
        /// <param name="args">Constructor arguments of the page</param>
        /// <returns>The new page</returns>
        public static Page CreateContentPage(int formId, params object[] args)
        {
            // The internal forms are looked up before the additional main pages, so an id listed
            // in both opens the internal one.
            PageFormList form = GetForms().FirstOrDefault(f => f.Id == formId);

            // An assembly-qualified name ("Namespace.Class, Assembly") makes Type.GetType load the
            // named assembly, e.g. the add-on, when it is deployed with the app.
            Type pageType = form?.PageTypeName == null ? null : Type.GetType(form.PageTypeName, false);

            if (pageType == null)
                throw new InvalidOperationException($"Форма {formId} липсва в списъка с форми от сървъра или страницата ѝ не е в приложението. Моля, свържете се с администратор.");

            try
            {
                return (Page)Activator.CreateInstance(pageType, args);
            }
            catch (TargetInvocationException exception)
            {
                // The page constructor's own exception is rethrown, so callers show its message
                // instead of the reflection wrapper's.
                ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// Creates a document list page for a tab of MainMenuPage, with the tab's title and icon.
        /// </summary>
        /// <param name="formType">Registration for outgoing documents, Incoming for incoming ones</param>
        /// <param name="title">Tab title</param>
        /// <param name="icon">Tab icon</param>
        /// <returns>The new page</returns>
        public static Page CreateContentPageForTabbedPage(PagesFormTypes formType, string title, ImageSource icon)
        {
            Page page = formType == PagesFormTypes.Incoming ? (Page)new PurchaseDocumentListPage() : new SaleDocumentListPage();

            page.Title = title;
            page.IconImageSource = icon;

            return page;
        }

        /// <summary>
        /// Both lists are null until the form list has been loaded at login.
        /// </summary>
        private static IEnumerable<PageFormList> GetForms()
        {
            AllPageForms allPageForms = AWMSData.LocalData.AllPageForms;

            return (allPageForms?.PageForms ?? Enumerable.Empty<PageFormList>())
                .Concat(allPageForms?.АdditionalМainPagesForms ?? Enumerable.Empty<PageFormList>());
        }
    }
}
