// Part of the stand-in for the WMS API server (stubs/Server): the SignalR hubs.
using Microsoft.AspNetCore.SignalR;
using SelveVik.Models.Documents;

namespace SelveVik.Stubs.Server
{
    /// <summary>
    /// Tells devices about new documents; the server sends, the devices only listen.
    /// </summary>
    public class NotificationHub : Hub
    {
    }

    /// <summary>
    /// Keeps who works on which document of a business group and tells everyone on that document
    /// when somebody opens it.
    /// </summary>
    public class UserHub : Hub
    {
        private static readonly object sync = new object();
        private static readonly Dictionary<string, Dictionary<string, string>> usersByDocument = new();

        private static string Group(string businessGroupId, string documentNo) => businessGroupId + "/" + documentNo;

        public async Task IncreaseCountOfConnectedUsers(string userId, string documentNo, string businessGroupId)
        {
            var group = Group(businessGroupId, documentNo);
            HashSet<UserHubConnectionModel> users;
            lock (sync)
            {
                Leave(userId, businessGroupId);
                if (!usersByDocument.TryGetValue(group, out var members))
                {
                    usersByDocument[group] = members = new Dictionary<string, string>();
                }
                members[userId] = Context.ConnectionId;
                users = members.Keys.Select(u => new UserHubConnectionModel { UserId = u }).ToHashSet();
            }
            await Groups.AddToGroupAsync(Context.ConnectionId, group);
            await Clients.Group(group).SendAsync("ReceiveUpdatedUsers", users, userId);
        }

        /// <summary>
        /// The user has left every document of the business group; the others are not told,
        /// since the devices read each broadcast as somebody opening the document.
        /// </summary>
        public async Task DecreaseCountOfConnectedUsers(string userId, string businessGroupId)
        {
            List<string> left;
            lock (sync)
            {
                left = Leave(userId, businessGroupId);
            }
            foreach (var group in left)
            {
                await Groups.RemoveFromGroupAsync(Context.ConnectionId, group);
            }
        }

        private static List<string> Leave(string userId, string businessGroupId)
        {
            return usersByDocument.Where(g => g.Key.StartsWith(businessGroupId + "/") && g.Value.Remove(userId))
                .Select(g => g.Key).ToList();
        }
    }
}
