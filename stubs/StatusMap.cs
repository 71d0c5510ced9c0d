// Stand-in for the maker's status map (Braroro.Elvovia.TC.Libs.StatusMap): assets held in memory, filled from appsettings.json.
using System.Collections.Generic;
using System.Linq;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Microsoft.Extensions.Configuration;

namespace Braroro.Elvovia.TC.Libs.StatusMap
{
    public class Asset
    {
        public string Uid { get; set; }

        public string Type { get; set; }
    }

    public class AssetMap
    {
        public List<Asset> Assets { get; set; } = new List<Asset>();

        public Asset Get(string uid) => Assets.FirstOrDefault(a => a.Uid == uid);
    }

    public interface IStatusMap
    {
        AssetMap Asset { get; }
    }

    public class InMemoryStatusMap : IStatusMap
    {
        public AssetMap Asset { get; } = AppSettings.Root.GetSection("StatusMap").Get<AssetMap>() ?? new AssetMap();
    }
}
