namespace SelveVik.Models.Base
{
    /// <summary>
    /// Tab that MainMenuPage selects when it opens. The value is the tab's index in
    /// MainMenuPage.Children, so only index 0 (the picking tab "Изписване") exists in every
    /// layout: the "Получаване" tab is added only when shelves are used and shifts the later tabs.
    /// </summary>
    public enum MainPagesTypes
    {
        /// <summary>
        /// Outgoing documents list (SaleDocumentListPage), the first tab.
        /// </summary>
        SaleDocumentListPage = 0,

        /// <summary>
        /// Opened from a new-document notification. New documents are outgoing orders, which are
        /// listed on the same first tab.
        /// </summary>
        ExpansionOrders = 0
    }
}
