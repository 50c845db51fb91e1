/*
 * Holds a receiver's identifiers, code, name and type. SearchReceiverListView binds Code and Name.
 */
using System;

namespace CustomPackages.UserInterface.ListViews.Models
{
    public class ReceiverLVModel
    {
        public string Id { get; set; }
        public string ReceiverId { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public int Type { get; set; }
        public string BgId { get; set; }
        public string UserId { get; set; }
        public string PackageId { get; set; }

        /// <summary>
        /// Type 0 shows the first caption, and every other value, not just 1, shows the second.
        /// </summary>
        public string TypeFormatted => Type == 0 ? "Контрагент" : "Обект";

    }
}
