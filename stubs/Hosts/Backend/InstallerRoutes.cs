// Stands in for the talnoVik installer host: the toolbar's update information and its installer files.
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Hosts.Backend
{
    public static class InstallerRoutes
    {
        public static void Map(WebApplication app, BackendStore store)
        {
            // open to all: the toolbar asks before anyone signs in
            app.MapGet("update-info/installers", () =>
            {
                lock (store.Sync)
                {
                    var infos = store.Items("installers").Select(i =>
                    {
                        var info = (JsonObject)i.DeepClone();
                        info.Remove("content");
                        return info;
                    });
                    return InTrayRoutes.Json(new JsonArray(infos.ToArray()));
                }
            });

            app.MapGet("update-info/installers/{installerId}", (string installerId) =>
            {
                lock (store.Sync)
                {
                    var installer = store.Items("installers").FirstOrDefault(i => (string)i["installerId"] == installerId);
                    return installer == null
                        ? BackendStore.Error(StatusCodes.Status404NotFound, "ERROR_CODE_7", "Installer not found")
                        : Results.File(Encoding.UTF8.GetBytes((string)installer["content"]), "application/octet-stream", (string)installer["fileName"]);
                }
            });
        }
    }
}
